/*
 * Drives the game's shared services through the same calls their callers use, then reads the
 * results back from the screen and the scene: GUI records, mesh UVs, texture offsets, audio
 * sources and the files written to disk. The constructor resets the static settings, language and
 * atlas state that every test depends on. Dispose puts back the pieces a test may have changed.
 * Tests that need data the game does not ship call OwnResources, which copies the Resources folder
 * and points Resources.Root at the copy, so the extra files never touch the shipped folder. The
 * helpers at the end turn drawn GUI, UVs and audio sources into plain values that the asserts
 * compare.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using PlatformStandIn;
using UnityEngine;
using Xunit;
using static clientPlatform.Responses;
using AtlasType = AtlasResources.AtlasType;

/// <summary>
/// The shared services as their callers drive them: the achievement tracker and its banner, the
/// popups, the language packs from the options screen, the sound pool, the GUI atlases, sprite
/// clips, screen fades, the loading screen and the portrait renderer. Where a job needs data the
/// game does not ship (a second language, a character atlas, a sprite's clip list), the test adds
/// it to its own copy of the Resources folder.
/// </summary>
public class ServicesTests : MapTestBase
{
    /// <summary>
    /// Relative to the Resources root and without an extension: WeaponAtlas writes the PNG at this
    /// path plus ".png", and GetCharacterTexture is given the same path to cut the revolver from
    /// it.
    /// </summary>
    const string WeaponAtlasPath = "ProjectAssets/Textures/Characters/Player/Atlas/Base/Editor/Weapon";
    // A blank 32x32 PNG, for a character atlas smaller than the 64x64 GUI atlases.
    const string Png32 = "iVBORw0KGgoAAAANSUhEUgAAACAAAAAgCAYAAABzenr0AAAAGklEQVR42u3BAQEAAACCIP+vbkhAAQAAAO8GECAAAcm1w7EAAAAASUVORK5CYII=";
    /// <summary>
    /// Used with reflection to reach private static fields and methods, so that caches and events
    /// can be reset between tests.
    /// </summary>
    const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static;

    /// <summary>
    /// Captured at construction, before any test redirects Resources.Root, so Dispose can restore
    /// it and Data and EnglishText always read the shipped files, even after OwnResources has
    /// switched the root to a copy.
    /// </summary>
    readonly string m_shipped = Resources.Root;
    /// <summary>
    /// Stays null until OwnResources copies the folder; a non-null value is also Dispose's sign
    /// that the root and the caches built from the copy need restoring.
    /// </summary>
    string m_resources;

    /// <summary>
    /// Statics outlive a test, so each one is reset here rather than relying on whatever an earlier
    /// test left behind.
    /// </summary>
    public ServicesTests(Xunit.Abstractions.ITestOutputHelper output) : base(output)
    {
        TextBox.waiting = false;
        TextBox.createBox = false;
        // Input is routed through BMManager only while s_active is true; the popup tests check
        // that an open box turns it off and that answering turns it back on.
        BMManager.s_active = true;
        Settings.SFXVolume = Settings.MusicVolume = 1f;
        // Emptied so that CreateStats builds these lists again from scratch; the tests index into
        // them directly (StatList[1], StatList[2], AchivementList[2]), which only holds if the
        // lists are fresh.
        Settings.AchivementList.Clear();
        Settings.LeaderboardList.Clear();
        Settings.StatList.Clear();
        Settings.StatOnlineList.Clear();
        // The packs are read first and a language is chosen afterwards, so LangText.GetText
        // returns English texts for the asserts that compare against it.
        LangText.SetUp();
        LangText.ChangeLanguage(SystemLanguage.English);
        // What UniversalManager.Start does in every scene.
        AtlasReader.SetUp("AtlasInfo");
        // Kept in this order: AtlasReader reads the atlas descriptions from the AtlasInfo folder
        // before AtlasResources sets itself up. WeaponAtlas repeats the same order after writing a
        // new description.
        AtlasResources.SetUp();
    }

    public override void Dispose()
    {
        // Drops every handler on the private ReturnButton event, including the taps.Add a test
        // subscribes, so no list from this test keeps receiving taps in the next one.
        typeof(BMManager).GetField("ReturnButton", Hidden).SetValue(null, null);
        // The private banner flag and the public popup flag are both cleared, so a test that ends
        // with a box or banner still up does not block the next test's boxes.
        typeof(Popup).GetField("s_showAchievement", Hidden).SetValue(null, false);
        Popup.s_showingPopup = false;
        Settings.SFXVolume = Settings.MusicVolume = 1f;
        Application.SetSystemLanguage(SystemLanguage.English);
        // Only a test that copied the resources has anything to undo. The atlas caches and the
        // language packs were read from the copy, so they are dropped and reread once the shipped
        // root is back.
        if (m_resources != null)
        {
            Resources.Root = m_shipped;
            ForgetAtlases();
            LangText.SetUp();
        }
        // Runs last, after this class's statics are restored.
        base.Dispose();
    }

    // ---- achievements ----

    [Fact]
    public void AStatisticReachingItsValueUnlocksTheAchievementWithBannerPlatformCallAndPercentage()
    {
        // The server is fed the shipped item list and ID table, read with Data, so it answers with
        // the game's own goals and items.
        PlatformServer server = new PlatformServer(Data("ProjectAssets/Misc/Items/Items.xml"), Data("PlatformResources/ID.xml"));
        // The started server's address mapping is passed to the client code through GAME_HOST_MAP;
        // the finally block clears it so later tests do not talk to a stopped server.
        Environment.SetEnvironmentVariable("GAME_HOST_MAP", PlatformServer.HostMap(server.Start()));
        try
        {
            ((Dictionary<string, string>)typeof(ID).GetField("IDDictionary", Hidden).GetValue(null)).Clear();
            HCMap.s_factionsList = new List<Faction>();
            // The encrypter is set before anything reads or writes game data in this test.
            DataBase.SetEncrypterAES();
            // The scene builder runs when WorldMap loads, so the popup services, Platform, Player
            // and Settings all exist together in that scene.
            Engine.AddScene("WorldMap", () =>
            {
                PopupScene();
                new GameObject("Platform").AddComponent<Platform>();
                new GameObject("Player").AddComponent<Player>();
                new GameObject("Settings").AddComponent<Settings>();
            });
            Engine.LoadScene("WorldMap");
            Platform platform = Platform.GetPlatform();
            // As a new game does (HCManager.CreateFactions); the platform logs in meanwhile.
            platform.StartCoroutine(Settings.CreateStats());
            Until(() => platform.GetUserData());
            Settings.SetPercentGameComplete();
            // Baseline for the later check: once the achievement unlocks, the same call must give
            // exactly one more.
            float percent = Settings.StatList[1].Value;

            // The 250th headshot.
            Settings.StatList[2].Value = 250;
            Until(() => Settings.AchivementList[2].m_isDone);
            // One extra frame so the banner is drawn before it is found and inspected.
            Engine.Frame();

            // The banner is a spawned prefab, so it is looked up by the "(Clone)" name Unity gives
            // instances.
            GameObject banner = GameObject.Find("AchiviementPopUp(Clone)");
            Assert.True(banner.renderer.enabled);
            Assert.Same(Camera.main.transform, banner.transform.parent);
            Assert.Equal(LangText.GetText("BULLETHEAD"), banner.transform.FindChild("Tittle_Label").GetComponent<TextMesh>().text);
            Assert.Equal(LangText.GetText("BULLETHEAD_DESC"), banner.transform.FindChild("Description_Label").GetComponent<TextMesh>().text);
            // Corner(8, 0) is (8/64, 1 - 4/64) = (0.125, 0.9375) and Corner(56, 8) is (0.875,
            // 0.8125): the icon and the banner body each point at their own frame of the 64x64 GUI
            // atlas.
            Assert.Equal(Corner(8, 0), UV(banner.transform.FindChild("Icon")));
            Assert.Equal(Corner(56, 8), UV(banner.transform));

            // A tap on nothing while the banner is up still reaches the screens listening after it.
            List<ButtonMesh> taps = new List<ButtonMesh>();
            // With nothing under the tap, the event is still raised with a null button, so the
            // single null in the list shows that screens listening after the banner still hear
            // taps while it is up.
            BMManager.ReturnButton += taps.Add;
            Input.Tap(new Vector2(5f, 5f));
            Engine.Run(0.2f);
            Assert.Equal(new ButtonMesh[] { null }, taps);

            // The server has it, asked as the platform screen asks.
            string[] achieved = null;
            // Polled because the unlock reaches the server asynchronously; Achieved repeats the
            // request until the list is not empty.
            Until(() => (achieved = Achieved(platform)).Length > 0);
            Assert.Equal(new[] { "ach_bullethead" }, achieved);

            // Computed again after the unlock: the unlocked achievement adds exactly 1 to
            // StatList[1].
            Settings.SetPercentGameComplete();
            Assert.Equal(percent + 1, Settings.StatList[1].Value);

            // The banner slides away after its time on screen.
            Engine.Run(10f);
            Assert.False(banner.renderer.enabled);
        }
        finally
        {
            // Runs even when an assert fails, so the server and the environment variable never
            // leak into other tests.
            server.Stop();
            Environment.SetEnvironmentVariable("GAME_HOST_MAP", null);
        }
    }

    /// <summary>
    /// Asks the server the same way the platform screen does: it starts the getAchievements
    /// coroutine with a callback that stores the answer, waits with Until, and keeps only the goal
    /// keys of achievements marked achieved.
    /// </summary>
    static string[] Achieved(Platform platform)
    {
        AchievementGetAllResponse answer = null;
        platform.StartCoroutine(platform.GetComponent<clientPlatform.apiBELLAVO>().getAchievements(r => answer = r));
        Until(() => answer != null);
        return answer.achievements.Where(a => a.achieved).Select(a => a.goalKey).ToArray();
    }

    // ---- popups ----

    [Fact]
    public void EachAlertShowsItsHeaderAndButtonsAndItsAnswerGivesTheScreenBack()
    {
        Popup popup = PopupScene();
        new GameObject("Player").AddComponent<Player>();
        HCMap.s_factionsList = new List<Faction>();
        // The stats are created because some alert answers go through Settings.
        popup.StartCoroutine(Settings.CreateStats());
        // The online duel's HUD, whose quick-store flags the online alerts answer to, with the
        // statistics labels and EnerG bars its Awake fills.
        HCOnlineBattle battle = null;
        // Public fields of the HUD whose names end in Online_Label or EnerGBar each get a child
        // object: a TextMesh when the field is typed as one, otherwise a MeshRenderer. This gives
        // the HUD's Awake something to fill.
        Engine.AddToScene(Engine.BuildPrefab(() =>
        {
            battle = new GameObject("HCOnlineBattle").AddComponent<HCOnlineBattle>();
            // Disabled, so the component does not run its per-frame updates during the test.
            battle.enabled = false;
            foreach (FieldInfo f in typeof(HCOnlineBattle).GetFields().Where(f => f.Name.EndsWith("Online_Label") || f.Name.EndsWith("EnerGBar")))
            {
                GameObject child = new GameObject(f.Name);
                child.transform.parent = battle.transform;
                f.SetValue(battle, f.FieldType == typeof(TextMesh) ? child.AddComponent<TextMesh>() : (Component)child.AddComponent<MeshRenderer>());
            }
            return battle.gameObject;
        }));
        Engine.Run(0.3f);
        // Each row holds the alert type, the header key (null when the header is not checked), the
        // button keys in the order they are drawn, and the key of the button to press.
        var alerts = new (Popup.AlertType type, string header, string[] buttons, string answer)[]
        {
            (Popup.AlertType.Simple, null, new[] { "OK" }, "OK"),
            (Popup.AlertType.GetCoins, "MSG_NO_MONEY", new[] { "NO_THANKS", "GET_COINS" }, "NO_THANKS"),
            (Popup.AlertType.GetDiamonds, "MSG_NO_MONEY", new[] { "NO_THANKS", "GET_COINS" }, "NO_THANKS"),
            (Popup.AlertType.GetSlots, "MSG_NO_ENERG", new[] { "NO_THANKS", "GET_ENERG" }, "NO_THANKS"),
            (Popup.AlertType.Overwrite, "LA_OVERWRITE", new[] { "YES", "CANCEL" }, "CANCEL"),
            (Popup.AlertType.LoadGame, "LA_LOAD", new[] { "YES", "CANCEL" }, "CANCEL"),
            (Popup.AlertType.Sell, "SELL", new[] { "YES", "NO" }, "NO"),
            (Popup.AlertType.Upgrade, "UPGRADE", new[] { "YES", "NO" }, "NO"),
            (Popup.AlertType.Delete, "LA_DELETE", new[] { "YES", "NO" }, "NO"),
            (Popup.AlertType.Exit, "QUIT", new[] { "YES", "NO" }, "NO"),
            (Popup.AlertType.LevelNeeded, null, new[] { "FIGHT", "CANCEL" }, "CANCEL"),
            (Popup.AlertType.CreatePlayer, "CREATE_CHARACTER", new[] { "YES", "NO" }, "NO"),
            (Popup.AlertType.Buy, "BUY", new[] { "OK" }, "OK"),
            (Popup.AlertType.SureBuy, "BUY", new[] { "YES", "NO" }, "NO"),
            (Popup.AlertType.Premium, null, new[] { "YES", "NO" }, "NO"),
            (Popup.AlertType.OnlineBuySupport, "BUY", new[] { "YES", "NO" }, "NO"),
            (Popup.AlertType.OnlineBuySecondary, "BUY", new[] { "YES", "NO" }, "NO"),
            (Popup.AlertType.OnlineBuyEnerG, "BUY", new[] { "YES", "NO" }, "NO"),
            (Popup.AlertType.OnlineNoEnerG, "ON_ONLINE_SLOTS", new[] { "OK" }, "OK"),
            (Popup.AlertType.OnlineNotEnoughDiamonds, "LA_NO_DIAMONDS", new[] { "OK" }, "OK"),
        };
        foreach (var alert in alerts)
        {
            // Set to true before every alert. The last assert expects only the Online alert types
            // to have cleared it through their answer.
            battle.m_quickStore = true;
            popup.StartCoroutine(Popup.Alert(alert.type, "text of " + alert.type));
            // One second lets the box grow to full size and draw its buttons and labels.
            Engine.Run(1f);
            Assert.False(BMManager.s_active);
            // Compared as a sequence, so both the set of buttons and their left-to-right order
            // matter.
            Assert.Equal(alert.buttons.Select(LangText.GetText), Drawn("button"));
            Assert.Contains("text of " + alert.type, Drawn("label"));
            if (alert.header != null) Assert.Contains(LangText.GetText(alert.header), Drawn("label"));

            Answer(alert.answer);
            Assert.Equal(LangText.GetText(alert.answer), Popup.returnedButton);
            // After the answer, input goes back to BMManager, the popup flag is cleared and no
            // buttons are drawn any more.
            Assert.True(BMManager.s_active);
            Assert.False(Popup.s_showingPopup);
            Assert.Empty(Drawn("button"));
            Assert.Equal(alert.type.ToString().StartsWith("Online"), !battle.m_quickStore);
        }
    }

    [Fact]
    public void AnsweringYesToQuitGoesToTheMainMenu()
    {
        // Answering YES to Exit loads the MainMenu scene and resets the menu mode to None; both
        // scenes are registered, so the load can happen.
        Engine.AddScene("WorldMap", () => PopupScene());
        Engine.AddScene("MainMenu", () => MainCamera());
        Engine.LoadScene("WorldMap");
        HCMap.s_factionsList = new List<Faction>();
        HCMap.s_factionsNamesList = new List<string>();
        Engine.Run(0.3f);

        // The alert is run on the popup manager of the loaded scene, as the game's quit menu does.
        Popup.GetPopupManager().StartCoroutine(Popup.Alert(Popup.AlertType.Exit, LangText.GetText("MSG_EXIT")));
        Answer("YES");
        Assert.Equal("MainMenu", Application.loadedLevelName);
        Assert.Equal(HCManager.ModeState.None, HCManager.s_currentMenuMode);
    }

    [Fact]
    public void BoxesOpenOneAtATimeInTheOrderTheyWereAskedFor()
    {
        Popup popup = PopupScene();
        // Present but disabled; its component exists in the scene while its per-frame updates are
        // kept from running.
        new GameObject("HCHeader").AddComponent<HCHeader>().enabled = false;
        Engine.Run(0.3f);
        // With the mode set to Options, Tutorial(false) shows the TUT_OPTIONS text the asserts
        // look for; the mode is put back to None at the end because it is static.
        HCManager.s_currentMenuMode = HCManager.ModeState.Options;
        // Three requests started in the same frame must be shown one after another, each only once
        // the previous box has been answered.
        popup.StartCoroutine(Popup.Alert(Popup.AlertType.Simple, "first"));
        popup.StartCoroutine(Popup.Tutorial(false));
        popup.StartCoroutine(Popup.Alert(Popup.AlertType.Simple, "third"));

        Engine.Run(1f);
        Assert.Contains("first", Drawn("label"));
        Assert.DoesNotContain(LangText.GetText("TUT_OPTIONS"), Drawn("label"));
        Answer("OK");
        // Only after the first box is answered does the tutorial box appear, while the third
        // request is still waiting.
        Assert.Contains(LangText.GetText("TUT_OPTIONS"), Drawn("label"));
        Assert.DoesNotContain("third", Drawn("label"));
        Answer("OK");
        Assert.Contains("third", Drawn("label"));
        Answer("OK");
        Assert.Empty(Drawn("button"));
        Assert.True(BMManager.s_active);
        HCManager.s_currentMenuMode = HCManager.ModeState.None;
    }

    // ---- language and options ----

    [Fact]
    public void SavingTheOptionsAfterThePhoneChangedLanguageReloadsTheTextsInIt()
    {
        // The pack is written into a copy of Resources, so the shipped English pack and folder
        // stay untouched.
        string root = OwnResources();
        // A second pack, as a translation would hold it: every text of the shipped one, in "Spanish".
        XDocument pack = XDocument.Load(Path.Combine(root, "LangPacks/English.xml"));
        // Every text is prefixed with "ES ", so a shipped text T for an ID reads "ES T" in the new
        // pack, and any translated label can be recognised by that prefix.
        foreach (XElement e in pack.Descendants("LangContent")) e.SetAttributeValue("Text", "ES " + (string)e.Attribute("Text"));
        File.WriteAllText(Path.Combine(root, "LangPacks/Spanish.xml"), pack.ToString());
        // The game as Settings.LoadSettings left it: packs read, the saved English loaded.
        LangText.SetUp();
        LangText.ChangeLanguage(SystemLanguage.English);
        DataBase.SetEncrypterAES();
        HCOptions options = Options();
        Engine.Run(0.5f);
        Assert.Equal(LangText.GetText("SAVE"), options.Save_Button.GetTextArray()[0]);

        // Only the system language changes here; the texts switch when Save reapplies the
        // language, which the following asserts check.
        Application.SetSystemLanguage(SystemLanguage.Spanish);
        Tap(options.Save_Button);

        Assert.Equal(SystemLanguage.Spanish, LangText.CurrentLang);
        // EnglishText reads the shipped file directly, because LangText now returns the Spanish
        // texts.
        Assert.Equal("ES " + EnglishText("SAVE"), options.Save_Button.GetTextArray()[0]);
        Assert.StartsWith("ES ", options.Low_Button.GetTextArray()[0]);
        Engine.Run(1f);
        // The success box raised by saving is also shown in the new language.
        Assert.Contains("ES " + EnglishText("MSG_SUCCESS"), Drawn("label"));
        Answer("OK");
        Assert.Empty(Drawn("button"));
    }

    // ---- sound ----

    [Fact]
    public void BattleMusicPlaysItsIntroThenLoopsAndSwitchesAndTheOptionsSlidersSetTheVolumes()
    {
        HCOptions options = Options();
        Engine.Run(0.5f);
        AudioClip intro = new AudioClip { name = "Intro", length = 2f };
        AudioClip loop = new AudioClip { name = "Loop", length = 2f };
        AudioClip tension = new AudioClip { name = "Tension", length = 2f };
        // A boss duel's themes (DuelManager): the intro once, then its loop; the tension track
        // follows at low health (Player.DealDamageEffect).
        AudioManager.SetUpTrack(new[] { intro, loop, tension }, new[] { false, true, true });
        Assert.Equal(new[] { "Intro" }, Music());
        // The intro is 2 s long, so after 2.5 s it has finished and the loop plays in its place.
        Engine.Run(2.5f);
        Assert.Equal(new[] { "Loop" }, Music());
        // Five more seconds pass more than one full loop of 2 s, so the loop has repeated rather
        // than moved on.
        Engine.Run(5f);
        Assert.Equal(new[] { "Loop" }, Music());
        AudioManager.TrackListNextTrack();
        Assert.Equal(new[] { "Tension" }, Music());
        // An effect at half volume, as the menus play their clicks.
        AudioSource shot = AudioManager.SetAudioPlay(null, new AudioClip { name = "Shot", length = 5f }, 0.5f);
        Assert.Equal(0.5f, shot.volume);

        // A quarter along the music slider and all the way down the effects one.
        TapAt(Along(options.Music_Slider, 0.25f));
        TapAt(Along(options.FX_Slider, 0f));
        Assert.Equal(0.25f, Source("Tension").volume, 2);
        Assert.Equal(0f, shot.volume, 2);

        // Saved, the effects volume caps every new effect.
        DataBase.SetEncrypterAES();
        Tap(options.Save_Button);
        Assert.Equal(0f, Settings.SFXVolume, 2);
        // A new effect without an explicit volume comes out at the saved effects volume of 0.
        Assert.Equal(0f, AudioManager.SetAudioPlay(null, new AudioClip { name = "Reload" }).volume, 2);
    }

    // ---- atlases ----

    [Fact]
    public void AButtonTakesItsAtlasFramesPlainPressedReleasedAndDisabled()
    {
        // The button states use frames four pixels apart in the atlas: Corner(0,0) for plain,
        // (4,0) for pressed, (8,0) for released and (12,0) for disabled, so u steps by 4/64 =
        // 0.0625 from one state to the next.
        MainCamera();
        new GameObject("Manager").AddComponent<BMManager>();
        ButtonMesh play = AtlasButton("Play_Button", Vector3.zero, "Button");
        Engine.Run(0.1f);
        Assert.Equal(Corner(0, 0), UV(play.transform));

        // The pressed frame shows one frame after the press; the released frame shows after 0.2 s,
        // once the release has been handled.
        Input.Press(ScreenOf(play));
        Engine.Frame();
        Assert.Equal(Corner(4, 0), UV(play.transform));
        Input.Release();
        Engine.Run(0.2f);
        Assert.Equal(Corner(8, 0), UV(play.transform));

        play.SetActive(false);
        Assert.Equal(Corner(12, 0), UV(play.transform));
    }

    [Fact]
    public void ACharacterTextureCutFromItsAtlasLeavesTheButtonsUVsOnTheirOwnAtlas()
    {
        // The weapon atlas is written into copied resources and the atlas caches are rebuilt
        // before the button exists.
        WeaponAtlas();
        MainCamera();
        ButtonMesh play = AtlasButton("Play_Button", Vector3.zero, "Button");
        Engine.Run(0.1f);

        // As Item.GetTexture cuts a weapon's picture, then a button is shown pressed.
        Texture2D revolver = AtlasResources.GetCharacterTexture(WeaponAtlasPath, "BaseWeapon", "Revolver_Editor");
        play.SetTextures("Button_ON");

        Assert.Equal("Revolver_Editor", revolver.name);
        Assert.Equal(Corner(4, 0), UV(play.transform));
    }

    // ---- sprites, fades, loading ----

    [Fact]
    public void ASpriteClipFromItsXmlPlaysItsFramesOnceAndSaysItFinished()
    {
        // Four frames (0 to 3) on a 2x2 grid, played once.
        Clips("YouWin", "<Animation Name=\"YouWin\" TextureID=\"0\" StartFrame=\"0\" EndFrame=\"3\" Rows=\"2\" Columns=\"2\" NumLoops=\"1\"/>");
        Sprite sprite = Animated("YouWin", "YouWin");
        // The component receives the sprite's OnFinishedAnimation message and records the clip
        // name.
        FinishedClips finished = sprite.gameObject.AddComponent<FinishedClips>();
        Engine.Run(0.1f);

        // As HCBattle shows the win banner.
        sprite.SetUp();
        sprite.Play("YouWin");
        Material material = sprite.renderer.material;
        // Offsets count from the bottom of the texture: frame 0 is the top-left cell at (0, 0.5).
        // At 10 FPS, 0.15 s reaches frame 1 at (0.5, 0.5), and one more second ends the single
        // loop on frame 3 at (0.5, 0), the bottom-right cell.
        Assert.Equal(new Vector2(0f, 0.5f), material.GetTextureOffset("_MainTex"));
        Assert.True(sprite.IsPlaying());
        Engine.Run(0.15f);
        Assert.Equal(new Vector2(0.5f, 0.5f), material.GetTextureOffset("_MainTex"));
        Engine.Run(1f);

        Assert.Equal(new Vector2(0.5f, 0f), material.GetTextureOffset("_MainTex"));
        Assert.False(sprite.IsPlaying());
        Assert.Equal(new[] { "YouWin" }, finished.m_clips);
    }

    [Fact]
    public void AScreenFadesOutOfSightAndBackIn()
    {
        // The controller fades two kinds of children: a mesh panel through its vertex colours and
        // a text through its material colour.
        HUDController screen = new GameObject("Screen").AddComponent<HUDController>();
        GameObject panel = new GameObject("Panel");
        panel.transform.parent = screen.transform;
        panel.AddComponent<MeshFilter>();
        panel.AddComponent<MeshRenderer>();
        GameObject title = new GameObject("Title");
        title.transform.parent = screen.transform;
        title.AddComponent<TextMesh>();
        Engine.Run(0.1f);

        // After a full second of fading out, the panel is hidden, every vertex alpha is 0 and the
        // text alpha is 0.
        screen.SetActive(false);
        Engine.Run(1f);
        Assert.False(panel.renderer.enabled);
        Assert.All(panel.GetComponent<MeshFilter>().mesh.colors, c => Assert.Equal(0f, c.a));
        Assert.Equal(0f, title.renderer.material.color.a);

        screen.SetActive(true);
        // Half a second into fading in, the panel is already shown and the text alpha lies
        // strictly between 0 and 1; one more second brings both to 1.
        Engine.Run(0.5f);
        Assert.True(panel.renderer.enabled);
        Assert.InRange(title.renderer.material.color.a, 0.01f, 0.99f);
        Engine.Run(1f);
        Assert.All(panel.GetComponent<MeshFilter>().mesh.colors, c => Assert.Equal(1f, c.a));
        Assert.Equal(1f, title.renderer.material.color.a);
    }

    [Fact]
    public void TheLoadingScreenShowsWithATipAndHidesWhenTheSceneIsLoaded()
    {
        // Four frames in a single row for the mascot's walk; the test only relies on the frames
        // advancing while the screen is shown.
        Clips("Peloteja", "<Animation Name=\"Walk\" TextureID=\"0\" StartFrame=\"0\" EndFrame=\"3\" Rows=\"1\" Columns=\"4\" NumLoops=\"0\"/>");
        Loading loading = null;
        Engine.AddScene("WorldMap", () =>
        {
            PopupScene();
            // The screen with its camera and its walking mascot, as the scene holds them.
            Engine.AddToScene(Engine.BuildPrefab(() =>
            {
                loading = new GameObject("Loading").AddComponent<Loading>();
                loading.m_camera = new GameObject("LoadingCamera").AddComponent<Camera>();
                loading.m_camera.transform.parent = loading.transform;
                loading.peloteja = Animated("peloteja", "Peloteja");
                loading.peloteja.transform.parent = loading.transform;
                loading.peloteja.transform.localPosition = new Vector3(-2f, 0f, 0f);
                loading.peloteja.PlayAutomatically = true;
                return loading.gameObject;
            }));
        });
        Engine.LoadScene("WorldMap");
        Engine.Run(0.2f);
        // Before SetUp the loading camera stays off.
        Assert.False(loading.m_camera.enabled);

        // As HCManager opens the world map.
        loading.SetUp(Camera.main.transform.position + new Vector3(0f, 0f, 0.5f), true);
        Engine.Run(1f);
        Assert.True(loading.m_camera.enabled);
        Assert.True(loading.peloteja.renderer.enabled);
        Assert.Contains(LangText.GetText("TUT_L_HEADER"), Drawn("label"));
        // The tip must be one of the thirteen world map tips, TUT_L_GENERIC_WORLDMAP_1 to _13.
        Assert.Contains(Drawn("label"), t => t != null && Enumerable.Range(1, 13).Any(i => t == LangText.GetText("TUT_L_GENERIC_WORLDMAP_" + i)));
        // Reporting progress moves the mascot right from its start at x = -2.
        loading.LoadingStatus(5);
        Engine.Run(1f);
        Assert.True(loading.peloteja.transform.localPosition.x > -2f);

        // Once Loaded has run its course, the screen is parked at (500, 500, 500) with its camera
        // off, its labels gone and the mascot back at -2; the unchanged texture offset over
        // another second shows the walk has stopped.
        loading.StartCoroutine(loading.Loaded());
        Engine.Run(3f);
        Assert.False(loading.m_camera.enabled);
        Assert.Equal(new Vector3(500f, 500f, 500f), loading.transform.position);
        Assert.Equal(-2f, loading.peloteja.transform.localPosition.x);
        Assert.Empty(Drawn("label"));
        Vector2 frame = loading.peloteja.renderer.material.GetTextureOffset("_MainTex");
        Engine.Run(1f);
        Assert.Equal(frame, loading.peloteja.renderer.material.GetTextureOffset("_MainTex"));
    }

    // ---- portraits ----

    [Fact]
    public void TheMapPortraitIsRenderedFromAPlaceholderDressedFromTheCharacterAtlases()
    {
        WeaponAtlas();
        DataBase.SetEncrypterAES();
        // The private WriteDefaultItemXML is invoked to write the default items into
        // Data/Items.xml, so ItemSelector can find item 1.
        typeof(UniversalGUI).GetMethod("WriteDefaultItemXML", Hidden).Invoke(null, new object[] { DataBase.CreateFolder("Data") + "/Items.xml" });
        HCMap.s_factionsNamesList = new List<string>();
        MainCamera();
        Player player = Dressed<Player>("Player", Vector3.zero);
        // Equips the item with ID 1 of category 0 into the player's weapon slot.
        ItemSelector.GetItem(0, 1, player.CurrentWeapon, player);
        TBMaticTM tm = new GameObject("TBMaticTM").AddComponent<TBMaticTM>();
        tm.m_textureBlenderMaticTM_Camera = new GameObject("TBMaticTM_Camera").AddComponent<Camera>();
        // The placeholder is the character the portrait camera actually renders; it is dressed
        // from the player's equipment.
        tm.m_charPlaceholder = Dressed<Player>("TBMaticTM_Placeholder", Vector3.zero);
        // No animated placeholders, so only the static one is dressed.
        tm.m_animCharPlacerholder = new Character[0];
        Engine.Run(0.1f);

        // As the world map renders the player once it is dressed (HCManager).
        player.StartCoroutine(TBMaticTM.BlendTextures(player, player, true, false, 512));
        Engine.Run(0.1f);

        Texture portrait = player.renderer.material.mainTexture;
        // The player's material ends up holding the first output texture itself, which is 512
        // wide.
        Assert.Same(TBMaticTM.GetTBMaticTMoutput()[0], portrait);
        Assert.Equal(512, portrait.width);
        Transform weapon = tm.m_charPlaceholder.CurrentWeapon.transform;
        Assert.Equal("Weapon", weapon.renderer.material.mainTexture.name);
        // In the 32x32 atlas the revolver's 8x16 frame at (8,0) has its bottom-left UV at (8/32, 1
        // - 16/32) = (0.25, 0.5).
        Assert.Equal(new Vector2(8f / 32f, 1f - 16f / 32f), UV(weapon));
        // An empty slot shows nothing: the blank corner of the generic atlas.
        Assert.Equal(Corner(0, 0, 1), UV(tm.m_charPlaceholder.CurrentBodyArmour.transform));
        // Once the render is done, the renderer reports idle and its camera's culling mask is 0,
        // so it draws nothing more.
        Assert.False(TBMaticTM.IsRendering());
        Assert.Equal(0, tm.m_textureBlenderMaticTM_Camera.cullingMask);
    }

    // ---- scene builders ----

    /// <summary>The world map's services: camera, input, sound pool and the popup manager with its banner prefab.</summary>
    static Popup PopupScene()
    {
        // Camera, input manager, sound pool and popup manager are created in this order.
        MainCamera();
        new GameObject("Manager").AddComponent<BMManager>();
        new GameObject("AudioManager").AddComponent<AudioManager>();
        return new GameObject("PopUp").AddComponent<Popup>();
    }


    /// <summary>The world map's options screen, opened from the header's quit menu; presses reach it through HCManager.</summary>
    HCOptions Options()
    {
        // The map comes from the base class; the quit menu is opened first, then Options, with one
        // second for the screen to slide in.
        HCManager m = Map();
        Tap(m.m_HCHeader.QuitMenu_Button);
        Tap(m.m_HCHeader.Options_Button, 1f);
        return m.m_HCOptions;
    }

    /// <summary>
    /// Turns a fraction of the slider's collider width into a screen point, kept 0.001 inside each
    /// end so 0 and 1 still hit the collider. For a collider 4 units wide centred on 0 and part
    /// 0.25: -2 + 0.001 + 3.998 * 0.25 = -0.9985.
    /// </summary>
    static Vector2 Along(ButtonMesh slider, float part)
    {
        Bounds b = slider.collider.bounds;
        Vector3 s = Camera.main.WorldToScreenPoint(new Vector3(b.center.x - b.size.x / 2f + 0.001f + (b.size.x - 0.002f) * part, b.center.y, b.center.z));
        return new Vector2(s.x, s.y);
    }

    /// <summary>
    /// Each tap is followed by 0.2 s, so the slider has handled it before the volumes are read.
    /// </summary>
    static void TapAt(Vector2 at)
    {
        Input.Tap(at);
        Engine.Run(0.2f);
    }

    /// <summary>
    /// The MeshFilter gives the button a mesh whose UVs the atlas writes and UV reads back; the
    /// texture name is the base from which the state frames are chosen.
    /// </summary>
    static ButtonMesh AtlasButton(string name, Vector3 at, string texture)
    {
        ButtonMesh button = Button(name, at);
        button.gameObject.AddComponent<MeshFilter>();
        button.m_atlasType = AtlasType.Generic;
        button.m_textureName = texture;
        return button;
    }

    /// <summary>
    /// 10 frames per second with one 64x64 texture named after the object; the clip list is loaded
    /// from AnimData/&lt;clips&gt;, which Clips must have written first when the game does not ship
    /// it.
    /// </summary>
    static Sprite Animated(string name, string clips)
    {
        GameObject go = new GameObject(name);
        go.AddComponent<MeshRenderer>();
        Sprite sprite = go.AddComponent<Sprite>();
        sprite.FPS = 10;
        sprite.texture = new Texture[] { new Texture2D(64, 64) { name = name } };
        sprite.XmlAnimData = Resources.Load("ProjectAssets/Misc/AnimData/" + clips) as TextAsset;
        return sprite;
    }


    // ---- the test's own data ----

    string OwnResources()
    {
        // Copied once per test: a second copy would fail, because File.Copy does not overwrite
        // existing files.
        if (m_resources != null) return m_resources;
        m_resources = Path.Combine(m_dataPath, "Resources");
        // Each shipped file is copied under m_dataPath/Resources at the same relative path before
        // Resources.Root is redirected to the copy.
        foreach (string file in Directory.GetFiles(m_shipped, "*", SearchOption.AllDirectories))
        {
            string to = Path.Combine(m_resources, Path.GetRelativePath(m_shipped, file));
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(file, to);
        }
        Resources.Root = m_resources;
        return m_resources;
    }

    /// <summary>The base weapons' editor atlas (32x32), holding the revolver at (8,0) 8x16.</summary>
    void WeaponAtlas()
    {
        // A frame description for the revolver and the atlas PNG are written into the copy; the
        // caches are then dropped and set up again in the constructor's order, so the new files
        // are read.
        string root = OwnResources();
        File.WriteAllText(Path.Combine(root, "AtlasInfo/BaseWeapon.json"),
            "{\"frames\": {\"Revolver_Editor.png\": {\"frame\": {\"x\": 8, \"y\": 0, \"w\": 8, \"h\": 16}, \"rotated\": false, \"trimmed\": false, " +
            "\"spriteSourceSize\": {\"x\": 0, \"y\": 0, \"w\": 8, \"h\": 16}, \"sourceSize\": {\"w\": 8, \"h\": 16}}}}");
        Directory.CreateDirectory(Path.Combine(root, Path.GetDirectoryName(WeaponAtlasPath)));
        File.WriteAllBytes(Path.Combine(root, WeaponAtlasPath + ".png"), Convert.FromBase64String(Png32));
        ForgetAtlases();
        AtlasReader.SetUp("AtlasInfo");
        AtlasResources.SetUp();
    }

    /// <summary>
    /// The given elements are wrapped in an Animations root and saved as AnimData/&lt;name&gt;.xml
    /// in the copied resources.
    /// </summary>
    void Clips(string name, string animations)
    {
        string dir = Path.Combine(OwnResources(), "ProjectAssets/Misc/AnimData");
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, name + ".xml"), "<Animations>" + animations + "</Animations>");
    }

    /// <summary>The atlas caches back to a fresh start, for the next SetUp to read the folder again.</summary>
    static void ForgetAtlases()
    {
        // The reader's dictionary and path go back to their starting values and the resources
        // dictionary is emptied, so the next SetUp reads the atlas folder again.
        typeof(AtlasReader).GetField("s_atlasDictionary", Hidden).SetValue(null, null);
        typeof(AtlasReader).GetField("s_path", Hidden).SetValue(null, string.Empty);
        ((IDictionary)typeof(AtlasResources).GetField("s_resourcesDictionary", Hidden).GetValue(null)).Clear();
    }

    /// <summary>
    /// Always reads from the shipped root, never from the copy.
    /// </summary>
    string Data(string path) { return File.ReadAllText(Path.Combine(m_shipped, path)); }

    /// <summary>
    /// Reads the ID's text straight from the shipped English pack, unaffected by the current
    /// language; First throws if the ID is missing.
    /// </summary>
    string EnglishText(string id)
    {
        return XDocument.Load(Path.Combine(m_shipped, "LangPacks/English.xml")).Descendants("LangContent")
            .First(e => (string)e.Attribute("ID") == id).Attribute("Text").Value;
    }

    // ---- reading back ----

    /// <summary>The bottom-left UV of a w x h frame at (x,y) of a 64x64 GUI atlas.</summary>
    static Vector2 Corner(float x, float y, float size = 4f) { return new Vector2(x / 64f, 1f - (y + size) / 64f); }

    /// <summary>
    /// The UV of vertex 0, compared against the bottom-left values that Corner gives.
    /// </summary>
    static Vector2 UV(Transform t) { return t.GetComponent<MeshFilter>().mesh.uv[0]; }

    /// <summary>
    /// Texts of the GUI records of the given kind ("button" or "label") from the last drawn frame,
    /// in the order they were drawn.
    /// </summary>
    static string[] Drawn(string kind) { return GUI.LastFrame.Where(r => r.kind == kind).Select(r => r.text).ToArray(); }

    static AudioSource[] Sources() { return UnityEngine.Object.FindSceneObjectsOfType(typeof(AudioSource)).Cast<AudioSource>().ToArray(); }

    /// <summary>
    /// Single throws when no source, or more than one, holds that clip, so a duplicated track also
    /// fails the test.
    /// </summary>
    static AudioSource Source(string clip) { return Sources().Single(s => s.clip != null && s.clip.name == clip); }

    /// <summary>
    /// Only the three theme clips that are playing are listed, so effects and stopped sources never
    /// appear.
    /// </summary>
    static string[] Music()
    {
        string[] themes = { "Intro", "Loop", "Tension" };
        return Sources().Where(s => s.isPlaying && themes.Contains(s.clip.name)).Select(s => s.clip.name).ToArray();
    }

    /// <summary>Frames until done, giving the platform stand-in's answers time to arrive.</summary>
    static void Until(Func<bool> done)
    {
        // Up to 900 frames with a 5 ms sleep after each, roughly 4.5 s of wall time plus frame
        // time, leaves room for answers arriving from other threads; the last check fails the test
        // if the condition never came true.
        for (int i = 0; i < 900 && !done(); i++)
        {
            Engine.Frame();
            System.Threading.Thread.Sleep(5);
        }
        Assert.True(done());
    }

    /// <summary>Waits for the open box to reach its size and clicks the button with that text.</summary>
    static void Answer(string label)
    {
        // One second lets the box reach full size. The newest matching button is taken, and its
        // GUI rect, measured from the top, is flipped with Screen.height - y into input
        // coordinates, which count from the bottom.
        Engine.Run(1f);
        GUIRecord button = GUI.LastFrame.Last(r => r.kind == "button" && r.text == LangText.GetText(label));
        Input.Tap(new Vector2(button.rect.x + button.rect.width / 2f, UnityEngine.Screen.height - (button.rect.y + button.rect.height / 2f)));
        Engine.Run(0.5f);
    }
}

/// <summary>What a sprite's owner hears when a clip has played out.</summary>
public class FinishedClips : MonoBehaviour
{
    /// <summary>
    /// Clip names in the order their clips finished.
    /// </summary>
    public List<string> m_clips = new List<string>();

    /// <summary>
    /// Called by name through Unity's message sending, with the finished clip's name.
    /// </summary>
    void OnFinishedAnimation(string clip) { m_clips.Add(clip); }
}
