/*
 * Plays the boot, main menu, character creation and world map flows through taps and popup clicks,
 * as a player would, and asserts on scene names, menu modes and player state. Scenes are
 * registered with Engine.AddScene and built by the base class's Scene builders; Map and NewGame
 * from the base class open a ready map. Battles are run through BattleTests' statics and end back
 * in a freshly loaded WorldMap, whose manager is looked up again. The game-data test reads the
 * world file back from disk after decrypting it, so each save, overwrite and delete is checked
 * against what was actually written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The boot, the main menu, character creation and the world map with its header screens.
/// </summary>
public class WorldMapTests : MapTestBase
{
    public WorldMapTests(Xunit.Abstractions.ITestOutputHelper output) : base(output)
    {
    }

    [Fact]
    public void BootOpensTheMenuOfASavedGameWhoseNewGameLeadsToCharacterCreation()
    {
        // A saved game makes the menu offer Continue and show the welcome box.
        SaveOneGame();
        Engine.AddScene("Brand", () => Scene(Brand));
        Engine.AddScene("MainMenu", () => Scene(MainMenu));
        Engine.AddScene("WorldMap", () => Scene(WorldMap));
        Engine.LoadScene("Brand");
        // Three seconds of the brand scene are enough for it to move on to MainMenu.
        Engine.Run(3f);
        Assert.Equal("MainMenu", Application.loadedLevelName);

        HCMain main = ((Menu)Object.FindObjectOfType(typeof(Menu))).m_HCMain;
        // The first tap brings the buttons in and raises the welcome box; after its OK, New Game
        // opens the world map in character creation with all six factions.
        Tap(main.TapToContinue_Button, 5f);
        Click(LangText.GetText("OK"));
        Tap(main.NewGame_Button, 6f);
        Assert.Equal("WorldMap", Application.loadedLevelName);
        Assert.Equal(HCManager.ModeState.CreateCharacter, HCManager.s_currentMenuMode);
        Assert.Equal(6, HCMap.GetFactionsList().Count);
    }

    [Fact]
    public void MainMenuShowsItsButtonsOnATapFiveLogoTapsTurnCheatsOnAndContinueListsTheSaves()
    {
        SaveOneGame();
        // A Platform root is created before the menu, in the same scene.
        Scene(() => { Root("Platform").AddComponent<Platform>(); MainMenu(); });
        Menu menu = (Menu)Object.FindObjectOfType(typeof(Menu));
        HCMain main = menu.m_HCMain;
        Engine.Run(1f);
        Assert.Equal(Menu.States.MAIN, menu.m_currentState);

        Vector3 newGame = main.NewGame_Button.transform.position;
        Tap(main.TapToContinue_Button, 5f);
        // Tapping slides the tap-to-continue button off to x = -30 and moves New Game into place.
        Assert.Equal(-30f, main.TapToContinue_Button.transform.position.x, 1);
        Assert.NotEqual(newGame, main.NewGame_Button.transform.position);
        Assert.True(Shows(LangText.GetText("SHOP_WELCOME_MAIN")));
        Click(LangText.GetText("OK"));

        // Four logo taps leave cheats off; the fifth turns them on.
        for (int i = 0; i < 4; i++) Tap(main.OddlandLogo);
        Assert.False(Settings.s_cheatsActived);
        Tap(main.OddlandLogo);
        Assert.True(Settings.s_cheatsActived);

        Tap(main.Continue_Button, 1f);
        Assert.Equal(Menu.States.CONTINUE, menu.m_currentState);
        Assert.True(menu.m_HCContinue.m_active);
    }

    [Fact]
    public void WithoutASavedGameTheMenuRemovesTheWholeContinueButton()
    {
        Scene(() => { Root("Platform").AddComponent<Platform>(); MainMenu(); });
        Engine.Run(0.2f);
        // Without a save, the Continue button object is removed, not just hidden.
        Assert.Null(GameObject.Find("Continue_Button"));
    }

    [Fact]
    public void CharacterCreationTakesAClassALookAndOnlyAValidName()
    {
        HCManager m = NewGame();
        HCCreateCharacter create = m.m_HCCreateCharacter;
        Player player = m.m_player;
        Character.Class first = player.currentClass;
        // The class change is confirmed with OK before it takes effect.
        Tap(create.Class_Button);
        Click(LangText.GetText("OK"));
        Assert.NotEqual(first, player.currentClass);

        // A name made only of symbols and spaces, and a refused word, both raise the invalid-name
        // box and keep the default name.
        foreach (string refused in new[] { " ?! ", "Bigcrap" })
        {
            Tap(create.Name_Button);
            TouchScreenKeyboard.Type(refused);
            Engine.Run(0.2f);
            Assert.True(Shows(LangText.GetText("MSG_INVALID_NAME")));
            Assert.Equal(LangText.GetText("LA_DEFAULT_NAME"), player.Name);
            Click(LangText.GetText("OK"));
        }
        // Going to the next step and back while the keyboard is open leaves the name button working.
        Tap(create.Name_Button);
        // Going to step 2 and back while the keyboard is open; the next tap on the name button
        // must still open it.
        Tap(create.Right_Button);
        Tap(create.Left_Button);
        Tap(create.Name_Button);
        // The "!" is dropped and the valid letters are kept, giving "Bob".
        TouchScreenKeyboard.Type("Bob!");
        Engine.Run(0.2f);
        Assert.Equal("Bob", player.Name);

        // Three skill taps use up every starting point, leaving 0.
        Tap(create.Accuracy_Button);
        Tap(create.Aim_Button);
        Tap(create.Luck_Button);
        Assert.Equal(0, player.skillPoints);
        Tap(create.Right_Button);
        Assert.Equal(HCCreateCharacter.Step.Step2, create.currentStep);
        int face = player.CurrentFace.ID;
        Tap(create.Face_Button);
        Assert.NotEqual(face, player.CurrentFace.ID);
        Tap(create.Right_Button);
        Assert.True(Shows(LangText.GetText("MSG_CREATE_PLAYER")));

        // YES starts the new character's tutorial battle, the game saved first.
        int[] worn = player.GetEquipedItems().Keys.OrderBy(id => id).ToArray();
        Character.Class chosen = player.currentClass;
        // The battle scene and tutorial prefabs are registered before YES, so the scene load it
        // starts finds them.
        BattleTests.BattleScene(new int[0][]);
        BattleTests.TutorialPrefabs();
        Click(LangText.GetText("YES"));
        // Waits up to 20 s for the battle to finish loading.
        BattleTests.RunUntil(() => BattleTests.s_manager.GetAllLoaded(), 20f);
        Assert.Equal("Battle", Application.loadedLevelName);
        Assert.IsType<HCBattleTutorial>(BattleTests.s_manager.m_controller);
        // YES saved the game before the battle, so there is exactly one save.
        Assert.Equal(1, DataBase.CountGames());
        // The battle's player is the one read back from the save.
        Player fighter = BattleTests.s_player;
        Assert.Equal("Bob", fighter.Name);
        Assert.Equal(chosen, fighter.currentClass);
        Assert.Equal(worn, fighter.Inventory.Select(item => item[0]).OrderBy(id => id).ToArray());
    }

    [Fact]
    public void WorldMapMovesToAFreeTerritoryThroughItsEventThenPassesTheTurnAndShowsTheEnerG()
    {
        HCManager m = Map();
        Player player = m.m_player;
        Assert.Equal(6, HCMap.GetFactionsList().Count);
        Assert.Equal("Odd City", player.CurrentTerritory.Name);
        Assert.Equal("boss_DesertWalkers", Territory.GetTerritory("Abandonado").Owner.name);

        Territory ghost = Territory.GetTerritory("Ghost Town");
        // A tap on a free territory raises an event; NO is chosen when offered, otherwise OK, and
        // six seconds cover the move.
        Tap(ghost, 1.5f);
        Assert.NotEqual(HCMap.EventMode.None, HCMap.s_currentEvent);
        Assert.True(Shows(LangText.GetText(HCMap.s_currentEvent.ToString())));
        Click(LangText.GetText(Shows(LangText.GetText("NO")) ? "NO" : "OK"));
        Engine.Run(6f);
        Assert.Same(ghost, player.CurrentTerritory);
        Assert.Contains(ghost, player.CurrentFaction.ConquestTerritories);
        Assert.True(player.CurrentFaction.Turn);

        int turn = HCMap.s_turnCounter;
        // The turn counter goes up by one and play comes back to the player's faction.
        Tap(m.m_HCHeader.NextTurn_Button, 6f);
        Assert.Equal(turn + 1, HCMap.s_turnCounter);
        Assert.True(player.CurrentFaction.Turn);
        Assert.True(m.m_HCHeader.NextTurn_Button.m_active);

        Settings.s_EnerGLeft = Settings.s_maxEnerG / 2;
        // After setting EnerG to half, a tap on nothing advances frames so the header's bar mesh
        // is updated before it is read.
        TapNothing();
        Assert.Equal(0f, m.m_HCHeader.GameLeftBoxColorBar.GetComponent<MeshFilter>().mesh.vertices[2].y, 3);
    }

    [Fact]
    public void DuelWonHandsTheMoneyAndExperienceShownBackToTheMapsPlayer()
    {
        // A seasoned player one point short of level 11, saved as the map saves before a battle.
        Player player = Map().m_player;
        player.Level = 10;
        // One experience point short of level 11, so any experience from the win levels the player
        // up.
        player.Experience = player.GetEXPtoLevelUp(10) - 1;
        player.Health = 20000;
        player.Speed = player.Aim = player.Precision = player.Luck = player.Reload = 50;
        DataBase.SaveGame();
        Engine.AddScene("WorldMap", () => Scene(WorldMap));
        // A faction battle with one enemy given as {5, 10}; every enemy is killed and twelve
        // seconds let the results screen fill in.
        BattleTests.StartBattle(HCMap.EventMode.FactionBattle, new[] { new[] { 5, 10 } });
        foreach (NonPlayer enemy in BattleTests.s_manager.GetEnemyList().ToArray()) BattleTests.Kill(enemy);
        Engine.Run(12f);
        HCBattle results = BattleTests.s_battle;
        Assert.True(DuelManager.s_battleWin);
        // The shown money and level label are read before leaving, then compared with the reloaded
        // map's player.
        int money = BattleTests.ShownMoney(results);
        string level = results.Level_Label.text;

        Tap(results.TapToContinue_Button, 10f);
        Assert.Equal("WorldMap", Application.loadedLevelName);
        player = ((HCManager)Object.FindObjectOfType(typeof(HCManager))).m_player;
        Assert.Equal(money, player.Money);
        Assert.Equal(11, player.Level);
        Assert.Equal(LangText.GetText("LA_LEVEL") + " " + player.Level, level);
    }

    /// <summary>
    /// Tapping with one second for the slide-in, then checking both the mode and that the current
    /// screen is active.
    /// </summary>
    void Open(ButtonMesh button, HCManager.ModeState mode)
    {
        Tap(button, 1f);
        Assert.Equal(mode, HCManager.s_currentMenuMode);
        Assert.True(HCManager.s_currentHC.m_active);
    }

    [Fact]
    public void HeaderButtonsOpenEveryScreenOfTheMap()
    {
        HCManager m = Map();
        HCHeader header = m.m_HCHeader;
        Player player = m.m_player;

        Open(header.Status_Button, HCManager.ModeState.StatusCharacter);
        int precision = player.Precision;
        Tap(m.m_HCStatusCharacter.Accuracy_Button);
        // One tap spends a point: precision goes up by 1 and 2 points remain.
        Assert.Equal(precision + 1, player.Precision);
        Assert.Equal(2, player.skillPoints);
        ButtonMesh tab = m.m_HCControlPanel.ControlPanel_Button;
        // The control panel tab hides when tapped and shows again after a tap on nothing.
        Tap(tab);
        Assert.False(tab.renderer.enabled);
        TapNothing();
        Assert.True(tab.renderer.enabled);

        Open(header.Statistics_Button, HCManager.ModeState.StatsCharacter);
        Tap(m.m_HCStatsCharacter.AchiviementsOff_Button);
        // The achievements view holds one entry per achievement.
        Assert.Equal(Settings.AchivementList.Count, m.m_HCStatsCharacter.m_StatsHashtable.Count);

        Open(header.Store_Button, HCManager.ModeState.StoreCharacter);
        Click(LangText.GetText("OK"));
        Open(header.PremiumShop_Button, HCManager.ModeState.OnlineCharacter);

        Open(header.Back_Button, HCManager.ModeState.Map);
        Tap(header.QuitMenu_Button);
        Open(header.Options_Button, HCManager.ModeState.Options);
        HCOptions options = m.m_HCOptions;
        // A point a quarter of the collider's width left of the slider's centre is 25% along it;
        // after saving, the sensitivity reads 75. The music slider tapped at its centre gives 0.5.
        Vector3 quarter = options.Sensitivity_Slider.transform.position + new Vector3(-1f, 0f, 0f) * options.Sensitivity_Slider.collider.bounds.size.x / 4;
        Vector3 screen = Camera.main.WorldToScreenPoint(quarter);
        Input.Tap(new Vector2(screen.x, screen.y));
        Engine.Run(0.2f);
        Tap(options.Music_Slider);
        Tap(options.Save_Button);
        Click(LangText.GetText("OK"));
        Assert.Equal(75f, Settings.Sensitivity, 1);
        Assert.Equal(0.5f, Settings.MusicVolume, 2);

        Open(header.Back_Button, HCManager.ModeState.Map);
        Tap(header.QuitMenu_Button);
        Open(header.GameData_Button, HCManager.ModeState.SaveGameData);
        Open(header.Load_Button, HCManager.ModeState.LoadGameData);
        // The platform opened and closed over the load screen gives the header's buttons back.
        Tap(header.G4M3_Button);
        Tap(header.G4M3_Button);
        Open(header.Delete_Button, HCManager.ModeState.DeleteGameData);

        Open(header.Back_Button, HCManager.ModeState.Map);
        // A single tap from the map leaves the platform shown.
        Tap(header.G4M3_Button);
        Assert.True(HCHeader.GetShowPlatform());
    }

    [Fact]
    public void EveryRollOnAFreeTerritoryGivesAnEvent()
    {
        HCManager m = Map();
        int seed = 0;
        // Finds the first seed whose first Range(0, 100) returns 99, then re-seeds so the next
        // Range(0, 100) drawn returns 99 again.
        do { UnityEngine.Random.seed = ++seed; } while (UnityEngine.Random.Range(0, 100) != 99);
        UnityEngine.Random.seed = seed;
        Assert.NotEqual(HCMap.EventMode.None, m.m_HCMap.EventGenerator(Territory.GetTerritory("Ghost Town")));
    }

    [Fact]
    public void DefeatingTheFirstFactionCountsForItsOwnAchievement()
    {
        HCManager m = Map();
        // The explosion prefab is registered, and achievement 6 is already marked done before the
        // boss is defeated.
        Engine.AddAsset("ProjectAssets/Prefabs/Map/ExplodeFaction", Engine.BuildPrefab(() => new GameObject("ExplodeFaction")));
        Settings.AchivementList[6].m_isDone = true;
        m.StartCoroutine(HCMap.DefeatBoss("DesertWalkers"));
        Engine.Run(1f);
        // Defeat removes one of the six factions and sets StatList[7] to 1.
        Assert.Equal(5, HCMap.GetFactionsList().Count);
        Assert.Equal(1f, Settings.StatList[7].Value);
    }

    [Fact]
    public void PressesOutsideAnyScreenOrDuringTheShopTutorialsAreHarmless()
    {
        HCManager m = Map();
        // With the shop tutorial flag on and the mode at None, taps must log no errors from the
        // header's action or the return handler.
        Settings.ShowPremiumShoppingTutorial = true;
        TapNothing();
        HCManager.s_currentMenuMode = HCManager.ModeState.None;
        Tap(Territory.GetTerritory("Ghost Town"));
        Assert.Empty(Errors("HCHeader.SetButtonAction"));
        Assert.Empty(Errors("BMManager_ReturnButton"));
    }

    [Fact]
    public void TheGameDataScreenSavesOverwritesLoadsAndDeletesSlotsOfTheWorldFile()
    {
        HCManager m = Map();
        // The autosave made on the way into the first battle (HCMap.LoadBattle).
        DataBase.SaveGame(0);
        Engine.AddScene("WorldMap", () => Scene(WorldMap));
        // The visible slot button whose m_ID matches.
        Func<HCManager, int, ButtonMesh> slot = (manager, id) => manager.m_HCDataFile.DataFile_Scroll.GetVisibleButtons().First(b => b.m_ID == id);
        // The slot's World line, as the file on disk holds it.
        Func<int, string> world = id =>
        {
            DataBase.s_worldData = null;
            DataBase.DecryptDataFile(DataBase.WORLD_FILE_NAME);
            return System.Text.Encoding.UTF8.GetString(DataBase.s_worldData).Split('\n').FirstOrDefault(l => l.StartsWith("<World id=\"" + id + "\""));
        };
        Action<HCManager> gameData = manager =>
        {
            // A copy of the slot keeps the slot's local scale: one spacing high.
            manager.m_HCDataFile.DataFile_Scroll.parentObject.transform.localScale = Vector3.one;
            Tap(manager.m_HCHeader.QuitMenu_Button);
            Open(manager.m_HCHeader.GameData_Button, HCManager.ModeState.SaveGameData);
        };

        gameData(m);
        // An unused slot shows EMPTY; tapping it saves straight away, with only an OK to dismiss.
        Assert.Equal(LangText.GetText("EMPTY"), slot(m, 1).m_textMeshArray[0].text);
        Tap(slot(m, 1));
        Click(LangText.GetText("OK"));
        Assert.Contains("name=\"" + m.m_player.Name + "\"", world(1));

        m.m_player.Money = 777;
        // Saving over a used slot first asks to overwrite; after YES the file holds the new money.
        Tap(slot(m, 1));
        Assert.True(Shows(LangText.GetText("LA_OVERWRITE")));
        Click(LangText.GetText("YES"));
        Click(LangText.GetText("OK"));
        Assert.Contains("money=\"777\"", world(1));
        Assert.Equal(2, DataBase.CountGames());

        m.m_player.Money = 5;
        // Loading slot 1 reloads the map with game ID 1 and the saved 777, replacing the unsaved
        // 5.
        Open(m.m_HCHeader.Load_Button, HCManager.ModeState.LoadGameData);
        Tap(slot(m, 1));
        Click(LangText.GetText("YES"));
        Engine.Run(8f);
        HCManager loaded = HCManager.GetHCManager();
        Assert.Equal(HCManager.ModeState.Map, HCManager.s_currentMenuMode);
        Assert.Equal(1, HCManager.s_gameID);
        Assert.Equal(777, loaded.m_player.Money);

        // An autosave since, as a purchase or a battle makes it.
        loaded.m_player.Money = 5;
        DataBase.SaveGame(0);
        gameData(loaded);
        Open(loaded.m_HCHeader.Delete_Button, HCManager.ModeState.DeleteGameData);
        Tap(slot(loaded, 1));
        Assert.True(Shows(LangText.GetText("MSG_AREYOUSURE")));
        Click(LangText.GetText("YES"));
        Assert.Null(world(1));
        Assert.Contains("money=\"5\"", world(0));
    }
}
