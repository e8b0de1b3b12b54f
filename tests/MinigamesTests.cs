using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

public class MinigamesTests : EngineTestBase
{
    const int MONEY = 1000;
    TextAsset m_clips;

    /// <summary>
    /// What the scenes before leave (the items file, a save whose player has MONEY coins and the
    /// shotgun, one shot a pull; the map's faction list, the stats, the platform, the popup manager
    /// and the loading screen), then the battle scene: camera, TBMaticTM, DuelManager with its player,
    /// player HUD and battle HUD. SetUp is called as HCMap does; the event's prefab is given.
    /// </summary>
    DuelManager Battle(HCMap.EventMode mode, Func<GameObject> eventPrefab)
    {
        s_slot = 0;
        DataBase.SetEncrypterAES();
        DataBase.EncryptDataFile(DataBase.ITEM_FILE_NAME, (Resources.Load("ProjectAssets/Misc/Items/Items") as TextAsset).text);
        DataBase.EncryptDataFile(DataBase.WORLD_FILE_NAME, "<SavedGames><World id=\"0\"><Faction name=\"Player_Faction\" ia=\"false\">"
            + "<Boss name=\"Ann\" level=\"10\" constitution=\"10\" dexterity=\"10\" health=\"100\" speed=\"10\" reload=\"10\" accuracy=\"10\" luck=\"10\" money=\"" + MONEY + "\" skillpoints=\"0\" experience=\"0\" haircolor=\"Black\" class=\"Gunner\"/>"
            + "<Inventory><item id=\"2\" level=\"3\" equipped=\"1\"/></Inventory></Faction></World></SavedGames>");
        HCMap.s_factionsNamesList = new List<string>();
        Settings.StatList.Clear();
        Settings.CreateStats().MoveNext();

        // Sprite animation data as the prefabs hold it (a Resources path that is absolute reads
        // that file): the weapon's "Idle" and "Shoot", a bottle's "Hit".
        Directory.CreateDirectory(m_dataPath);
        File.WriteAllText(Path.Combine(m_dataPath, "Clips.xml"), "<Animations>" + string.Concat(new[] { "Idle", "Shoot", "Hit" }.Select(n =>
            "<Animation Name=\"" + n + "\" TextureID=\"0\" StartFrame=\"0\" EndFrame=\"3\" Rows=\"1\" Columns=\"4\" NumLoops=\"1\"/>")) + "</Animations>");
        m_clips = Resources.Load(Path.Combine(m_dataPath, "Clips")) as TextAsset;
        Engine.AddAsset("ProjectAssets/Textures/Characters/Player/Base/Weapons/First/Anim/Shotgun_Anim", new Texture2D(4, 1));
        Engine.AddAsset(mode == HCMap.EventMode.Game ? "ProjectAssets/Prefabs/GUI/Battle/Events/Odd23" : "ProjectAssets/Prefabs/Events/Bottles", Engine.BuildPrefab(eventPrefab));
        Engine.AddAsset("ProjectAssets/Prefabs/GUI/Battle/Events/Carta", Engine.BuildPrefab(() => new GameObject("Carta", typeof(MeshFilter), typeof(MeshRenderer))));
        Engine.AddAsset("ProjectAssets/Prefabs/BattleScene/Scenario/Desert", Engine.BuildPrefab(() => new GameObject("Desert")));
        Engine.AddAsset("ProjectAssets/Prefabs/BattleScene/Dome", Engine.BuildPrefab(() => new GameObject("Dome", typeof(MeshRenderer))));
        Engine.AddAsset("ProjectAssets/Prefabs/Trails/Trail", Engine.BuildPrefab(() => new GameObject("Trail", typeof(Trail))));
        Engine.AddToScene(Engine.BuildPrefab(() => new GameObject("Platform", typeof(Platform))));
        Engine.AddToScene(Engine.BuildPrefab(() => new GameObject("PopUp", typeof(Popup))));
        Engine.AddToScene(Engine.BuildPrefab(() => Part<Loading>("Loading", null).gameObject));
        Engine.Frame();

        Engine.AddScene("Battle", () =>
        {
            List<GameObject> roots = new List<GameObject>();
            Engine.BuildPrefab(() =>
            {
                roots.Add(MainCamera().gameObject);
                roots[0].AddComponent<BloomAndLensFlares>();
                TBMaticTM blender = new GameObject("TBMaticTM").AddComponent<TBMaticTM>();
                blender.m_charPlaceholder = Part<Character>("CharPlaceholder", blender.transform);
                Fill(blender);
                roots.Add(blender.gameObject);
                DuelManager duel = Part<DuelManager>("DuelManager", null);
                roots.Add(duel.gameObject);
                // The player's HUD, off until the event turns it on: joystick (its knob centred),
                // buttons, aim bar and weapon holder with their colliders; the animated weapon.
                HCPlayer hud = duel.player.m_playercontroller;
                hud.m_active = false;
                hud.Arrows_Joystick.m_dragObject.transform.localPosition = Vector3.zero;
                foreach (GameObject g in new[] { hud.Joystick, hud.Buttons, hud.AimModeBar.gameObject }) g.AddComponent<BoxCollider>();
                Transform holder = new GameObject("WeaponRenderer", typeof(BoxCollider)).transform;
                holder.parent = duel.player.transform;
                duel.player.CurrentWeapon.transform.parent = holder;
                duel.player.CurrentWeapon.gameObject.AddComponent<Animation>();
                Sprite weapon = duel.player.CurrentWeapon.gameObject.AddComponent<Sprite>();
                weapon.FPS = 12;
                weapon.XmlAnimData = m_clips;
                // The battle HUD's animated parts.
                duel.m_battlecontroller.YouWin.gameObject.AddComponent<MeshRenderer>();
                duel.m_battlecontroller.YouWin.gameObject.AddComponent<Sprite>();
                duel.m_battlecontroller.TapToContinueBox.gameObject.AddComponent<Animation>();
                return null;
            });
            foreach (GameObject root in roots) Engine.AddToScene(root);
        });
        Engine.LoadScene("Battle");
        Engine.Frame();
        DuelManager manager = DuelManager.GetDuelManager();
        manager.SetUp(mode, string.Empty, "Oasis", "Oasis", Territory.Type.Desert, 0);
        return manager;
    }

