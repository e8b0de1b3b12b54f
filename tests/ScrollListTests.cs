using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The continue screen's list of saved games: ScrollList.SetUp builds its slots from the list's slot
/// button, a drag scrolls them, and a tapped slot loads its game into the world map.
/// </summary>
public class ScrollListTests : EngineTestBase
{
    readonly List<string> m_exceptions = new List<string>();

    public ScrollListTests()
    {
        SaveFileTests.NewRun();
        DataBase.EncryptDataFile("Items.xml", ((TextAsset)Resources.Load("ProjectAssets/Misc/Items/Items")).text);
        Application.RegisterLogCallback((condition, stack, type) =>
        {
            if (type == LogType.Exception && (stack.Contains("ScrollList") || stack.Contains("HCContinue"))) m_exceptions.Add(condition + stack);
        });
    }

    public override void Dispose()
    {
        Application.RegisterLogCallback(null);
        base.Dispose();
    }

    /// <summary>The main menu as its scene holds it, with the continue screen's list.</summary>
    HCContinue MainMenu(float viewHeight = 3f)
    {
        MainCamera();
        Menu menu = Engine.BuildPrefab(() => new GameObject("Menu")).AddComponent<Menu>();
        HCMain main = new GameObject("HCMain").AddComponent<HCMain>();
        main.transform.parent = menu.transform;
        main.TapToContinue_Button = Button("TapToContinue_Button", new Vector3(0f, -2f, 0f), main.transform, 1);
        main.NewGame_Button = Button("NewGame_Button", new Vector3(0f, 3f, 0f), main.transform, 1);
        main.Continue_Button = Button("Continue_Button", new Vector3(4f, 3f, 0f), main.transform, 1);
        main.OddlandLogo = Button("OddlandLogo", new Vector3(-5f, 3f, 0f), main.transform);
        main.logo_oddland = new GameObject("logo_oddland").transform;
        main.logo_company = new GameObject("logo_company").transform;
        menu.m_HCMain = main;
        HCContinue screen = Engine.BuildPrefab(() => new GameObject("HCContinue")).AddComponent<HCContinue>();
        screen.Back_Button = Button("Back_Button", new Vector3(5f, -3f, 0f), screen.transform, 1);
        screen.Continue_List = new GameObject("Continue_List");
        screen.Continue_List.transform.parent = screen.transform;
        // The list's touch area lies behind its slots; its view area, in the slots' plane, is
        // viewHeight slots high.
        ScrollList list = new GameObject("Continue_Scroll").AddComponent<ScrollList>();
        list.transform.parent = screen.Continue_List.transform;
        list.transform.position = new Vector3(0f, 0f, 5f);
        list.transform.localScale = new Vector3(4f, 3f, 1f);
        GameObject view = new GameObject("ViewArea");
        view.transform.parent = screen.Continue_List.transform;
        view.transform.localScale = new Vector3(4f, viewHeight, 1f);
        list.m_viewArea = view.AddComponent<BoxCollider>();
        list.m_distanceBetweenObjects = 1f;
        list.m_perspective = false;
        list.m_draggable = true;
        list.m_arrows = new ButtonMesh[0];
        list.parentObject = Button("ContinueSlot_Button", Vector3.zero, screen.Continue_List.transform, 4);
        screen.Continue_Scroll = list;
        menu.m_HCContinue = screen;
        Engine.AddToScene(menu.gameObject);
        Engine.AddToScene(screen.gameObject);
        Engine.Run(0.1f);
        return screen;
    }

    /// <summary>The world map the continue screen loads: its manager and loading screen, map and player.</summary>
    static void WorldMapScene()
    {
        SaveFileTests.AiPrefab();
        Engine.AddScene("WorldMap", () =>
        {
            MainCamera();
            Loading loading = new GameObject("Loading").AddComponent<Loading>();
            loading.m_camera = new GameObject("LoadingCamera").AddComponent<Camera>();
            loading.peloteja = new GameObject("peloteja").AddComponent<Sprite>();
            new GameObject("HCManager").AddComponent<HCManager>();
            SaveFileTests.MapScene();
        });
    }

    static string Text(ButtonMesh slot) { return slot.m_textMeshArray[0].text; }

    [Fact]
    public void ASavedGamePickedFromTheScrolledListLoadsIntoTheWorldMap()
    {
        Player player = SaveFileTests.PlayedGame("Ana");
        DataBase.SaveGame(1);
        player.Name = "Ben";
        DataBase.SaveGame(2);
        Engine.Reset();
        SaveFileTests.NewRun();

        HCContinue screen = MainMenu();
        Menu.GetMenu().m_currentState = Menu.States.MAIN;
        Menu.LaunchSetMode();
        Engine.Run(1f);
        Tap(Menu.GetMenu().m_HCMain.Continue_Button, 1f);
        ScrollList list = screen.Continue_Scroll;
        ButtonMesh centre = list.GetSelectedElement();
        Assert.Equal(0, centre.m_ID);
        Assert.Equal(new[] { "Ben", "Autosave", "Ana" }, list.GetVisibleButtons().Where(b => b.m_active).Select(Text));

        // A drag upwards on the list, beside the slots, brings the next save to the centre.
        Vector2 at = ScreenOf(list) + new Vector2(100f, 0f);
        Input.Press(at);
        for (int i = 1; i <= 2; i++) Input.Move(at + new Vector2(0f, 2f * i));
        Input.Release();
        Engine.Run(1f);
        centre = list.GetSelectedElement();
        Assert.Equal(1, centre.m_ID);
        Assert.Equal(new[] { "Autosave", "Ana", "Ben" }, list.GetVisibleButtons().Select(Text));

        WorldMapScene();
        Tap(centre, 1f);

        Assert.Equal("WorldMap", Application.loadedLevelName);
        Assert.Equal(1, HCManager.s_gameID);
        Assert.True(DataBase.GetIsLoadGame());
        Assert.Equal("Ana", Player.GetPlayer().Name);
        Assert.Empty(m_exceptions);
    }

    [Fact]
    public void AListShorterThanTheViewShowsEverySaveAndAnEmptyOneNoSlot()
    {
        HCContinue screen = MainMenu(5f);
        Menu.GetMenu().m_currentState = Menu.States.CONTINUE;
        Menu.LaunchSetMode();
        Engine.Run(1f);
        ScrollList list = screen.Continue_Scroll;
        Vector2 at = ScreenOf(list);
        Input.Press(at);
        Input.Move(at + new Vector2(0f, 5f));
        Input.Release();
        Engine.Run(0.5f);

        Assert.Empty(list.GetVisibleButtons());
        Assert.DoesNotContain(Engine.LiveObjects(), g => g.name == "ContinueSlot_Button" && g.activeInHierarchy);

        // Four saves in a view of five: each is shown once and none fades out.
        SaveFileTests.PlayedGame("Ana");
        for (int id = 1; id <= 3; id++) DataBase.SaveGame(id);
        Menu.LaunchSetMode();
        Engine.Run(1f);
        Assert.Equal(new[] { 0, 1, 2, 3 }, list.GetVisibleButtons().Select(b => b.m_ID));
        Assert.All(list.GetVisibleButtons(), b => Assert.True(b.m_active));
        Assert.Empty(m_exceptions);
    }
}
