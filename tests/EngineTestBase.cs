using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts as a fresh start of the app would: a clean engine, the game's and the
/// stand-ins' statics as they were before any test ran, and its own data folder, with the shipped
/// Resources. The builders make what a scene or prefab would hold; Tap drives the phone's touch
/// through frames.
/// </summary>
public abstract class EngineTestBase : IDisposable
{
    static readonly List<Action> s_freshStatics = SnapshotStatics();
    protected readonly string m_dataPath;
    /// <summary>The exceptions logged while the test ran; any one left here fails the test.</summary>
    protected readonly List<string> m_logged = new List<string>();

    /// <summary>Notes every static field's first value (a collection's first content) to put back before each test.</summary>
    static List<Action> SnapshotStatics()
    {
        List<Action> restore = new List<Action>();
        foreach (Assembly assembly in new[] { typeof(HUDController).Assembly, typeof(Engine).Assembly })
        {
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsGenericTypeDefinition) continue;
                foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsLiteral) continue;
                    object value;
                    try { value = f.GetValue(null); } catch (TargetInvocationException) { continue; }
                    IList list = value as IList;
                    IDictionary dictionary = value as IDictionary;
                    if (list != null && !(value is Array))
                    {
                        object[] items = list.Cast<object>().ToArray();
                        restore.Add(() => { list.Clear(); foreach (object item in items) list.Add(item); });
                    }
                    else if (dictionary != null)
                    {
                        List<DictionaryEntry> entries = new List<DictionaryEntry>();
                        IDictionaryEnumerator e = dictionary.GetEnumerator();
                        while (e.MoveNext()) entries.Add(e.Entry);
                        restore.Add(() => { dictionary.Clear(); foreach (DictionaryEntry entry in entries) dictionary[entry.Key] = entry.Value; });
                    }
                    if (!f.IsInitOnly) restore.Add(() => f.SetValue(null, value));
                }
            }
        }
        return restore;
    }

    protected EngineTestBase()
    {
        Engine.Reset();
        foreach (Action restore in s_freshStatics) restore();
        m_dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        Application.SetPersistentDataPath(m_dataPath);
        Application.RegisterLogCallback((condition, stack, type) => { if (type == LogType.Exception) m_logged.Add(condition + "\n" + stack); });
        Engine.AddAsset("ProjectAssets/Prefabs/GUI/AchiviementPopUp", Banner());
    }

    public virtual void Dispose()
    {
        Engine.Reset();
        Application.RegisterLogCallback(null);
        Assert.True(m_logged.Count == 0, "Exceptions logged:\n" + string.Join("\n", m_logged));
        try { Directory.Delete(m_dataPath, true); } catch (IOException) { }
    }

    protected static Camera MainCamera()
    {
        GameObject go = new GameObject("Main Camera");
        go.tag = "MainCamera";
        Camera cam = go.AddComponent<Camera>();
        cam.orthographic = true;
        go.transform.position = new Vector3(0f, 0f, -10f);
        return cam;
    }

    /// <summary>A ButtonMesh as a scene holds it: renderer, collider, and text meshes as children.</summary>
    protected static ButtonMesh Button(string name, Vector3 position, Transform parent = null, int texts = 0)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.parent = parent;
        go.transform.position = position;
        ButtonMesh button = go.AddComponent<ButtonMesh>();
        button.m_textMeshArray = new TextMesh[texts];
        for (int i = 0; i < texts; i++)
        {
            GameObject label = new GameObject(name + "_Text" + i);
            label.transform.parent = go.transform;
            button.m_textMeshArray[i] = label.AddComponent<TextMesh>();
        }
        return button;
    }

    /// <summary>A character as its prefab holds it: one part per Current* slot, each a quad, empty until equipped.</summary>
    protected static T Dressed<T>(string name, Vector3 at) where T : Character
    {
        GameObject go = new GameObject(name);
        go.transform.position = at;
        return Dressed<T>(go);
    }

    protected static T Dressed<T>(GameObject go) where T : Character
    {
        go.AddComponent<MeshRenderer>();
        T c = go.AddComponent<T>();
        c.CurrentWeapon = Part<Weapon>(c, "Weapon");
        c.CurrentBodyArmour = Part<Armour>(c, "Body");
        c.CurrentLegsArmour = Part<Armour>(c, "Legs");
        c.CurrentHelmet = Part<Armour>(c, "Hat");
        c.CurrentSecondary = Part<Secondary>(c, "Secondary");
        c.CurrentSupport = Part<Support>(c, "Support");
        c.CurrentFace = Part<Accessory>(c, "Face");
        c.CurrentHair = Part<Accessory>(c, "Hair");
        c.CurrentFacialhair = Part<Accessory>(c, "Facial Hair");
        c.CurrentSkin = Part<Accessory>(c, "Skin");
        c.CurrentTatoo = Part<Accessory>(c, "Tatoo");
        return c;
    }

    static T Part<T>(Component owner, string name) where T : Component
    {
        GameObject go = new GameObject(name);
        go.transform.parent = owner.transform;
        go.transform.localPosition = Vector3.zero;
        go.AddComponent<MeshFilter>();
        go.AddComponent<MeshRenderer>();
        return go.AddComponent<T>();
    }

    protected static Vector2 ScreenOf(Component c)
    {
        Vector3 s = Camera.main.WorldToScreenPoint(c.transform.position);
        return new Vector2(s.x, s.y);
    }

    /// <summary>A finger down and up on the object, then frames until the game has taken it.</summary>
    protected static void Tap(Component c, float seconds = 0.2f)
    {
        Input.Tap(ScreenOf(c));
        Engine.Run(seconds);
    }

    /// <summary>A game saved on the phone: one slot, so the boot goes on to the main menu.</summary>
    protected static void SaveOneGame()
    {
        DataBase.SetEncrypterAES();
        DataBase.EncryptDataFile(DataBase.WORLD_FILE_NAME, "<SavedGames><World id=\"0\" date=\"01/01/2014\"><Faction ia=\"false\"><Boss name=\"Bob\" level=\"3\" money=\"100\"/></Faction></World></SavedGames>");
        DataBase.s_worldData = null;
    }

    /// <summary>The achievement banner as its prefab holds it, above the view until an achievement shows it.</summary>
    protected static GameObject Banner()
    {
        return Engine.BuildPrefab(() =>
        {
            GameObject banner = new GameObject("AchiviementPopUp");
            banner.transform.position = new Vector3(0f, 100f, 0f);
            banner.AddComponent<MeshFilter>();
            banner.AddComponent<MeshRenderer>();
            banner.AddComponent<BoxCollider>().size = new Vector3(4f, 1f, 0.1f);
            banner.AddComponent<AtlasLabel>().m_atlasType = AtlasResources.AtlasType.Generic;
            GameObject icon = new GameObject("Icon");
            icon.transform.parent = banner.transform;
            icon.AddComponent<MeshFilter>();
            icon.AddComponent<MeshRenderer>();
            icon.AddComponent<AtlasLabel>().m_atlasType = AtlasResources.AtlasType.Achievements;
            foreach (string name in new[] { "Tittle_Label", "Description_Label" })
            {
                GameObject label = new GameObject(name);
                label.transform.parent = banner.transform;
                label.AddComponent<TextMesh>();
            }
            return banner;
        });
    }
}
