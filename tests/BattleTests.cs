/*
 * Drives whole battles through the game's own code. BattleScene and the Prefab, Child, Figure and
 * Hud builders register with Engine what the Battle scene and its prefabs would hold. StartBattle
 * then loads that scene, equips the player and starts DuelManager in the chosen mode. The scene
 * builder stores the player, its HUD, the battle HUD and the manager in the static fields that
 * Aim, Hold, Shake, Kill and Click read, so StartBattle must run before any of them, and extra
 * prefabs a mode needs are registered before it. The hands act only through Input presses, tilts
 * and taps followed by engine frames, and the tests then check the HUD, the characters and
 * Settings.StatList.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Battles: the test builds what the battle scene and its prefabs hold, starts the battle through
/// DuelManager.SetUp as the map does, and plays it with BMManager touches, the phone's tilt and
/// frames.
/// </summary>
public class BattleTests : EngineTestBase
{
    const string PREFABS = "ProjectAssets/Prefabs/";
    // Static, so the map's tests can fight a battle with the same builders and hands.
    internal static DuelManager s_manager;
    internal static Player s_player;
    internal static HCPlayer s_hud;
    internal static HCBattle s_battle;

    // ---- the battle scene and its prefabs ----

    /// <summary>Loads the Battle scene with a player carrying these items (id, level) and starts mode.</summary>
    internal static void StartBattle(HCMap.EventMode mode, int[][] items, int health = 20000, Func<bool> ready = null, int level = 10)
    {
        // A fixed seed makes the battle's UnityEngine.Random draws repeat from run to run, so the
        // bounded loops below play out the same way each time.
        UnityEngine.Random.seed = 7;
        // What the world map leaves behind: the statistics, the factions and the items list.
        Settings.CreateStats().MoveNext();
        HCMap.s_factionsList = new List<Faction>();
        HCMap.s_factionsNamesList = new List<string> { "DesertWalkers" };
        // The encrypter is set before Items.xml is written from the project's Items text asset,
        // and both happen before the scene loads.
        DataBase.SetEncrypterAES();
        DataBase.EncryptDataFile("Items.xml", ((TextAsset)Resources.Load("ProjectAssets/Misc/Items/Items")).text);
        // The scene builder is registered before LoadScene runs it, and one Frame follows the load
        // before the player is equipped.
        BattleScene(items, health, level);
        Engine.LoadScene("Battle");
        Engine.Frame();
        // What the saved game gives the player (DataBase.LoadPlayer reads it from the save).
        for (IEnumerator equip = ItemSelector.LoadPlayerEquip(s_player); equip.MoveNext();) { }
        // Every battle is fought against DesertWalkers, the only name the faction list above
        // holds.
        s_manager.SetUp(mode, "DesertWalkers", "Dune", "Home", Territory.Type.Desert, 0);
        // Without a ready test, the battle counts as started once the player is active. RunUntil
        // gives up quietly after 20 seconds (about 600 frames), so a slow start shows only in the
        // assertions that follow.
        RunUntil(ready ?? (() => s_player.Active), 20f);
    }

    /// <summary>Registers the Battle scene and its prefabs, its player carrying these items (id, level).</summary>
    internal static void BattleScene(int[][] items, int health = 20000, int level = 10)
    {
        Prefab(PREFABS + "Trails/Trail", g => g.AddComponent<Trail>());
        foreach (string type in new[] { "Desert", "Industrial" })
        {
            Prefab(PREFABS + "BattleScene/Scenario/" + type, g => { });
            Prefab(PREFABS + "BattleScene/Props/Covers/EnviromentSpecifics/" + type + "/Barrel", g =>
            {
                g.AddComponent<MeshRenderer>();
                BoxCollider box = g.AddComponent<BoxCollider>();
                // The barrel is a trigger box 8 wide, 10 high and 4 deep. Physics.Raycast as shown
                // skips no triggers, so shots still reach it, while a body entering it gets
                // OnTriggerEnter rather than OnCollisionEnter.
                box.size = new Vector3(8f, 10f, 4f);
                box.isTrigger = true;
                g.AddComponent<Obstacle>();
            });
        }
        Prefab(PREFABS + "BattleScene/Dome", g => g.AddComponent<MeshRenderer>());
        Prefab(PREFABS + "BattleScene/Props/Decal", g => g.AddComponent<MeshRenderer>());
        foreach (string s in new[] { "Dynamite", "Axe" })
            Prefab(PREFABS + "BattleScene/Props/Secondary/" + s, g => { g.AddComponent<MeshRenderer>(); g.AddComponent<Rigidbody>(); });
        Prefab(PREFABS + "BattleScene/Props/Secondary/Dynamite_exp", g => g.AddComponent<MeshRenderer>());
        // Each weapon name gets a 64 by 64 texture at its First/Anim path.
        foreach (string w in new[] { "Revolver", "Pistol", "Shotgun", "Rifle", "Smg", "Sniper", "Carbine" })
            Engine.AddAsset("ProjectAssets/Textures/Characters/Player/Base/Weapons/First/Anim/" + w + "_Anim", new Texture2D(64, 64));

        Engine.AddScene("Battle", () =>
        {
            // With 0.61, Figure puts the body texture's point (0.5, 0.61) at the player's origin.
            s_player = Figure(Dressed<Player>("Player", Vector3.zero), 0.61f);
            s_player.Level = level;
            s_player.Health = s_player.CurrentHealth = health;
            s_player.Speed = s_player.Aim = s_player.Precision = s_player.Luck = s_player.Reload = 50;
            s_player.CanReload = s_player.CanAimMode = true;
            // Each item enters the inventory as id, level and 1; for example, {5, 10} becomes {5,
            // 10, 1}.
            foreach (int[] item in items) s_player.Inventory.Add(new[] { item[0], item[1], 1 });
            Camera cam = MainCamera();
            cam.orthographic = false;
            // The camera sits at the player's origin and moves with it, so WorldToScreenPoint in
            // Aim sees from where the player stands.
            cam.transform.parent = s_player.transform;
            cam.transform.localPosition = Vector3.zero;
            cam.gameObject.AddComponent<Animation>();
            cam.gameObject.AddComponent<BloomAndLensFlares>();
            Transform rig = new GameObject("WeaponRenderer").transform;
            rig.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.1f);
            rig.parent = s_player.transform;
            s_player.CurrentWeapon.transform.parent = rig;
            s_player.CurrentWeapon.gameObject.AddComponent<Animation>();
            s_player.CurrentWeapon.gameObject.AddComponent<MeshRenderer>();
            s_player.CurrentWeapon.gameObject.AddComponent<Sprite>().FPS = 12;
            // The XML holds two one-frame animations on a 1 by 2 sheet: Idle shows frame 0 and
            // Shoot shows frame 1.
            s_player.CurrentWeapon.GetComponent<Sprite>().XmlAnimData = new TextAsset("<Animations><Animation Name=\"Idle\" TextureID=\"0\" StartFrame=\"0\" EndFrame=\"0\" Rows=\"1\" Columns=\"2\" NumLoops=\"1\"/><Animation Name=\"Shoot\" TextureID=\"0\" StartFrame=\"1\" EndFrame=\"1\" Rows=\"1\" Columns=\"2\" NumLoops=\"1\"/></Animations>");
            HideFloor floor = Child<HideFloor>(s_player, "HideFloor");
            // The hide floor sits 4 below and 10 ahead of the player. Its Rigidbody has no gravity
            // and zero velocity, so the physics step leaves it in place yet still sends it enter
            // and exit messages.
            floor.transform.localPosition = new Vector3(0f, -4f, 10f);
            floor.player = s_player;
            floor.gameObject.AddComponent<Rigidbody>().useGravity = false;
            s_player.CurrentSecondary.offsetposition = new Vector3(0f, 0f, 1f);
            s_player.CurrentSecondary.gameObject.AddComponent<LineRenderer>();
            s_player.CurrentSecondary.gameObject.AddComponent<ParabolicMovement>().pointObject = Engine.BuildPrefab(() => { GameObject p = new GameObject("Point"); p.AddComponent<MeshRenderer>(); return p; });

            // The player's HUD starts inactive; several tests wait on m_active turning true to
            // know control is back.
            s_hud = Hud<HCPlayer>(new GameObject("HCPlayer"));
            s_hud.transform.position = new Vector3(0f, 0.25f, 1f);
            s_hud.m_active = false;
            s_player.m_playercontroller = s_hud;
            s_hud.m_player = s_player;
            // Hud created the joystick as a plain button, so it is renamed here and given a Stick
            // child as its drag object.
            s_hud.Arrows_Joystick.name = "Joystick_Directions";
            s_hud.Arrows_Joystick.m_reactive = false;
            s_hud.Arrows_Joystick.m_dragObject = Child<Transform>(s_hud.Arrows_Joystick, "Stick").gameObject;
            // These holders get box colliders like the ones Hud's buttons already carry.
            s_hud.Buttons.AddComponent<BoxCollider>();
            s_hud.Joystick.AddComponent<BoxCollider>();
            s_hud.AimModeBar.gameObject.AddComponent<BoxCollider>();
            s_hud.AimModeClusters = new[] { Child<MeshRenderer>(s_hud.AimModeBar, "Cluster") };
            s_battle = Hud<HCBattle>(new GameObject("HCBattle"));
            s_battle.transform.position = new Vector3(0f, -0.45f, 1f);
            s_battle.YouWin.gameObject.AddComponent<Sprite>();
            s_battle.TapToContinueBox.gameObject.AddComponent<Animation>();
            s_battle.TapToContinue_Button.transform.parent = s_battle.TapToContinueBox;

            // The loading screen, the platform and the popups come from the scenes before (kept on load).
            if (Object.FindObjectOfType(typeof(Loading)) == null)
            {
                Loading loading = new GameObject("Loading").AddComponent<Loading>();
                loading.peloteja = Child<Sprite>(loading, "Peloteja");
                loading.m_camera = Child<Camera>(loading, "LoadingCamera");
                new GameObject("Platform").AddComponent<Platform>();
                new GameObject("PopUp").AddComponent<Popup>();
            }
            new GameObject("ParticleTextManager").AddComponent<ParticleTextManager>();
            TBMaticTM blender = new GameObject("TBMaticTM").AddComponent<TBMaticTM>();
            blender.m_textureBlenderMaticTM_Camera = Child<Camera>(blender, "BlenderCamera");
            blender.m_DeathPoint = Child<Transform>(blender, "DeathPoint");
            blender.m_charPlaceholder = Figure(Dressed<Character>("Placeholder", new Vector3(0f, -100f, 0f)), 0.5f);
            blender.m_animCharPlacerholder = new[] { blender.m_charPlaceholder };
            for (int i = 0; i < 4; i++)
            {
                NonPlayer enemy = Figure(Dressed<NonPlayer>("Enemy" + i, new Vector3(0f, 0f, -30f)), 0.61f);
                enemy.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
                BoxCollider body = Child<BoxCollider>(enemy, "SecondaryCollider");
                // On the Ignore Raycast layer, index 2 in LayerMask's table, this big body box
                // drops out of the default mask -5: 1 << 2 is 4 and -5 & 4 is 0. A default
                // Physics.Raycast therefore passes it and reaches the figure's mesh collider.
                body.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
                body.size = new Vector3(8f, 16f, 8f);
                enemy.m_secondaryCollider = body;
                // A pooled enemy waits hidden, out of reach, until the battle takes it.
                enemy.collider.enabled = body.enabled = false;
            }
            // The manager is built last and given the player and battle HUD the scene has just
            // made; StartBattle calls SetUp on it.
            s_manager = new GameObject("DuelManager").AddComponent<DuelManager>();
            s_manager.player = s_player;
            s_manager.m_battlecontroller = s_battle;
        });
    }

    /// <summary>The tutorial's HUD, its scarecrow and the first battle's HUD that follows it.</summary>
    internal static void TutorialPrefabs()
    {
        Prefab(PREFABS + "GUI/Battle/Events/BattleTutorial", g =>
        {
            HCBattleTutorial tutorial = Hud<HCBattleTutorial>(g);
            g.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            // Each slider gets a ManagerSlider knob child, which the tutorial test reads back.
            foreach (ButtonMesh slider in new[] { tutorial.Sensitivity_Button, tutorial.Accelerometer_Button }) Child<Transform>(slider, "ManagerSlider");
        });
        Engine.AddAsset(PREFABS + "GameWorld/Enemies/ScareCrow", Engine.BuildPrefab(() =>
        {
            // With 0.55, the scarecrow's texture point (0.5, 0.55) lies at its origin; it stands
            // 60 ahead, turned 180 degrees.
            ScareCrow scarecrow = Figure(Dressed<ScareCrow>("ScareCrow", new Vector3(0f, 0f, 60f)), 0.55f);
            scarecrow.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
            return scarecrow.gameObject;
        }));
        Prefab(PREFABS + "GUI/Battle/Events/FirstBattle", g => g.AddComponent<HCFirstBattle>().m_active = false);
    }

    static void Prefab(string path, Action<GameObject> build)
    {
        // The prefab's object is named after the path's last segment, so ".../Trails/Trail" gives
        // "Trail"; build then adds what the prefab holds.
        Engine.AddAsset(path, Engine.BuildPrefab(() => { GameObject g = new GameObject(path.Substring(path.LastIndexOf('/') + 1)); build(g); return g; }));
    }

    static T Child<T>(Component parent, string name) where T : Component
    {
        GameObject g = new GameObject(name);
        g.transform.parent = parent.transform;
        g.transform.localPosition = Vector3.zero;
        // For Transform, no component is added, because every GameObject already has one; the new
        // object's own transform is returned.
        return typeof(T) == typeof(Transform) ? (T)(Component)g.transform : g.AddComponent<T>();
    }

    /// <summary>
    /// A dressed character's body and legs sprites, and a flat mesh collider the size of the figure,
    /// its texture running over it so that the body area (0.5, bodyV) is at the character's origin.
    /// </summary>
    static T Figure<T>(T c, float bodyV) where T : Character
    {
        c.BodySkin = Child<Sprite>(c, "BodySkin");
        c.LegsSkin = Child<Sprite>(c, "LegsSkin");
        c.BodySkin.gameObject.AddComponent<MeshRenderer>();
        c.LegsSkin.gameObject.AddComponent<MeshRenderer>();
        Mesh quad = new Mesh();
        // The quad is 20 wide and 20 tall, 0.1 toward -z. With bodyV 0.61 it runs from y -12.2 to
        // 7.8, so at local y 0 the texture v is 12.2 / 20 = 0.61.
        quad.vertices = new[] { new Vector3(-10f, -20f * bodyV, -0.1f), new Vector3(-10f, 20f * (1f - bodyV), -0.1f), new Vector3(10f, 20f * (1f - bodyV), -0.1f), new Vector3(10f, -20f * bodyV, -0.1f) };
        quad.uv = new[] { new Vector2(0f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f), new Vector2(1f, 0f) };
        // Two triangles, 0-2-1 and 0-3-2, cover the quad; the mesh raycast accepts either winding.
        quad.triangles = new[] { 0, 2, 1, 0, 3, 2 };
        // A Physics.Raycast hitting the quad reports a textureCoord blended from the hit
        // triangle's corner uvs.
        c.gameObject.AddComponent<MeshCollider>().sharedMesh = quad;
        return c;
    }

    /// <summary>
    /// A HUD as its prefab holds it: a small object for every unset button, text, renderer,
    /// transform, game object and camera field, spread out so no two buttons overlap.
    /// </summary>
    static T Hud<T>(GameObject g) where T : HUDController
    {
        T hud = g.AddComponent<T>();
        int slot = 0;
        foreach (FieldInfo f in typeof(T).GetFields())
        {
            Type t = f.FieldType;
            // Fields already set (by Unity's Object null test) and fields of any other type are
            // left alone and use no slot.
            if (f.GetValue(hud) as Object != null || !(t == typeof(Transform) || t == typeof(GameObject) || t == typeof(MeshRenderer) || t == typeof(TextMesh) || t == typeof(ButtonMesh) || t == typeof(Camera))) continue;
            // Slots run 14 to a row, 0.15 apart, starting from x = -1; for example, slot 15 lands
            // at (-0.85, 0.15).
            Vector3 at = new Vector3(-1f + 0.15f * (slot % 14), 0.15f * (slot / 14), 0f);
            slot++;
            Component c;
            if (t == typeof(ButtonMesh))
            {
                ButtonMesh b = Button(f.Name, Vector3.zero, hud.transform);
                // At the 0.1 scale set below, this 1 by 1 box is 0.1 across in the HUD, less than
                // the 0.15 slot spacing, so neighbours never overlap.
                b.GetComponent<BoxCollider>().size = new Vector3(1f, 1f, 0.01f);
                // The chained icon takes the field name without _Button, so PrimaryWeapon_Button
                // gets PrimaryWeapon_Icon, placed one unit behind the button locally.
                b.m_chainButton = Button(f.Name.Replace("_Button", "") + "_Icon", Vector3.zero, b.transform);
                b.m_chainButton.transform.localPosition = new Vector3(0f, 0f, 1f);
                c = b;
            }
            else
            {
                c = Child<Transform>(hud, f.Name);
                // Other component types are added to the plain child, and a TextMesh also gets a
                // MeshRenderer.
                if (t != typeof(GameObject) && t != typeof(Transform)) c = c.gameObject.AddComponent(t);
                if (t == typeof(TextMesh)) c.gameObject.AddComponent<MeshRenderer>();
            }
            c.transform.localPosition = at;
            c.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            // GameObject fields take the object itself; all other fields take the component.
            f.SetValue(hud, t == typeof(GameObject) ? (object)c.gameObject : c);
        }
        return hud;
    }

    internal static void RunUntil(Func<bool> done, float seconds)
    {
        // Each step is one frame of 1/30 s, with done checked before each frame, so 20 seconds
        // allows about 600 frames; on timeout it returns without failing.
        for (float t = 0f; t < seconds && !done(); t += 1f / 30f) Engine.Frame();
    }

    // ---- the player's hands ----

    /// <summary>Pushes the stick toward the target, in short touches, until the sight is on it.</summary>
    static void Aim(Character target)
    {
        ButtonMesh stick = s_hud.Arrows_Joystick;
        for (int i = 0; i < 200; i++)
        {
            Vector3 s = Camera.main.WorldToScreenPoint(target.transform.position);
            Vector2 d = new Vector2(s.x - Screen.width / 2f, s.y - Screen.height / 2f);
            // Aiming is done when the HUD has picked this target and the target lies within 6
            // pixels of the screen centre on both axes.
            if (s_hud.Target == target && Mathf.Abs(d.x) < 6f && Mathf.Abs(d.y) < 6f) return;
            // The push is the stick's screen point moved toward the target by at most 30 pixels
            // per axis; a target 100 right of and 10 below the centre gives (+30, -10).
            Vector2 push = ScreenOf(stick) + new Vector2(Mathf.Clamp(d.x, -30f, 30f), Mathf.Clamp(d.y, -30f, 30f));
            Input.Press(push);
            Input.Release(push);
            // Three frames pass between touches so the sight can move before the next look, and
            // 200 rounds bound the aim to about 20 seconds.
            Engine.Run(3f / 30f);
        }
    }

    /// <summary>Presses a HUD button and holds it for the given time.</summary>
    static void Hold(ButtonMesh button, float seconds = 0.1f)
    {
        Input.Press(ScreenOf(button));
        Engine.Run(seconds);
        Input.Release();
        // The extra half second after the release lets the shot or throw play out before the
        // caller checks.
        Engine.Run(0.5f);
    }

    /// <summary>A shake of the phone, until the reload is done.</summary>
    static void Shake()
    {
        // The x tilt stands for the shake. It is held at most 2 seconds, until reloading starts,
        // then levelled, with up to 5 seconds for the reload to end.
        Input.Tilt(new Vector3(0.3f, 0f, 0f));
        RunUntil(() => s_player.reloading, 2f);
        Input.Tilt(Vector3.zero);
        RunUntil(() => !s_player.reloading, 5f);
    }

    /// <summary>Aims and fires until the enemy falls, shaking to reload when the gun is empty.</summary>
    internal static void Kill(NonPlayer enemy)
    {
        // At most 30 rounds are tried; the loop stops early once the enemy dies or the manager
        // drops it from its list.
        for (int i = 0; i < 30 && !enemy.IsDie && s_manager.GetEnemyList().Contains(enemy); i++)
        {
            // An empty gun is reloaded with a shake before aiming again.
            if (s_player.CurrentWeapon.GetCurrentAmmo() == 0) Shake();
            Aim(enemy);
            Hold(s_hud.PrimaryWeapon_Button);
        }
    }

    /// <summary>Clicks a popup's button once the popup has drawn it and stopped growing.</summary>
    static void Click(string text)
    {
        // Captions are compared in the game's current language.
        text = LangText.GetText(text);
        Rect last = new Rect();
        for (int i = 0; i < 600; i++)
        {
            Engine.Frame();
            foreach (GUIRecord r in GUI.LastFrame)
            {
                if (r.kind != "button" || r.text != text) continue;
                // A button is tapped only when it has the same rect in two frames running, so a
                // popup that is still growing is not tapped; up to 600 frames are tried.
                if (r.rect.Equals(last))
                {
                    // GUI rects count y down from the top and touches count up from the bottom, so
                    // the centre's y is Screen.height - y - height / 2.
                    Input.Tap(new Vector2(r.rect.x + r.rect.width / 2f, Screen.height - r.rect.y - r.rect.height / 2f));
                    Engine.Run(0.5f);
                    return;
                }
                last = r.rect;
            }
        }
        Assert.Fail("no popup button " + text);
    }

    internal static int ShownMoney(HCBattle battle)
    {
        // The amount is the number before the label's first space.
        return int.Parse(battle.MoneyValue_Label.text.Split(' ')[0]);
    }

    // ---- the jobs ----

    [Fact]
    public void DuelWonRaisesMoneyExperienceAndVictories()
    {
        StartBattle(HCMap.EventMode.FactionBattle, new[] { new[] { 5, 10 } });
        // The player is one point short of the next level, so the experience from the kills must
        // level them up.
        s_player.Experience = s_player.GetEXPtoLevelUp(s_player.Level) - 1;
        foreach (NonPlayer enemy in s_manager.GetEnemyList().ToArray()) Kill(enemy);
        // Twelve seconds let the end of the battle play out before its results are read.
        Engine.Run(12f);

        Assert.True(DuelManager.s_battleWin);
        Assert.True(ShownMoney(s_battle) > s_player.Money);
        Assert.True(s_battle.m_levelUp);
        // By these assertions, a win puts one at index 17, leaves 18 at zero and puts the enemy
        // count at 19.
        Assert.Equal(1f, Settings.StatList[17].Value);
        Assert.Equal(0f, Settings.StatList[18].Value);
        Assert.Equal(s_manager.GetEnemyCounter(), (int)Settings.StatList[19].Value);
    }

    [Fact]
    public void DuelLostToTheEnemiesCountsADefeatOnly()
    {
        // With 1 health, the first hit that lands kills the player.
        StartBattle(HCMap.EventMode.BossDuel, new[] { new[] { 0, 1 } }, health: 1);
        RunUntil(() => s_player.IsDie, 120f);
        Engine.Run(12f);

        Assert.False(DuelManager.s_battleWin);
        // The loss shows as one at index 18 and zero at 17, 12 and 13.
        Assert.Equal(1f, Settings.StatList[18].Value);
        Assert.Equal(0f, Settings.StatList[17].Value);
        Assert.Equal(0f, Settings.StatList[12].Value);
        Assert.Equal(0f, Settings.StatList[13].Value);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(2)]
    [InlineData(3)]
    [InlineData(4)]
    [InlineData(5)]
    [InlineData(6)]
    public void EachWeaponHurtsTheEnemyInItsSightAndReloads(int weapon)
    {
        // A boss of the player's level 30 outlasts the first shots of any weapon.
        StartBattle(HCMap.EventMode.BossDuel, new[] { new[] { weapon, 1 } }, health: 100000, level: 30);
        NonPlayer enemy = s_manager.GetEnemyList()[0];
        // The enemy's health and the weapon's full magazine are taken before any shot, to compare
        // with afterwards.
        int health = enemy.CurrentHealth, ammo = s_player.CurrentWeapon.GetMaxAmmo();

        // A shot now and then goes wide (the weapon's spread), so a few aimed shots are allowed.
        for (int i = 0; i < 3 && enemy.CurrentHealth == health; i++)
        {
            Aim(enemy);
            Hold(s_hud.PrimaryWeapon_Button);
        }
        Assert.True(enemy.CurrentHealth < health);
        Assert.True(s_player.CurrentWeapon.GetCurrentAmmo() < ammo);

        Shake();
        // After the shake, the magazine is full again.
        Assert.Equal(ammo, s_player.CurrentWeapon.GetCurrentAmmo());
    }

    [Fact]
    public void HealPackHealsTheWoundedPlayer()
    {
        StartBattle(HCMap.EventMode.BossDuel, new[] { new[] { 0, 1 }, new[] { 80, 1 } }, health: 3000);
        // The test waits up to 120 seconds for the boss to wound the player below 2100, which is
        // 70% of 3000.
        RunUntil(() => s_player.CurrentHealth < 2100, 120f);
        int wounded = s_player.CurrentHealth;

        Hold(s_hud.Support_Button);

        Assert.True(s_player.CurrentHealth > wounded);
        Assert.False(s_player.OnRazor);
        // m_useSupport holds the id of the item used, here 80, the heal pack given above.
        Assert.Equal(80, s_hud.m_useSupport);
    }

    [Fact]
    public void ThrownAxeHurtsTheEnemyItHits()
    {
        StartBattle(HCMap.EventMode.BossDuel, new[] { new[] { 0, 1 }, new[] { 77, 1 } });
        NonPlayer enemy = s_manager.GetEnemyList()[0];
        // An enemy that keeps its ground (Xlimit 0: no wandering, no dodging).
        enemy.Xlimit = 0;
        Engine.Run(3f);
        Aim(enemy);
        int health = enemy.CurrentHealth;

        // The secondary fired here is the axe, item 77.
        Hold(s_hud.SecondaryWeapon_Button);
        Engine.Run(1f);

        Assert.True(enemy.CurrentHealth < health);
        Assert.Equal(77, s_hud.m_useSecondary);
    }

    [Fact]
    public void DynamiteHurtsTheEnemyNearItsBlastAndNotOneFarAway()
    {
        StartBattle(HCMap.EventMode.FactionBattle, new[] { new[] { 0, 1 }, new[] { 74, 1 } });
        // With the sight lowered all the way, the least throw bursts some 140 ahead and 20 up:
        // one enemy stands under it, the other 110 beyond.
        NonPlayer near = s_manager.GetEnemyList()[1], far = s_manager.GetEnemyList()[0];
        near.transform.position = new Vector3(0f, 0f, 140f);
        far.transform.position = new Vector3(0f, 0f, 250f);
        int nearHealth = near.CurrentHealth, farHealth = far.CurrentHealth;
        // The stick is held 30 pixels below its centre for 2 seconds.
        Vector2 down = ScreenOf(s_hud.Arrows_Joystick) + new Vector2(0f, -30f);
        Input.Press(down);
        Engine.Run(2f);
        Input.Release(down);

        Hold(s_hud.SecondaryWeapon_Button);
        Engine.Run(4f);

        Assert.True(near.CurrentHealth < nearHealth);
        Assert.Equal(farHealth, far.CurrentHealth);
    }

    [Fact]
    public void DebugConsoleListsTheLogAndItsWinEndsTheDuelWon()
    {
        StartBattle(HCMap.EventMode.BossDuel, new[] { new[] { 0, 1 } });
        // The console is a scene object; it takes the log from when it is enabled.
        Engine.AddToScene(Engine.BuildPrefab(() => new GameObject("GUIDebug", typeof(GUIDebug))));
        Engine.Frame();
        // "+" is clicked before logging; only then is the logged line expected as a label.
        ClickGui("+");
        Debug.Log("a line for the console");
        Engine.Frame();
        Assert.Contains(GUI.LastFrame, r => r.kind == "label" && r.text == "a line for the console");

        // The console's WIN button alone must end the duel as won.
        ClickGui("WIN");
        Engine.Run(12f);
        Assert.True(DuelManager.s_battleWin);
        Assert.Equal(1f, Settings.StatList[17].Value);
    }

    static void ClickGui(string text)
    {
        // Unlike Click, this takes the first matching button of the last frame without waiting for
        // it to settle, and First throws if none is drawn.
        Rect r = GUI.LastFrame.First(g => g.kind == "button" && g.text == text).rect;
        Input.Tap(new Vector2(r.x + r.width / 2f, Screen.height - r.y - r.height / 2f));
        Engine.Run(0.2f);
    }

    [Fact]
    public void CoverTakesTheShotsAtTheHiddenPlayer()
    {
        StartBattle(HCMap.EventMode.BossDuel, new[] { new[] { 0, 1 } });
        Obstacle cover = (Obstacle)Object.FindObjectOfType(typeof(Obstacle));
        // The player leans the phone until standing right behind the cover.
        Input.Tilt(new Vector3(0f, cover.transform.position.x > 0f ? -0.5f : 0.5f, 0f));
        // The wait is up to 5 seconds for the HUD to report hiding with the player within 1 of the
        // cover's x.
        RunUntil(() => s_hud.m_isHidden && Mathf.Abs(s_player.transform.position.x - cover.transform.position.x) < 1f, 5f);
        Input.Tilt(Vector3.zero);
        // After levelling, the player has at most a second to drop below y -5.9.
        RunUntil(() => s_player.transform.position.y < -5.9f, 1f);
        Engine.Run(0.5f);
        int health = s_player.CurrentHealth;

        // Once the player is down behind it (and the bursts aimed before are over), the first
        // shot that lands hits the cover.
        RunUntil(() => cover.CurrentHealth < cover.Health || s_player.CurrentHealth < health, 120f);

        // The cover lost health while the player lost none.
        Assert.True(cover.CurrentHealth < cover.Health);
        Assert.Equal(health, s_player.CurrentHealth);
    }

    [Fact]
    public void BattleTutorialTeachesLookingAimingAndThrowingThenStartsTheFirstBattle()
    {
        TutorialPrefabs();
        StartBattle(HCMap.EventMode.Tutorial, new[] { new[] { 0, 1 }, new[] { 74, 1 } }, ready: () => s_manager.GetAllLoaded());
        HCBattleTutorial hud = (HCBattleTutorial)s_manager.m_controller;
        NonPlayer scarecrow = s_manager.GetEnemyList()[0];
        // Sensitivity is set before the tutorial's first popup is confirmed.
        Settings.Sensitivity = 120f;

        Click("OK");
        RunUntil(() => s_hud.m_active, 5f);
        // The knob stands where the slider reads back the saved value: 70% of the way to 150.
        Assert.Equal(0.58f - 0.7f * 1.16f, hud.Sensitivity_Button.transform.Find("ManagerSlider").localPosition.x, 3);

        Hold(hud.Next_Button);
        Click("OK");
        RunUntil(() => s_hud.m_active, 5f);
        // Up to 10 rounds of aiming, bullet time and a shot are tried, until the tutorial shows
        // its next step.
        for (int i = 0; i < 10 && !hud.m_showTutorial; i++)
        {
            Aim(scarecrow);
            Hold(s_hud.BulletTime_Button);
            Hold(s_hud.PrimaryWeapon_Button);
        }
        Click("OK");
        RunUntil(() => s_hud.m_active, 5f);
        // After that popup, the tutorial stands at step 3.
        Assert.Equal(3, HCBattleTutorial.s_tutorialIndex);

        for (int i = 0; i < 2; i++)
        {
            Hold(s_hud.SecondaryWeapon_Button);
            // Each of the two throws is waited on until launched turns false, up to 10 seconds.
            RunUntil(() => !s_player.CurrentSecondary.launched, 10f);
        }
        Click("FIGHT");
        // FIGHT leads to the first battle, whose HUD prefab TutorialPrefabs registered.
        RunUntil(() => Object.FindObjectOfType(typeof(HCFirstBattle)) != null, 10f);

        Assert.Equal(HCMap.EventMode.FirstBattle, DuelManager.s_eventMode);
    }

    [Fact]
    public void FirstBattleTeachesHealingDisarmingAndReloadingThenIsWon()
    {
        // The first battle's HUD starts switched off; ControllerStart switches it on.
        Prefab(PREFABS + "GUI/Battle/Events/FirstBattle", g => g.AddComponent<HCFirstBattle>().m_active = false);
        StartBattle(HCMap.EventMode.FirstBattle, new[] { new[] { 2, 1 }, new[] { 80, 1 } });
        NonPlayer enemy = s_manager.GetEnemyList()[0];

        // The enemy's opening shot floors the player (a head hit, not the player's headshot).
        Click("OK");
        // After the opening shot, index 2 is still zero.
        Assert.Equal(0f, Settings.StatList[2].Value);
        // The heal pack, item 80, must bring the player back above zero health.
        Hold(s_hud.Support_Button);
        Assert.True(s_player.CurrentHealth > 0);

        // A hit while the trigger is held disarms the enemy; after the popup the trigger is free.
        for (int i = 0; i < 5 && !enemy.m_isDisarmed; i++)
        {
            Aim(enemy);
            Input.Press(ScreenOf(s_hud.PrimaryWeapon_Button));
            Engine.Run(0.3f);
            if (!enemy.m_isDisarmed) { Input.Release(); Engine.Run(0.5f); }
        }
        Click("OK");
        // Although the press still lasts, the fire button reads OFF after the popup.
        Assert.Equal(ButtonMesh.ButtonState.OFF, s_hud.PrimaryWeapon_Button.GetButtonState());
        Input.Release();

        // The gun is emptied in at most 10 rounds before the next popup is confirmed.
        for (int i = 0; i < 10 && s_player.CurrentWeapon.GetCurrentAmmo() > 0; i++) { Aim(enemy); Hold(s_hud.PrimaryWeapon_Button); }
        Click("OK");
        // Kill reloads with a shake when the magazine is empty.
        Kill(enemy);
        Engine.Run(12f);

        Assert.True(DuelManager.s_battleWin);
        Assert.Equal(1f, Settings.StatList[17].Value);
    }

    [Fact]
    public void HostagesAreSavedByBeatingTheirGuardInTime()
    {
        Prefab(PREFABS + "Events/Hostages", g =>
        {
            g.AddComponent<HCSaveHostages>();
            Obstacle hostages = Child<Obstacle>(g.GetComponent<HCSaveHostages>(), "Senores");
            hostages.gameObject.AddComponent<BoxCollider>();
            // The hostages' box stands 40 below and 60 ahead of the event object.
            hostages.transform.localPosition = new Vector3(0f, -40f, 60f);
        });
        StartBattle(HCMap.EventMode.SaveHostages, new[] { new[] { 5, 10 } });
        // The rescue has a running countdown from the start.
        Assert.True(DuelManager.s_countDownTimer > 0f);

        Kill(s_manager.GetEnemyList()[0]);
        Engine.Run(12f);

        Assert.True(DuelManager.s_battleWin);
        // After the rescue, index 8 is one.
        Assert.Equal(1f, Settings.StatList[8].Value);
    }

    [Fact]
    public void StealthMissionEnemiesWakeOnlyAfterAShot()
    {
        Prefab(PREFABS + "GUI/Battle/Events/StealthMission", g => g.AddComponent<HCStealthMission>());
        StartBattle(HCMap.EventMode.StealthMission, new[] { new[] { 5, 10 } });
        Engine.Run(3f);
        // Three seconds pass without a shot, and no enemy may have woken in that time.
        Assert.DoesNotContain(s_manager.GetEnemyList(), e => e.Active);

        // One unaimed shot must wake every enemy within two seconds.
        Hold(s_hud.PrimaryWeapon_Button);
        Engine.Run(2f);

        Assert.All(s_manager.GetEnemyList(), e => Assert.True(e.Active));
    }

    [Fact]
    public void SurvivalWaveClearedHealsThePlayerAndBringsOneEnemyMore()
    {
        Prefab(PREFABS + "GUI/Battle/Events/Survival", g => g.AddComponent<HCSurvival>());
        StartBattle(HCMap.EventMode.Survival, new[] { new[] { 5, 10 } });
        // The first wave holds a single enemy.
        Assert.Single(s_manager.GetEnemyList());
        s_player.CurrentHealth = s_player.Health / 2; // wounded in the waves before

        Kill(s_manager.GetEnemyList()[0]);
        int health = s_player.CurrentHealth;
        // For up to 300 frames, health keeps the value from the frame before the HUD turns off, so
        // the heal at the wave's end is measured from there.
        for (int i = 0; i < 300 && s_hud.m_active; i++)
        {
            health = s_player.CurrentHealth;
            Engine.Frame();
        }
        // The heal is a quarter of full health, capped at full; from 10000 of 20000, the player
        // goes to 15000.
        Assert.Equal(Math.Min(s_player.Health, health + s_player.Health / 4), s_player.CurrentHealth);

        // Once the HUD is back, the next wave brings two enemies, all active, and the battle is
        // not won.
        RunUntil(() => s_hud.m_active, 10f);
        Assert.Equal(2, s_manager.GetEnemyList().Count);
        Assert.All(s_manager.GetEnemyList(), e => Assert.True(e.Active));
        Assert.False(DuelManager.s_battleWin);
    }
}
