using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The boot, the main menu and the world map with its header screens, built as their scenes hold
/// them: each screen's named buttons and labels as its children, the territories with their map
/// graph, the placed Platform, Loading and TBMaticTM, and the boss prefab.
/// </summary>
public abstract class MapTestBase : EngineTestBase
{
    int m_slot;
    protected readonly StringWriter m_log = new StringWriter();
    readonly TextWriter m_out = Console.Out;

    readonly Xunit.Abstractions.ITestOutputHelper m_output;

    protected MapTestBase(Xunit.Abstractions.ITestOutputHelper output)
    {
        m_output = output;
        Console.SetOut(m_log);
        // The game's statics outlive a scene; each test starts from a fresh install.
        DataBase.s_worldData = null;
        DataBase.s_worldDataTable = null;
        DataBase.s_itemsXML = null;
        DataBase.s_itemsXMLTable = null;
        Settings.s_settings = null;
        Settings.s_settingsTable = null;
        Settings.s_cheatsActived = false;
        Settings.AchivementList.Clear();
        Settings.LeaderboardList.Clear();
        ((Dictionary<string, string>)typeof(ID).GetField("IDDictionary", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        HCManager.s_currentMenuMode = HCManager.ModeState.None;
        HCManager.s_currentHC = null;
        HCMap.s_factionsList = null;
        HCMap.s_territoriesList.Clear();
        HCMap.OddlanderMode = false;
        HCMap.s_currentEvent = HCMap.EventMode.None;
        HCMap.s_turnCounter = 0;
        BMManager.s_active = true;
        BMManager.s_actualLayer = ButtonMesh.ButtonLayer.BASE;
        Popup.s_showingPopup = false;
        TextBox.waiting = false;
        TextBox.createBox = false;
    }

    public override void Dispose()
    {
        base.Dispose();
        Console.SetOut(m_out);
        // What the game logged, shown with a failing test.
        m_output.WriteLine(m_log.ToString());
    }

    /// <summary>The exceptions the engine logged whose stack passes through the named method.</summary>
    protected List<string> Errors(string method)
    {
        List<string> found = new List<string>();
        string[] lines = m_log.ToString().Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            if (!lines[i].Contains("Exception") || lines[i].StartsWith("   at")) continue;
            for (int j = i + 1; j < lines.Length && lines[j].StartsWith("   at"); j++)
            {
                if (lines[j].Contains(method)) { found.Add(lines[i]); break; }
            }
        }
        return found;
    }

    /// <summary>Gives every unset button, label, list and named child of a script a child of that name, each at its own place in view.</summary>
    protected void Children(MonoBehaviour script)
    {
        foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType;
            bool ui = t == typeof(ButtonMesh) || t == typeof(TextMesh) || t == typeof(ScrollList) || t == typeof(GameObject)
                || t == typeof(Transform) || t == typeof(MeshRenderer) || t == typeof(Camera) || t == typeof(Sprite);
            if (!ui || f.GetValue(script) as Object != null) continue;
            GameObject go = new GameObject(f.Name);
            go.transform.parent = script.transform;
            int i = m_slot++;
            go.transform.position = new Vector3(-8.1f + (i % 28) * 0.6f, 4.5f - (i / 28) * 0.6f, 0f);
            go.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            if (t == typeof(GameObject)) f.SetValue(script, go);
            else if (t == typeof(Transform)) f.SetValue(script, go.transform);
            else if (t == typeof(ButtonMesh)) f.SetValue(script, Button(go));
            else if (t == typeof(MeshRenderer)) { go.AddComponent<MeshFilter>(); f.SetValue(script, go.AddComponent<MeshRenderer>()); }
            else
            {
                if (t == typeof(Sprite)) go.AddComponent<MeshRenderer>();
                f.SetValue(script, go.AddComponent(t));
            }
        }
    }

    protected static ButtonMesh Button(GameObject go)
    {
        go.AddComponent<MeshFilter>();
        ButtonMesh b = go.AddComponent<ButtonMesh>();
        b.m_textureName = string.Empty;
        GameObject label = new GameObject(go.name + "_Text");
        label.transform.parent = go.transform;
        b.m_textMeshArray = new[] { label.AddComponent<TextMesh>() };
        return b;
    }

