/*
 * Plays online duels through Unity and the Photon API, driving both sides from one test process,
 * with xUnit facts that check joining, shooting, health reports, defeat, win, rematch and a bot
 * taking over. The constructor rebuilds the boot state and registers the Online scene and assets
 * before each fact. Each fact then connects, creates or joins a room, loads "Online", speaks for
 * the rival through PhotonNetwork calls and advances time with Engine.Run. The scene and the
 * fighter prefab are built by hand, and Fill gives every still-unset public reference a blank
 * child so components find no null where the scene would hold an object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The online duel through the Photon stand-in: this client and the rival's copy of its fighter are
/// two local views; what the rival's client sends comes in through RPCFrom, and what this client
/// sends to it is read from PhotonNetwork.Sent.
/// </summary>
public class OnlineTests : MapTestBase
{
    /// <summary>
    /// View ID given to the rival's fighter by InstantiateFor; every RPC and serialize call made on
    /// the rival's behalf targets it.
    /// </summary>
    const int RIVAL_VIEW = 2001;
    /// <summary>
    /// Set fresh in every fact, either directly or by StartDuel, before any call that names the
    /// rival.
    /// </summary>
    PhotonPlayer m_rival;

    /// <summary>
    /// xUnit builds a new instance for each fact, so all of this setup runs again before every
    /// test.
    /// </summary>
    public OnlineTests(Xunit.Abstractions.ITestOutputHelper output) : base(output)
    {
        Engine.AddAsset("OnlinePlayer", Engine.BuildPrefab(OnlinePlayerPrefab));
        Engine.AddAsset("ProjectAssets/Prefabs/Trails/Trail", Engine.BuildPrefab(() => { GameObject go = new GameObject("Trail"); go.AddComponent<Trail>(); return go; }));
        Engine.AddAsset("ProjectAssets/Textures/Characters/Player/Base/Weapons/First/Anim/Revolver_Anim", new Texture2D(64, 64));
        Engine.AddAsset("ProjectAssets/Prefabs/BattleScene/Scenario/Desert_CubeMap", Engine.BuildPrefab(() => new GameObject("Desert")));
        Engine.AddScene("Online", BuildOnlineScene);
        // The world map the duel returns to, and the saved game it loads again.
        Engine.AddScene("WorldMap", () => Scene(WorldMap));
        // What the boot and the world map leave: settings, language, item list, statistics, the
        // audio pool, the platform placed by the boot scene. With no leaderboards loaded, saving
        // sends no scores.
        DataBase.SetEncrypterAES();
        // The save is written only after the AES encrypter is chosen, so it passes through that
        // encrypter; it holds one player faction whose boss has 500 money and one equipped item in
        // Odd City.
        DataBase.EncryptDataFile(DataBase.WORLD_FILE_NAME, "<SavedGames><World id=\"0\"><Faction name=\"Player_Faction\" ia=\"false\">"
            + "<Boss name=\"Me\" level=\"1\" constitution=\"10\" dexterity=\"10\" health=\"100\" speed=\"10\" reload=\"10\" accuracy=\"10\" luck=\"10\" money=\"500\" skillpoints=\"0\" experience=\"0\" haircolor=\"Brown\" class=\"Gunner\" currentTerritory=\"Odd City\"/>"
            + "<Inventory><item id=\"0\" level=\"1\" equipped=\"1\"/></Inventory><ConquestTerritories><Territory name=\"Odd City\"/></ConquestTerritories></Faction>"
            + "<Statistics><Stat ID=\"1\" Value=\"0\"/></Statistics><StatisticsOnline><StatOnline ID=\"0\" Value=\"0\"/></StatisticsOnline></World></SavedGames>");
        new GameObject("Platform").AddComponent<Platform>();
        new GameObject("Settings").AddComponent<Settings>();
        new GameObject("AudioManager").AddComponent<AudioManager>();
        // One second of frames lets the Platform, Settings and AudioManager objects just created
        // run their startup before language and data are set.
        Engine.Run(1f);
        LangText.ChangeLanguage(SystemLanguage.English);
        // Items.xml is made from the project's item list resource, stored through the same
        // encrypter as the world save.
        DataBase.EncryptDataFile("Items.xml", ((TextAsset)Resources.Load("ProjectAssets/Misc/Items/Items")).text);
        HCMap.s_factionsNamesList = new List<string>();
        HCMap.s_factionsList = new List<Faction>();
        IEnumerator stats = Settings.CreateStats();
        // Drains the stats coroutine at once without engine frames, so any yield inside it is
        // skipped rather than waited on.
        while (stats.MoveNext()) { }
        Settings.LeaderboardList.Clear();
        Settings.s_EnerGLeft = 30;
        Settings.s_EnerGPremiumLeft = 0;
        Settings.s_DayPass = Settings.s_WeekendPass = false;
        Settings.s_hiGraphics = false;
    }

    /// <summary>
    /// Here the rival owns the room, so this client joins instead of creating; neither fighter
    /// exists until the rival's fighter arrives, and both start only after its returnLoaded.
    /// </summary>
    [Fact]
    public void JoiningARivalsRoomWaitsForItsFighterThenBothStartAtTheirPoints()
    {
        m_rival = new PhotonPlayer { name = "Rival" };
        Fighter(m_rival.customProperties, 100);
        PhotonNetwork.ConnectUsingSettings("1.0");
        Fighter(PhotonNetwork.player.customProperties, 100);
        PhotonNetwork.CreateRoomFor(m_rival, "1-rival", true, true, 2, RoomProperties());
        PhotonNetwork.JoinRoom(PhotonNetwork.GetRoomList()[0]);
        Engine.LoadScene("Online");
        Engine.Run(1f);
        // Not even this client's own fighter exists before the rival's has been instantiated.
        Assert.Empty(Fighters());

        PhotonNetwork.InstantiateFor(m_rival, "OnlinePlayer", Vector3.zero, Quaternion.identity, RIVAL_VIEW);
        Engine.Run(1f);
        PhotonNetwork.RPCFrom(m_rival, RIVAL_VIEW, "returnLoaded", PhotonTargets.OthersBuffered, true);
        Engine.Run(5f);

        Assert.True(Me().Active && Rival().Active);
        // The two start points are the LocalStart and RemoteStart children that BuildOnlineScene
        // gives the OnlineManager.
        Assert.Equal(new Vector3(0f, 0f, -5f), Me().transform.position);
        Assert.Equal(new Vector3(0f, 0f, 15f), Rival().transform.position);
        // The joining client is not master, unlike in StartDuel, where this client creates the
        // room.
        Assert.False(PhotonNetwork.isMasterClient);
        Assert.False(PhotonNetwork.room.open);
        Assert.Contains(PhotonNetwork.Sent, m => m.methodName == "returnLoaded");
    }

    /// <summary>
    /// A remote shot and health report leave this fighter alive; a later report of 0 defeats it,
    /// updates the online statistics and sends exactly three messages in a fixed order.
    /// </summary>
    [Fact]
    public void RivalsShotsAndHealthReportsKeepTheDuelInStepUntilDefeat()
    {
        StartDuel(100);
        int rivalAmmo = Rival().CurrentWeapon.GetCurrentAmmo();

        PhotonNetwork.RPCFrom(m_rival, RIVAL_VIEW, "remoteShoot", PhotonTargets.All, Quaternion.identity);
        PhotonNetwork.RPCFrom(m_rival, MyView(), "returnHealth", PhotonTargets.All, 40);
        // The rival stepped to its x = 3, which is -3 as seen from this side.
        for (int i = 0; i < 30; i++)
        {
            // Thirty frames of the same serialized x = 3 give the rival time to settle near -3;
            // the range allows it to stop up to 0.5 short.
            PhotonNetwork.SerializeFrom(m_rival, RIVAL_VIEW, 3f);
            Engine.Frame();
        }
        Assert.InRange(Rival().transform.position.x, -3.1f, -2.5f);
        Assert.True(Rival().CurrentWeapon.GetCurrentAmmo() < rivalAmmo);
        Assert.True(Me().Active);

        PhotonNetwork.RPCFrom(m_rival, MyView(), "returnHealth", PhotonTargets.All, 0);
        Engine.Run(12f);
        Assert.True(Me().IsDie);
        Assert.Equal(1, Settings.StatOnlineList[1].Value);
        Assert.Equal(0, Settings.StatOnlineList[0].Value);
        // Order matters: the join's returnLoaded, then returnDeath on defeat, then startCountdown.
        Assert.Equal(new[] { "returnLoaded", "returnDeath", "startCountdown" }, PhotonNetwork.Sent.Select(m => m.methodName));
    }

    /// <summary>
    /// With the rival at 10 health one shot kills it; this client sends the shot on its own view
    /// and the fatal health on the rival's view.
    /// </summary>
    [Fact]
    public void ShotKillingTheRivalWinsAPerfectDuelAndContinueLeavesTheRoom()
    {
        StartDuel(10);
        Fire();
        Assert.True(Rival().IsDie);
        Assert.Contains(PhotonNetwork.Sent, m => m.methodName == "remoteShoot" && m.viewID == MyView());
        Assert.Contains(PhotonNetwork.Sent, m => m.methodName == "returnHealth" && m.viewID == RIVAL_VIEW && (int)m.parameters[0] <= 0);

        Engine.Run(5f);
        // The rival's startCountdown is answered only after the 5 seconds have let the death play
        // out.
        PhotonNetwork.RPCFrom(m_rival, RIVAL_VIEW, "startCountdown", PhotonTargets.OthersBuffered);
        Engine.Run(9f);
        Assert.Equal(1, Settings.StatOnlineList[0].Value);
        Assert.Equal(1, Settings.StatOnlineList[2].Value);

        // Continue after a win must leave the room and load WorldMap.
        Tap(HCOnlineBattle.GetOnlineBattle().TapToContinue_Button);
        Engine.Run(1f);
        Assert.Null(PhotonNetwork.room);
        Assert.Equal("WorldMap", Application.loadedLevelName);
    }

    /// <summary>
    /// Sent is cleared after defeat so that the single check below sees only the reply to askRetry.
    /// </summary>
    [Fact]
    public void RematchAskedByTheRivalCanBeDeclined()
    {
        StartDuel(100);
        PhotonNetwork.RPCFrom(m_rival, MyView(), "returnHealth", PhotonTargets.All, 0);
        Engine.Run(12f);
        PhotonNetwork.Sent.Clear();

        PhotonNetwork.RPCFrom(m_rival, RIVAL_VIEW, "askRetry", PhotonTargets.OthersBuffered);
        ClickGui(LangText.GetText("NO"));
        // The expected string is the message's ToString form: method, argument and view ID.
        Assert.Equal(new[] { "doRetry(False) on " + MyView() }, PhotonNetwork.Sent.Select(m => m.ToString()));

        // Declining brings up a second popup whose OK leaves the room.
        ClickGui(LangText.GetText("OK"));
        Engine.Run(1f);
        Assert.Null(PhotonNetwork.room);
        Assert.Equal("WorldMap", Application.loadedLevelName);
    }

    /// <summary>
    /// With 10 energy, retry only opens a popup and asks nothing of the rival; with 30 it sends
    /// askRetry, and the accepted rematch leaves 15.
    /// </summary>
    [Fact]
    public void RematchNeedsEnergyAndWaitsForTheRivalToLoadAgain()
    {
        StartDuel(100);
        PhotonNetwork.RPCFrom(m_rival, MyView(), "returnHealth", PhotonTargets.All, 0);
        Engine.Run(12f);
        PhotonNetwork.RPCFrom(m_rival, RIVAL_VIEW, "startCountdown", PhotonTargets.OthersBuffered);
        Engine.Run(3f);
        ButtonMesh retry = HCOnlineBattle.GetOnlineBattle().TapToRetry_Button;

        Settings.s_EnerGLeft = 10;
        Tap(retry);
        // Dismisses the popup that low energy brings up instead of the request.
        ClickGui(LangText.GetText("OK"));

        Assert.DoesNotContain(PhotonNetwork.Sent, m => m.methodName == "askRetry");

        Settings.s_EnerGLeft = 30;
        Tap(retry);
        Assert.Contains(PhotonNetwork.Sent, m => m.methodName == "askRetry");
        PhotonNetwork.RPCFrom(m_rival, RIVAL_VIEW, "doRetry", PhotonTargets.OthersBuffered, true);
        Engine.Run(6f);
        Assert.False(Me().IsDie);
        Assert.Equal(15, Settings.s_EnerGLeft);
        // After the rematch this fighter is alive but idle until the rival reports loaded once
        // more.
        Assert.False(Me().Active);

        PhotonNetwork.RPCFrom(m_rival, RIVAL_VIEW, "returnLoaded", PhotonTargets.OthersBuffered, true);
        Engine.Run(5f);
        Assert.True(Me().Active && Rival().Active);
    }

    /// <summary>
    /// Rival at 1000 health survives one shot, so the duel is still running when its player leaves.
    /// </summary>
    [Fact]
    public void RivalLeavingMidDuelHandsItsFighterToABot()
    {
        StartDuel(1000);
        Fire();
        Assert.InRange(Rival().CurrentHealth, 1, 999);

        PhotonNetwork.RemoveRemotePlayer(m_rival);
        Assert.True(Rival().isBot && Rival().Active && OnlineManager.s_hasBot);
        Assert.False(Rival().OnRazor);
    }

    /// <summary>
    /// With maxPlayers forced to 1 and the Bot room property set, the scene itself starts a duel
    /// against the pooled NonPlayer at the remote start point.
    /// </summary>
    [Fact]
    public void RoomNobodyJoinedStartsAgainstABot()
    {
        // The sight sways and the bot steps aside at random; one draw for every run.
        UnityEngine.Random.seed = 7;
        PhotonNetwork.ConnectUsingSettings("1.0");
        Fighter(PhotonNetwork.player.customProperties, 100);
        PhotonNetwork.CreateRoom("1-alone", true, true, 2, RoomProperties(), null);
        // What the header does when nobody came in time.
        PhotonNetwork.room.maxPlayers = 1;
        PhotonNetwork.room.customProperties.Add("Bot", true);
        Engine.LoadScene("Online");
        Engine.Run(6f);
        NonPlayer bot = (NonPlayer)Object.FindObjectOfType(typeof(NonPlayer));
        Assert.True(bot.Active && Me().Active);
        Assert.Same(Me(), bot.Target);
        Assert.Equal(15f, bot.transform.position.z);
        Assert.False(PhotonNetwork.room.visible);

        // The bot shot dead in the sight fades out before the duel ends as a win.
        bot.CurrentHealth = 1;
        // Moved from its pooled place at x = 50 onto the line of fire at the remote start point.
        bot.transform.position = new Vector3(0f, 0f, 15f);
        Fire();
        Assert.True(bot.IsDie);
        // Game over is not immediate after the kill; it comes once the 3 seconds have passed.
        Assert.False(OnlineManager.GetGameOverStatus());
        Engine.Run(3f);
        Assert.True(OnlineManager.GetGameOverStatus() && DuelManager.s_battleWin);
    }

    // ---- the duel's steps ----

    void StartDuel(int rivalHealth)
    {
        // The sight sways at random while it waits; one sway for every run.
        UnityEngine.Random.seed = 7;
        // This client creates the room and so is master; the rival is added as a remote player
        // with the given health, its fighter is instantiated a second after the scene loads, and
        // its returnLoaded lets both start.
        PhotonNetwork.ConnectUsingSettings("1.0");
        PhotonNetwork.playerName = "Me";
        Fighter(PhotonNetwork.player.customProperties, 100);
        PhotonNetwork.CreateRoom("1-mine", true, true, 2, RoomProperties(), null);
        m_rival = PhotonNetwork.AddRemotePlayer("Rival");
        Fighter(m_rival.customProperties, rivalHealth);
        Engine.LoadScene("Online");
        Engine.Run(1f);
        PhotonNetwork.InstantiateFor(m_rival, "OnlinePlayer", Vector3.zero, Quaternion.identity, RIVAL_VIEW);
        PhotonNetwork.RPCFrom(m_rival, RIVAL_VIEW, "returnLoaded", PhotonTargets.OthersBuffered, true);
        Engine.Run(5f);
        Assert.True(Me().Active);
    }

    /// <summary>
    /// Holds the primary weapon button's screen point for 0.3 seconds, then lets go and waits
    /// another 0.3 so the shot and its messages complete.
    /// </summary>
    void Fire()
    {
        Input.Press(ScreenOf(HCOnlinePlayer.GetOnlinePlayerController().PrimaryWeapon_Button));
        Engine.Run(0.3f);
        Input.Release();
        Engine.Run(0.3f);
    }

    /// <summary>Once the popup has opened out, a tap on its button.</summary>
    static void ClickGui(string text)
    {
        // IMGUI rects count y from the top of the screen and input from the bottom, so the centre
        // is flipped: with height 480 and a rect at y 100, height 40, the tap lands at y 360.
        Engine.Run(1f);
        // Last picks the most recently drawn button with that text, so the topmost popup wins over
        // a same-text button beneath it.
        Rect r = GUI.LastFrame.Last(g => g.kind == "button" && g.text == text).rect;
        Input.Tap(new Vector2(r.x + r.width / 2f, UnityEngine.Screen.height - r.y - r.height / 2f));
        Engine.Run(0.2f);
    }

    /// <summary>
    /// Both fighters are found by type, so this is empty until a fighter has been instantiated.
    /// </summary>
    static OnlinePlayer[] Fighters() { return Object.FindObjectsOfType(typeof(OnlinePlayer)).Cast<OnlinePlayer>().ToArray(); }

    /// <summary>
    /// First throws when no fighter here is owned by this client, so call it only after the scene
    /// has created this client's fighter.
    /// </summary>
    static OnlinePlayer Me() { return Fighters().First(p => p.photonView.isMine); }

    static int MyView() { return Me().photonView.viewID.ID; }

    /// <summary>
    /// The rival's fighter is the one this client does not own; while a bot has taken over it stays
    /// the same object.
    /// </summary>
    static OnlinePlayer Rival() { return Fighters().First(p => !p.photonView.isMine); }

    /// <summary>What the header puts in the player's properties before looking for a room.</summary>
    static void Fighter(Hashtable properties, int health)
    {
        // Health is the only stat that varies; StartDuel uses it to make the rival die from one
        // shot, survive it, or take more.
        properties["Stats"] = new Dictionary<string, int> { { "Level", 1 }, { "Health", health }, { "Constitution", 10 }, { "Speed", 10 }, { "Reload", 10 }, { "Dexterity", 10 }, { "Luck", 10 }, { "Accuracy", 10 } };
        properties["Equip"] = new Dictionary<int, int> { { 0, 1 }, { 80, 1 } };
        properties["HairColor"] = global::Character.HairColor.Brown;
        properties["Money"] = 500;
    }

    /// <summary>
    /// Read by the Online scene through the room's custom properties; both facts and StartDuel pass
    /// the same desert daytime set.
    /// </summary>
    static Hashtable RoomProperties()
    {
        Hashtable h = new Hashtable();
        h.Add("Territory", Territory.Type.Desert);
        h.Add("DayTime", DuelManager.DayTime.day);
        return h;
    }

    // ---- what the Online scene and the "OnlinePlayer" prefab hold ----

    static void BuildOnlineScene()
    {
        // s_slot restarts for each scene build, so filler children are laid out from the first
        // grid place again.
        s_slot = 0;
        GameObject[] roots =
        {
            Root<Online>("Online", null),
            Root<TBMaticTM>("TBMaticTM", go =>
            {
                Character placeholder = Child(go, "Placeholder", Vector3.zero).gameObject.AddComponent<Character>();
                FillAll(placeholder.gameObject);
                go.GetComponent<TBMaticTM>().m_animCharPlacerholder = new[] { placeholder };
            }),
            Root<OnlineManager>("OnlineManager", go => go.GetComponent<OnlineManager>().StartPoints = new[] { Child(go, "LocalStart", new Vector3(0f, 0f, -5f)), Child(go, "RemoteStart", new Vector3(0f, 0f, 15f)) }),
            Root<ParticleTextManager>("ParticleTextManager", null),
            Root<HCOnlineBattle>("HCOnlineBattle", go =>
            {
                HCOnlineBattle battle = go.GetComponent<HCOnlineBattle>();
                (battle.YouWin = Child(go, "YouWin", Vector3.zero)).gameObject.AddComponent<Sprite>();
                // Each tap box holds its button and sits a little nearer the camera than the rest.
                (battle.TapToContinueBox = Child(go, "TapToContinueBox", new Vector3(0.4f, 0f, -0.02f))).gameObject.AddComponent<Animation>();
                battle.TapToContinue_Button = ButtonUnder(battle.TapToContinueBox, "TapToContinue_Button");
                (battle.TapToRetryBox = Child(go, "TapToRetryBox", new Vector3(-0.4f, 0f, -0.02f))).gameObject.AddComponent<Animation>();
                battle.TapToRetry_Button = ButtonUnder(battle.TapToRetryBox, "TapToRetry_Button");
            }),
            Root<HCOnlinePlayer>("HCOnlinePlayer", go =>
            {
                HCOnlinePlayer controller = go.GetComponent<HCOnlinePlayer>();
                // The HUD starts switched off; the manager switches it on with its player.
                controller.m_active = false;
                // The stick rests at the middle of its pad.
                controller.Arrows_Joystick = ButtonUnder(go.transform, "Arrows_Joystick");
                controller.Arrows_Joystick.m_dragObject.transform.localPosition = Vector3.zero;
                (controller.Joystick = Child(go, "Joystick", Vector3.zero).gameObject).AddComponent<BoxCollider>();
                (controller.Buttons = Child(go, "Buttons", Vector3.zero).gameObject).AddComponent<BoxCollider>();
                (controller.AimModeBar = Child(go, "AimModeBar", Vector3.zero).gameObject.AddComponent<MeshRenderer>()).gameObject.AddComponent<BoxCollider>();
                controller.AimModeClusters = new[] { Child(go, "Cluster", Vector3.zero).gameObject.AddComponent<MeshRenderer>() };
            }),
            Root<Loading>("Loading", null),
            // The scene's one pooled enemy waits out of the line of fire.
            Root<NonPlayer>("Bot", go => { Body(go); go.transform.position = new Vector3(50f, 0f, 0f); }),
        };
        foreach (GameObject root in roots) Engine.AddToScene(root);
    }

    /// <summary>
    /// The build callback runs before FillAll, so the references it sets are kept and only what
    /// stays unset gets filler children.
    /// </summary>
    static GameObject Root<T>(string name, Action<GameObject> build) where T : Component
    {
        return Engine.BuildPrefab(() =>
        {
            GameObject go = new GameObject(name);
            go.AddComponent<T>();
            if (build != null) build(go);
            FillAll(go);
            return go;
        });
    }

    /// <summary>
    /// The MainCamera tag lets Camera.main find this fighter's camera; FillAll comes last so the
    /// explicit cameras, head and weapon are kept.
    /// </summary>
    static GameObject OnlinePlayerPrefab()
    {
        GameObject go = new GameObject("OnlinePlayer");
        go.AddComponent<PhotonView>();
        OnlinePlayer player = go.AddComponent<OnlinePlayer>();
        go.AddComponent<NetworkPlayerScript>();
        Body(go);
        player.m_mainCamera = Child(go, "Camera", new Vector3(0f, 0f, 0.5f)).gameObject.AddComponent<Camera>();
        player.m_mainCamera.tag = "MainCamera";
        player.m_mainCamera.gameObject.AddComponent<Animation>();
        player.m_cameraBloom = player.m_mainCamera.gameObject.AddComponent<BloomAndLensFlares>();
        player.m_head = Child(go, "Head", new Vector3(0f, 0f, 1.5f));
        player.m_OnlineHUDcamera = Child(go, "HUDCamera", Vector3.zero).gameObject.AddComponent<Camera>();
        Transform holder = Child(go, "WeaponRenderer", Vector3.zero);
        holder.gameObject.AddComponent<BoxCollider>();
        player.CurrentWeapon = Child(holder.gameObject, "Weapon", Vector3.zero).gameObject.AddComponent<Weapon>();
        player.CurrentWeapon.gameObject.AddComponent<MeshRenderer>();
        player.CurrentWeapon.sprite = player.CurrentWeapon.gameObject.AddComponent<Sprite>();
        player.CurrentWeapon.sprite.FPS = 12;
        // Two one-frame clips on a two-column sheet: Idle on frame 0 and Shoot on frame 1.
        player.CurrentWeapon.sprite.XmlAnimData = new TextAsset("<Animations><Animation Name=\"Idle\" TextureID=\"0\" StartFrame=\"0\" EndFrame=\"0\" Rows=\"1\" Columns=\"2\" NumLoops=\"1\"/><Animation Name=\"Shoot\" TextureID=\"0\" StartFrame=\"1\" EndFrame=\"1\" Rows=\"1\" Columns=\"2\" NumLoops=\"1\"/></Animations>");
        player.CurrentWeapon.gameObject.AddComponent<Animation>();
        FillAll(go);
        return go;
    }

    /// <summary>
    /// Filling the new button right away means its own public references, such as the joystick's
    /// m_dragObject used in BuildOnlineScene, already have children when the caller reads them.
    /// </summary>
    static ButtonMesh ButtonUnder(Transform parent, string name)
    {
        ButtonMesh button = Child(parent.gameObject, name, Vector3.zero).gameObject.AddComponent<ButtonMesh>();
        FillAll(button.gameObject);
        return button;
    }

    /// <summary>The body is a quad whose texture coordinates tell where a shot hit (0.5, 0.55 at its middle).</summary>
    static void Body(GameObject go)
    {
        // The quad spans x from -1 to 1 and y from -2.2 to 1.8, so v = (y + 2.2) / 4 and the
        // object's origin maps to (0.5, 0.55).
        Mesh quad = new Mesh();
        quad.vertices = new[] { new Vector3(-1f, -2.2f, 0f), new Vector3(1f, -2.2f, 0f), new Vector3(-1f, 1.8f, 0f), new Vector3(1f, 1.8f, 0f) };
        quad.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
        // Both triangles wind clockwise as seen from negative z.
        quad.triangles = new[] { 0, 2, 1, 2, 3, 1 };
        go.AddComponent<MeshCollider>().sharedMesh = quad;
        go.AddComponent<MeshRenderer>();
    }

    /// <summary>
    /// Sets the local position after parenting, so the offset is taken in the parent's space.
    /// </summary>
    static Transform Child(GameObject parent, string name, Vector3 local)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        go.transform.localPosition = local;
        return go.transform;
    }

    /// <summary>
    /// Counts every filler child made since the last scene build; each one gets the next place in
    /// the grid.
    /// </summary>
    static int s_slot;
    /// <summary>
    /// Public fields with these names are never filled, so they keep whatever the components
    /// assign.
    /// </summary>
    static readonly string[] s_setAtRunTime = { "player", "m_player", "m_battlecontroller", "m_controller", "m_playercontroller", "Target", "CurrentTerritory", "CurrentFaction", "m_testingEnemyPrefab" };

    /// <summary>
    /// Only the root's own components are filled here; Fill itself descends into the children it
    /// creates.
    /// </summary>
    static void FillAll(GameObject root)
    {
        foreach (Component c in root.GetComponents<Component>()) Fill(c, 0);
    }

    /// <summary>Each unset public reference gets a blank child named after the field, each at its own place.</summary>
    static void Fill(Component script, int depth)
    {
        // Non-MonoBehaviour components are left alone, and recursion stops below depth 3 so
        // fillers whose own fields need fillers cannot go on without end.
        if (!(script is MonoBehaviour) || depth > 3) return;
        foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType;
            if (t.IsArray && typeof(Object).IsAssignableFrom(t.GetElementType()))
            {
                // Arrays of Unity objects become empty rather than null, and their elements are
                // never filled.
                if (f.GetValue(script) == null) f.SetValue(script, Array.CreateInstance(t.GetElementType(), 0));
                continue;
            }
            // Read as (not a Component and not a GameObject) or abstract: such fields cannot take
            // a filler and are skipped.
            if (!typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject) || t.IsAbstract) continue;
            // The cast to UnityEngine.Object uses Unity's equality, so a destroyed reference
            // counts as unset and is filled again.
            if (f.GetValue(script) as Object != null || s_setAtRunTime.Contains(f.Name)) continue;
            GameObject child = new GameObject(f.Name);
            child.transform.parent = script.transform;
            child.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            // The grid is 28 columns by 16 rows at 0.6 spacing: slot 30 goes to x = -8.1 + 2 × 0.6
            // = -6.9 and y = 4.5 - 1 × 0.6 = 3.9, and slot 448 wraps back to the first place.
            child.transform.position = new Vector3(-8.1f + s_slot % 28 * 0.6f, 4.5f - s_slot / 28 % 16 * 0.6f, 0f);
            s_slot++;
            if (t == typeof(GameObject)) { f.SetValue(script, child); continue; }
            // Every GameObject already has a Transform that AddComponent cannot add again, so a
            // Transform field takes the child's own.
            Component added = t == typeof(Transform) ? child.transform : child.AddComponent(t);
            f.SetValue(script, added);
            // The new component's fields are filled in turn, one level deeper.
            foreach (Component c in child.GetComponents<Component>()) Fill(c, depth + 1);
        }
    }
}
