using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The continue screen's list of saved games: ScrollList.SetUp builds its slots from the list's slot
/// button, a drag scrolls them, and a tapped slot loads its game into the world map.
/// </summary>
public class ScrollListTests : MapTestBase
{
    public ScrollListTests(Xunit.Abstractions.ITestOutputHelper output) : base(output)
    {
    }

    /// <summary>Saves the played game into each slot under its name, then starts a new run.</summary>
    static void Saves(params string[] names)
    {
        SaveFileTests.NewRun();
        Player player = SaveFileTests.PlayedGame(names[0]);
        for (int id = 1; id <= names.Length; id++)
        {
            player.Name = names[id - 1];
            DataBase.SaveGame(id);
        }
        Engine.Reset();
        SaveFileTests.NewRun();
        Engine.AddAsset("ProjectAssets/Prefabs/GUI/AchiviementPopUp", Banner());
    }

    /// <summary>The main menu with its Platform, opened by taps up to the continue screen's list, whose view is that many slots high.</summary>
    ScrollList ContinueList(float viewHeight)
    {
        Scene(() => { Root("Platform").AddComponent<Platform>(); MainMenu(); });
        Menu menu = (Menu)Object.FindObjectOfType(typeof(Menu));
        ScrollList list = menu.m_HCContinue.Continue_Scroll;
        ((BoxCollider)list.m_viewArea).size = new Vector3(10f, viewHeight, 0.1f);
        list.m_draggable = true;
        list.m_perspective = false;
        list.m_arrows = new ButtonMesh[0];
        // A copy of the slot keeps the slot's local scale: one spacing high.
        list.parentObject.transform.localScale = Vector3.one;
        HCMain main = menu.m_HCMain;
        Engine.Run(1f);
        Tap(main.TapToContinue_Button, 5f);
        Click(LangText.GetText("OK"));
        Tap(main.Continue_Button, 1f);
        return list;
    }

    static string Text(ButtonMesh slot) { return slot.m_textMeshArray[0].text; }

    [Fact]
    public void ASavedGamePickedFromTheScrolledListLoadsIntoTheWorldMap()
    {
        Saves("Ana", "Ben");
        ScrollList list = ContinueList(3f);
        Assert.Equal(0, list.GetSelectedElement().m_ID);
        Assert.Equal(new[] { "Ben", "Autosave", "Ana" }, list.GetVisibleButtons().Select(Text));

        // A drag upwards on the list brings the next save to the centre.
        Vector2 at = ScreenOf(list);
        Input.Press(at);
        for (int i = 1; i <= 2; i++) Input.Move(at + new Vector2(0f, 2f * i));
        Input.Release();
        Engine.Run(1f);
        ButtonMesh centre = list.GetSelectedElement();
        Assert.Equal(1, centre.m_ID);
        Assert.Equal(new[] { "Autosave", "Ana", "Ben" }, list.GetVisibleButtons().Select(Text));

        Engine.AddScene("WorldMap", () => Scene(WorldMap));
        Tap(centre, 8f);
        Assert.Equal("WorldMap", Application.loadedLevelName);
        Assert.Null(Object.FindObjectOfType(typeof(Menu)));
        Assert.Equal(HCManager.ModeState.Map, HCManager.s_currentMenuMode);
        Player player = HCManager.GetHCManager().m_player;
        Assert.Equal(new object[] { "Ana", 4, 250 }, new object[] { player.Name, player.Level, player.Money });
        Assert.Equal(new[] { "Odd City", "Paso Alto" }, player.CurrentFaction.ConquestTerritories.Select(t => t.Name));
        Assert.Equal(new[] { "Abandonado", "Madera Torcida" }, Faction.GetFaction("DesertWalkers").ConquestTerritories.Select(t => t.Name));
        Assert.Equal(2, HCMap.GetFactionsList().Count);
    }

    [Fact]
    public void AListShorterThanTheViewShowsEachSaveOnceAndDoesNotScroll()
    {
        Saves("Ana");
        ScrollList list = ContinueList(5f);
        Vector2 at = ScreenOf(list);
        Input.Press(at);
        Input.Move(at + new Vector2(0f, 5f));
        Input.Release();
        Engine.Run(0.5f);
        Assert.Equal(new[] { 0, 1 }, list.GetVisibleButtons().Select(b => b.m_ID));
        Assert.All(list.GetVisibleButtons(), b => Assert.True(b.m_active));
    }
}