    static T Part<T>(string name, Transform parent) where T : Component
    {
        return (T)Part(typeof(T), name, parent, 0);
    }

    static Component Part(Type t, string name, Transform parent, int depth)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        Component c = t == typeof(Transform) ? go.transform : go.AddComponent(t);
        if (c is TextMesh || c is Sprite || c is Item) go.AddComponent<MeshRenderer>();
        Fill(c, depth);
        return c;
    }

    static int s_slot;

    /// <summary>
    /// Each unset public reference a scene script holds: a child named after the field, each at
    /// its own place in view; arrays empty, as a scene holds them. The references the code sets
    /// itself (the managers, the HUD slot, characters other than the DuelManager's player) stay
    /// unset.
    /// </summary>
    static void Fill(Component script, int depth = 0)
    {
        if (!(script is MonoBehaviour) || depth > 3) return;
        foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType;
            if (t.IsArray && f.GetValue(script) == null) f.SetValue(script, Array.CreateInstance(t.GetElementType(), 0));
            if (f.GetValue(script) as Object != null || t.IsAbstract || t == typeof(HUDController) || typeof(UniversalManager).IsAssignableFrom(t)) continue;
            if (typeof(Character).IsAssignableFrom(t) && !(script is DuelManager)) continue;
            if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t)) continue;
            Component part = Part(t == typeof(GameObject) ? typeof(Transform) : t, f.Name, script.transform, depth + 1);
            f.SetValue(script, t == typeof(GameObject) ? (object)part.gameObject : part);
            int i = s_slot++;
            part.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            part.transform.position = new Vector3(-4f + (i % 14) * 0.6f, -3f + (i / 14 % 10) * 0.6f, 0f);
        }
    }

    [Fact]
    public void Odd23RoundsPayThePotAndCountTheBetsWon()
    {
        HCOdd23 hc = (HCOdd23)Battle(HCMap.EventMode.Game, () => Part<HCOdd23>("Odd23", null).gameObject).m_controller;
        UnityEngine.Random.seed = 6;
        Engine.Run(3f);
        Assert.Equal("Button_OFF", hc.Deal_Button.m_textureName);

        // Round 1: the least bet, 5% of the coins; one card each, a hit, then the player stands
        // on 19. The dealer, on 13 with two cards, doubles both bets and takes one card: 23 wins.
        Tap(hc.Bet_Button, 4f);
        Assert.Equal(50, hc.m_playerBet);
        Tap(hc.Deal_Button, 4f);
        Tap(hc.Hold_Button, 8f);
        Assert.True(hc.m_opponentDoubled && hc.m_playerLose);
        Assert.Equal(19, hc.m_playerScore);
        Assert.Equal(23, hc.m_opponentScore);
        Assert.Equal(MONEY - 100, Player.GetPlayer().Money);

        // Round 2, dealt the other way round: bet 5% of 900; the player doubles on 13, gets 23
        // and holds; the dealer draws past 23. The doubled pot, 180, is paid.
        Tap(hc.Continue_Button, 3f);
        Tap(hc.Bet_Button, 6f);
        Tap(hc.Deal_Button, 4f);
        Assert.Equal(13, hc.m_playerScore);
        Tap(hc.Double_Button, 8f);
        Assert.True(hc.m_playerWin);
        Assert.Equal(23, hc.m_playerScore);
        Assert.True(hc.m_opponentScore > 23);
        Assert.Equal(MONEY - 100 - 90 + 180, Player.GetPlayer().Money);
        Assert.Equal(1, Settings.StatList[4].Value);
        Assert.Equal(1, Settings.StatList[21].Value);

        // Round 3: the atlas reader adds a "Void" frame to every atlas; seed 44 would draw it as
        // the first card from a deck read with it.
        Tap(hc.Continue_Button, 3f);
        UnityEngine.Random.seed = 44;
        Tap(hc.Bet_Button, 6f);
        Assert.DoesNotContain("Void", GameObject.FindGameObjectsWithTag("Card").Select(g => g.name));
        Assert.True(hc.m_playerScore > 0 && hc.m_opponentScore > 0);
    }

    [Fact]
    public void Odd23OffersNoDoubleTheDealerCannotPay()
    {
        HCOdd23 hc = (HCOdd23)Battle(HCMap.EventMode.Game, () => Part<HCOdd23>("Odd23", null).gameObject).m_controller;
        UnityEngine.Random.seed = 1;
        Engine.Run(3f);

        // Three steps up from the least bet: the dealer matches 463 coins with fewer left; the
        // player, who could pay it again, is dealt 11 on two cards.
        for (int i = 0; i < 3; i++) Tap(hc.RightArrow_Button);
        Tap(hc.Bet_Button, 4f);
        Tap(hc.Deal_Button, 4f);
        Assert.Equal(463, hc.m_opponentBet);
        Assert.InRange(hc.m_opponentMoney, 1, hc.m_opponentBet - 1);
        Assert.True(Player.GetPlayer().Money >= hc.m_playerBet);
        Assert.Equal(11, hc.m_playerScore);
        Assert.False(hc.Double_Button.m_active);
    }

    [Fact]
    public void BottleContestPaysAQuarterOfTheBetPerBottleAfterTheFirst()
    {
        // The Bottles prefab: HCBottleContest with its bet panel, and five bottles, each with a
        // collider and a Sprite whose animation data holds the clip "Hit": two in the line of
        // sight, three off to the sides.
        DuelManager m = Battle(HCMap.EventMode.ShotBottles, () =>
        {
            HCBottleContest contest = Part<HCBottleContest>("Bottles", null);
            foreach (Vector3 place in new[] { new Vector3(0f, 0f, 5f), new Vector3(0f, 0f, 8f), new Vector3(4f, 3f, 5f), new Vector3(-4f, 3f, 5f), new Vector3(5f, -3f, 5f) })
            {
                GameObject bottle = new GameObject("Bottle", typeof(MeshRenderer), typeof(BoxCollider), typeof(Sprite), typeof(Bottle));
                bottle.transform.parent = contest.transform;
                bottle.transform.position = place;
                Sprite sprite = bottle.GetComponent<Sprite>();
                sprite.FPS = 12;
                sprite.texture = new Texture[] { new Texture2D(4, 1) };
                sprite.XmlAnimData = m_clips;
            }
            return contest.gameObject;
        });
        HCBottleContest hc = (HCBottleContest)m.m_controller;
        Engine.Run(4f);

        // One step up from the least bet (5% of the coins) of four up to 20%; then get ready,
        // draw, and the clock runs. Taps on the panel while the player gets ready change nothing.
        Tap(hc.RightArrow_Button);
        Tap(hc.Bet_Button);
        Tap(hc.RightArrow_Button);
        Tap(hc.Bet_Button, 5f);
        Assert.Equal(100, hc.m_playerBet);
        Assert.True(DuelManager.s_countDownTimer > 0f);
        UnityEngine.Random.seed = 1;
        for (int i = 0; i < HCBottleContest.NUM_SHOTS; i++) Tap(Player.GetPlayer().m_playercontroller.PrimaryWeapon_Button, 1.5f);
        Engine.Run(10f);

        // Two bottles: the bet and a quarter of it come back, 25 coins won; one bet won.
        Assert.Equal(2, hc.m_destroyedBottles);
        Assert.StartsWith((MONEY + 25) + " ", m.m_battlecontroller.MoneyValue_Label.text);
        Assert.Equal(1, Settings.StatList[4].Value);
        Assert.Equal(1, Settings.StatList[22].Value);
    }
}
