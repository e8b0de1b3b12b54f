// The start: does the engine's part and no more. It hands the engine stand-in the scene table
// (each scene's root scripts, with the single helpers the scripts look up as the scene's first
// instance: Loading, TBMaticTM, ParticleTextManager), fills each scene script's unset public references the way a scene
// would, runs the frame loop and takes the device's input from standard input:
//   tap NAME | click X Y | type TEXT | wait SECONDS | show | quit
// Unless GAME_HOST_MAP is already set, it starts the platform server stand-in on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

public static class Program
{
    static readonly Dictionary<string, Type[]> s_sceneTable = new Dictionary<string, Type[]>
    {
        { "Brand", new[] { typeof(Platform), typeof(Brand) } },
        { "MainMenu", new[] { typeof(Menu) } },
        { "WorldMap", new[] { typeof(HCManager), typeof(Loading), typeof(TBMaticTM) } },
        { "Battle", new[] { typeof(DuelManager), typeof(Loading), typeof(ParticleTextManager) } },
        { "Online", new[] { typeof(OnlineManager), typeof(Online), typeof(Loading) } },
    };

    static List<GameObject> s_built = new List<GameObject>();
    static int s_slot;

    public static int Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "--platform-server")
        {
            return RunPlatformServer(args.Length > 1 ? int.Parse(args[1]) : 0);
        }

        PlatformStandIn.PlatformServer server = null;
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_HOST_MAP")))
        {
            server = NewPlatformServer();
            int port = server.Start();
            Environment.SetEnvironmentVariable("GAME_HOST_MAP", PlatformStandIn.PlatformServer.HostMap(port));
        }

        foreach (var scene in s_sceneTable)
        {
            Type[] scripts = scene.Value;
            Engine.AddScene(scene.Key, () => BuildScene(scripts));
        }
        Engine.LoadScene("Brand");

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            string[] parts = line.Split(new[] { ' ' }, 2);
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            if (parts[0] == "quit") break;
            try
            {
                Run(parts[0], arg);
            }
            catch (Exception e)
            {
                Console.WriteLine("host: " + e.Message);
            }
        }
        Engine.Quit();
        if (server != null) server.Stop();
        return 0;
    }

    static PlatformStandIn.PlatformServer NewPlatformServer()
    {
        string items = File.ReadAllText(Path.Combine(Resources.Root, "ProjectAssets/Misc/Items/Items.xml"));
        string ids = File.ReadAllText(Path.Combine(Resources.Root, "PlatformResources/ID.xml"));
        return new PlatformStandIn.PlatformServer(items, ids);
    }

    static int RunPlatformServer(int port)
    {
        PlatformStandIn.PlatformServer server = NewPlatformServer();
        port = server.Start(port);
        Console.WriteLine("platform server on 127.0.0.1:" + port);
        Console.WriteLine("GAME_HOST_MAP=" + PlatformStandIn.PlatformServer.HostMap(port));
        while (Console.ReadLine() != null) { }
        server.Stop();
        return 0;
    }

    static void Run(string command, string arg)
    {
        switch (command)
        {
            case "tap":
                GameObject target = FindActive(arg);
                if (target == null) { Console.WriteLine("host: no active object named " + arg); return; }
                Vector3 screen = Camera.main.WorldToScreenPoint(target.transform.position);
                Input.Tap(new Vector2(screen.x, screen.y));
                Frames(2);
                break;
            case "click":
                string[] xy = arg.Split(' ');
                float x = float.Parse(xy[0], System.Globalization.CultureInfo.InvariantCulture);
                float y = float.Parse(xy[1], System.Globalization.CultureInfo.InvariantCulture);
                Input.Tap(new Vector2(x, Screen.height - y));
                Frames(2);
                break;
            case "type":
                TouchScreenKeyboard.Type(arg);
                Frames(1);
                break;
            case "wait":
                Engine.Run(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture));
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine("host: unknown command " + command);
                break;
        }
    }

    static void Frames(int n)
    {
        for (int i = 0; i < n; i++) Engine.Frame();
    }

    static GameObject FindActive(string name)
    {
        GameObject found = GameObject.Find(name);
        if (found != null) return found;
        return Engine.LiveObjects().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
    }

    static void Show()
    {
        Console.WriteLine("scene: " + Application.loadedLevelName);
        Camera cam = Camera.main;
        foreach (GameObject g in Engine.LiveObjects())
        {
            if (!g.activeInHierarchy) continue;
            Renderer r = g.GetComponent<Renderer>();
            if (r == null || !r.enabled) continue;
            TextMesh text = g.GetComponent<TextMesh>();
            string where = "";
            if (cam != null)
            {
                Vector3 s = cam.WorldToScreenPoint(g.transform.position);
                where = string.Format(System.Globalization.CultureInfo.InvariantCulture, " @ ({0:0},{1:0})", s.x, Screen.height - s.y);
            }
            Console.WriteLine("  " + g.name + (text != null ? " \"" + text.text + "\"" : "") + where);
        }
        // What would be heard: every sound source that holds a clip or was turned down, with its volume.
        foreach (AudioSource a in Engine.LiveObjects().SelectMany(g => g.GetComponents<AudioSource>()).Where(a => a.clip != null || a.volume != 1f))
        {
            Console.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "  audio \"{0}\" volume {1:0.00}{2}{3}", a.clip != null ? a.clip.name : "", a.volume, a.loop ? " loop" : "", a.isPlaying ? " playing" : ""));
        }
        foreach (GUIRecord rec in GUI.LastFrame)
        {
            Console.WriteLine(string.Format(System.Globalization.CultureInfo.InvariantCulture, "  gui {0} \"{1}\" ({2:0},{3:0},{4:0},{5:0})", rec.kind, rec.text, rec.rect.x, rec.rect.y, rec.rect.width, rec.rect.height));
        }
    }

    // ---- scenes ----

    static void BuildScene(Type[] scripts)
    {
        s_built = new List<GameObject>();
        s_slot = 0;
        List<GameObject> roots = new List<GameObject>();
        roots.Add(Engine.BuildPrefab(() =>
        {
            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            Camera c = camera.AddComponent<Camera>();
            c.orthographic = true;
            c.orthographicSize = 16f;
            camera.AddComponent<AudioListener>();
            camera.transform.position = new Vector3(0f, 0f, -10f);
            return camera;
        }));
        foreach (Type t in scripts)
        {
            roots.Add(Engine.BuildPrefab(() => { GameObject g = new GameObject(t.Name); g.AddComponent(t); return g; }));
        }
        s_built.AddRange(roots);
        foreach (GameObject root in roots.ToArray())
        {
            foreach (Component c in root.GetComponents<Component>()) Fill(c, 0);
        }
        foreach (GameObject root in roots) Engine.AddToScene(root);
    }

    /// <summary>
    /// Fills each unset public reference of a scene script as a scene would: the scene object of
    /// that name if there is one, else a blank child named after the field (with its own required
    /// components), each at its own place in view. Art and audio references get blank placeholders;
    /// arrays start empty.
    /// </summary>
    static void Fill(Component script, int depth)
    {
        if (!(script is MonoBehaviour) || depth > 3) return;
        SerializedDefaults(script);
        foreach (FieldInfo f in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType;
            if (AssignedInCode(f)) continue;
            if (!typeof(Object).IsAssignableFrom(t)) continue;
            if (f.GetValue(script) as Object != null) continue;
            object placeholder = Placeholder(t, f.Name);
            if (placeholder != null) { f.SetValue(script, placeholder); continue; }
            if (!typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject)) continue;
            if (t.IsAbstract) continue;

            GameObject existing = s_built.FirstOrDefault(g => g.name == f.Name);
            if (existing != null)
            {
                object value = t == typeof(GameObject) ? (object)existing : existing.GetComponent(t);
                if (value != null) { f.SetValue(script, value); continue; }
            }
            GameObject child = Engine.BuildPrefab(() => new GameObject(f.Name));
            child.transform.parent = script.transform;
            child.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
            child.transform.position = NextSlot();
            s_built.Add(child);
            if (t == typeof(GameObject)) { f.SetValue(script, child); continue; }
            Component added = t == typeof(Transform) ? child.transform : child.AddComponent(t);
            f.SetValue(script, added);
            // Screens and managers hold further scene references; a widget's or an actor's
            // optional links (a chained button, a drag object, equipment) stay empty.
            if (added is HUDController || added is UniversalManager || added is UniversalGUI)
            {
                foreach (Component c in child.GetComponents<Component>()) Fill(c, depth + 1);
            }
            else
            {
                SerializedDefaults(added);
            }
            // A blank button carries one text label, as the scenes' buttons do.
            ButtonMesh button = added as ButtonMesh;
            if (button != null)
            {
                GameObject label = Engine.BuildPrefab(() => new GameObject(f.Name + "_Label"));
                label.transform.parent = child.transform;
                label.transform.localPosition = Vector3.zero;
                button.m_textMeshArray = new[] { label.AddComponent<TextMesh>() };
                s_built.Add(label);
                // A slider carries its knob, as the scenes' sliders do (HCOptions finds it by name).
                if (f.Name.EndsWith("_Slider"))
                {
                    GameObject knob = Engine.BuildPrefab(() => new GameObject("ManagerSlider"));
                    knob.transform.parent = child.transform;
                    knob.transform.localPosition = Vector3.zero;
                    s_built.Add(knob);
                }
            }
        }
    }

    /// <summary>What a scene's serialization gives a script: an empty string and an empty array, never null.</summary>
    static void SerializedDefaults(Component c)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            Type t = f.FieldType;
            if (f.GetValue(c) != null) continue;
            if (t == typeof(string)) f.SetValue(c, "");
            else if (t.IsArray && typeof(Object).IsAssignableFrom(t.GetElementType())) f.SetValue(c, Array.CreateInstance(t.GetElementType(), 0));
        }
    }

    /// <summary>A public field the scripts assign themselves (as HUDController.SetUp sets m_player) is no scene reference.</summary>
    static bool AssignedInCode(FieldInfo field)
    {
        foreach (Type type in typeof(HUDController).Assembly.GetTypes())
        {
            foreach (MethodBase m in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Cast<MethodBase>()
                .Concat(type.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)))
            {
                byte[] il = m.GetMethodBody()?.GetILAsByteArray();
                if (il == null) continue;
                // stfld (0x7D) followed by the field's metadata token.
                for (int i = 0; i + 4 < il.Length; i++)
                {
                    if (il[i] != 0x7D || BitConverter.ToInt32(il, i + 1) != field.MetadataToken) continue;
                    if (m.Module == field.Module) return true;
                }
            }
        }
        return false;
    }

    static object Placeholder(Type t, string name)
    {
        if (t == typeof(Texture2D) || t == typeof(Texture)) return new Texture2D(1, 1) { name = name };
        if (t == typeof(Material)) return new Material(Shader.Find("Diffuse")) { name = name };
        if (t == typeof(AudioClip)) return new AudioClip { name = name };
        if (t == typeof(Font)) return new Font { name = name };
        if (t == typeof(GUISkin)) return new GUISkin { name = name };
        if (t == typeof(TextAsset)) return null;
        return null;
    }

    /// <summary>
    /// A grid of places in the main camera's view, 2 apart: far enough that no two colliders
    /// overlap, even when a script scales a phone-size button up threefold.
    /// </summary>
    static Vector3 NextSlot()
    {
        int columns = 27;
        int i = s_slot++;
        float x = -26f + (i % columns) * 2f;
        float y = 14f - (i / columns % 15) * 2f;
        float z = (i / (columns * 15)) * 2f;
        return new Vector3(x, y, z);
    }
}