    protected T Screen<T>(Transform parent) where T : MonoBehaviour
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.transform.parent = parent;
        T s = go.AddComponent<T>();
        Children(s);
        return s;
    }

    protected List<GameObject> m_roots;

    protected GameObject Root(string name)
    {
        GameObject go = new GameObject(name);
        m_roots.Add(go);
        return go;
    }

    /// <summary>Builds objects as a scene file holds them, then brings them in as a scene load would.</summary>
    protected void Scene(Action build)
    {
        m_roots = new List<GameObject>();
        Engine.BuildPrefab(() => { build(); return null; });
        foreach (GameObject root in m_roots) Engine.AddToScene(root);
    }

    protected void SceneCamera()
    {
        GameObject go = Root("Main Camera");
        go.tag = "MainCamera";
        go.AddComponent<Camera>().orthographic = true;
        go.transform.position = new Vector3(0f, 0f, -10f);
    }

    /// <summary>The boot scene: the Platform is placed here and kept across loads.</summary>
    protected void Brand()
    {
        SceneCamera();
        Root("Platform").AddComponent<Platform>();
        Root("Brand").AddComponent<Brand>();
    }

    protected void MainMenu()
    {
        SceneCamera();
        GameObject root = Root("Menu");
        Menu menu = root.AddComponent<Menu>();
        HCMain main = menu.m_HCMain = Screen<HCMain>(root.transform);
        menu.m_HCContinue = Screen<HCContinue>(root.transform);
        List(menu.m_HCContinue.Continue_Scroll, "ContinueSlot_Button");
        // The menu buttons wait below the screen until the first tap brings them up.
        main.TapToContinue_Button.transform.position = new Vector3(0f, -3f, 0f);
        main.NewGame_Button.transform.position = new Vector3(0f, -8f, 0f);
        main.Continue_Button.transform.position = new Vector3(0f, -9.5f, 0f);
        main.OddlandLogo.transform.position = new Vector3(-5f, 3f, 0f);
    }

    /// <summary>The world map scene: the manager with its screens, the player, the blender and the territories.</summary>
    protected void WorldMap()
    {
        SceneCamera();
        GameObject root = Root("HCManager");
        HCManager m = root.AddComponent<HCManager>();
        m.m_HCMap = Screen<HCMap>(root.transform);
        m.m_HCHeader = Screen<HCHeader>(root.transform);
        // The quit menu's buttons lie on the pop-up layer that ShowQuitMenu switches to.
        foreach (ButtonMesh b in new[] { m.m_HCHeader.Options_Button, m.m_HCHeader.GameData_Button, m.m_HCHeader.Quit_Button, m.m_HCHeader.Resume_Button })
        {
            b.transform.parent = m.m_HCHeader.QuitMenu.transform;
            b.m_layer = ButtonMesh.ButtonLayer.POP_UP;
        }
        m.m_HCCreateCharacter = Screen<HCCreateCharacter>(root.transform);
        m.m_HCStatusCharacter = Screen<HCStatusCharacter>(root.transform);
        m.m_HCInventoryCharacter = Screen<HCInventoryCharacter>(root.transform);
        m.m_HCStatsCharacter = Screen<HCStatsCharacter>(root.transform);
        m.m_HCOnlineCharacter = Screen<HCOnlineCharacter>(root.transform);
        m.m_HCDataFile = Screen<HCDataFile>(root.transform);
        m.m_HCOptions = Screen<HCOptions>(root.transform);
        foreach (ButtonMesh slider in new[] { m.m_HCOptions.Calibrate_Slider, m.m_HCOptions.FX_Slider, m.m_HCOptions.Music_Slider, m.m_HCOptions.Sensitivity_Slider })
        {
            new GameObject("ManagerSlider").transform.parent = slider.transform;
        }
        // The panel sits off the right edge, its tab in view.
        m.m_HCControlPanel = Screen<HCControlPanel>(root.transform);
        m.m_HCControlPanel.transform.position = new Vector3(-20f, -1.5f, 0f);
        // The loading screen is a scene object of its own, kept across loads (Loading.Start).
        m.loading = Screen<Loading>(null);
        m_roots.Add(m.loading.gameObject);
        List(m.m_HCStatsCharacter.Stats_Scroll, "AchiviementOffSlot_Button");
        List(m.m_HCInventoryCharacter.Top_Scroll, "Top_Button");
        List(m.m_HCInventoryCharacter.Item_Scroll, "Item_Button");
        List(m.m_HCOnlineCharacter.Premium_Scroll, "OnlineSlot_Button");
        List(m.m_HCDataFile.DataFile_Scroll, "DataFileSlot_Button");

        m.m_player = Character<Player>(Root("Player"));
        TBMaticTM tm = Root("TBMaticTM").AddComponent<TBMaticTM>();
        Children(tm);
        GameObject placeholder = new GameObject("TBMaticTM_Placeholder");
        placeholder.transform.parent = tm.transform;
        tm.m_charPlaceholder = Character<Character>(placeholder);
        tm.m_animCharPlacerholder = new Character[0];

        // The map graph: Odd City in the middle, the free Ghost Town beside it and Dry Creek behind that.
        string[] names = { "Odd City", "Abandonado", "Madera Torcida", "Old Buffalo Lake", "Paso Alto", "Bullhead Camp", "Ghost Town", "Dry Creek" };
        List<Territory> territories = new List<Territory>();
        for (int i = 0; i < names.Length; i++)
        {
            GameObject go = Root(names[i]);
            Button(go);
            go.transform.position = new Vector3(-7f + i * 2f, -3.5f, 0f);
            Territory t = go.AddComponent<Territory>();
            t.NearTerritories = new List<Territory>();
            territories.Add(t);
        }
        Link(territories[0], territories[1], territories[2], territories[6]);
        Link(territories[1], territories[3]);
        Link(territories[2], territories[4]);
        Link(territories[3], territories[5]);
        Link(territories[6], territories[7]);

        Engine.AddAsset("ProjectAssets/Prefabs/Map/BossFaction", Boss("BossFaction"));
        // A saved game's rival bosses, as DataBase.LoadGame instantiates them.
        Engine.AddAsset("Prefabs/GameComponent/AI", Boss("AI"));
    }

    static GameObject Boss(string name)
    {
        return Engine.BuildPrefab(() =>
        {
            GameObject boss = new GameObject(name);
            Character<NonPlayer>(boss);
            boss.AddComponent<AtlasLabel>();
            return boss;
        });
    }

    protected static void Link(Territory t, params Territory[] near)
    {
        foreach (Territory n in near)
        {
            t.NearTerritories.Add(n);
            n.NearTerritories.Add(t);
        }
    }

    /// <summary>A character as the scene holds it, its string fields "" as a scene's are.</summary>
    protected static T Character<T>(GameObject go) where T : Character
    {
        T c = Dressed<T>(go);
        c.Name = string.Empty;
        return c;
    }

    /// <summary>Clicks the OnGUI button with this text once a pop-up lays it out, then lets the pop-up close.</summary>
    protected static void Click(string text)
    {
        Assert.True(Shows(text, "button"));
        // The box grows open first; the button is clicked where it comes to rest.
        GUIRecord button = GUI.LastFrame.First(r => r.kind == "button" && r.text == text);
        for (int i = 0; i < 150; i++)
        {
            Engine.Frame();
            GUIRecord now = GUI.LastFrame.First(r => r.kind == "button" && r.text == text);
            if (now.rect.Equals(button.rect)) break;
            button = now;
        }
        Input.Tap(new Vector2(button.rect.x + button.rect.width / 2, UnityEngine.Screen.height - (button.rect.y + button.rect.height / 2)));
        for (int i = 0; i < 150 && Popup.returnedButton == null; i++) Engine.Frame();
        Engine.Run(1f);
    }

    /// <summary>Whether OnGUI lays out this text within a few seconds.</summary>
    protected static bool Shows(string text, string kind = null)
    {
        for (int i = 0; i < 150; i++)
        {
            if (GUI.LastFrame.Any(r => r.text == text && (kind == null || r.kind == kind))) return true;
            Engine.Frame();
        }
        return false;
    }

    /// <summary>A scroll list as its screen holds it: a view area and its slot button, with the slot's icons and progress bar.</summary>
    protected static void List(ScrollList list, string slot)
    {
        BoxCollider area = new GameObject("ViewArea").AddComponent<BoxCollider>();
        area.transform.parent = list.transform;
        area.transform.position = new Vector3(0f, 0f, 5f);
        area.size = new Vector3(10f, 6f, 0.1f);
        list.m_viewArea = area;
        list.m_distanceBetweenObjects = 1f;
        GameObject go = new GameObject(slot);
        go.transform.parent = list.transform;
        list.parentObject = Button(go);
        list.parentObject.m_textMeshArray = Enumerable.Range(0, 4).Select(n => new GameObject("Text" + n).AddComponent<TextMesh>()).ToArray();
        foreach (TextMesh t in list.parentObject.m_textMeshArray) t.transform.parent = go.transform;
        Button(new GameObject("Icon")).transform.parent = go.transform;
        Button(new GameObject("Icon2")).transform.parent = go.transform;
        GameObject bar = new GameObject("ProgressBarParent");
        bar.transform.parent = go.transform;
        GameObject fill = new GameObject("ProgressBar");
        fill.transform.parent = bar.transform;
        fill.AddComponent<MeshRenderer>();
        fill.AddComponent<BoxCollider>();
    }

    /// <summary>A new game as the menu starts it, up to character creation with its tutorial read; dress lays out what a test's screen holds beyond the map scene.</summary>
    protected HCManager NewGame(Action<HCManager> dress = null)
    {
        Scene(() => { Root("Platform").AddComponent<Platform>(); WorldMap(); if (dress != null) dress(m_roots.Find(r => r.name == "HCManager").GetComponent<HCManager>()); });
        HCManager m = (HCManager)Object.FindObjectOfType(typeof(HCManager));
        // What the boot scene did before: the item list is in place.
        UniversalGUI.DownloadItemsXML();
        Engine.Frame();
        m.StartCoroutine(m.CreateFactions());
        Engine.Run(5f);
        Click(LangText.GetText("OK"));
        return m;
    }

    /// <summary>The map of a game past its first tutorials, opened as LoadFactions opens it after the first battle.</summary>
    protected HCManager Map(Action<HCManager> dress = null)
    {
        HCManager m = NewGame(dress);
        Settings.ShowCreateCharaTutorial = Settings.ShowMapTutorial = Settings.ShowShoppingTutorial = Settings.ShowPremiumShoppingTutorial = false;
        m.StartCoroutine(m.m_HCMap.LoadMap(true));
        HCManager.ChangeMode(HCManager.ModeState.Map);
        Engine.Run(1.5f);
        return m;
    }

    protected static void TapNothing()
    {
        Input.Tap(new Vector2(UnityEngine.Screen.width - 2f, 2f));
        Engine.Run(0.2f);
    }
}
