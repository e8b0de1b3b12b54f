// Stand-in for the Unity engine's player loop: the live object list, the script lifecycle called by
// reflection (Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy), coroutines,
// deferred destruction, Instantiate and scene loading through a table the host hands in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Drives an imitation of the Unity player loop from the host. Frame runs pending Starts and
    /// the fixed steps, then Update, collisions, coroutines, LateUpdate, OnGUI and end-of-frame
    /// coroutines. After those come queued destruction and any pending scene load, and last of all
    /// Time and FrameCount advance. Lifecycle callbacks are found by name through reflection,
    /// cached per type, and Current marks the behaviour whose callback is running. Objects handed
    /// to AddAsset are taken out of the live list and get no callbacks until AddToScene or
    /// Instantiate brings them or their copies in. Because all state is static, a test that needs a
    /// clean engine calls Reset.
    /// </summary>
    public static class Engine
    {
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_toStart = new List<MonoBehaviour>();
        static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly Dictionary<string, Action> s_scenes = new Dictionary<string, Action>();
        static readonly List<string> s_sceneOrder = new List<string>();
        static readonly Dictionary<string, Object> s_assets = new Dictionary<string, Object>();
        static string s_pendingScene;
        static AsyncOperation s_pendingOperation;
        internal static bool s_buildingAssets;

        /// <summary>Frames run so far.</summary>
        public static int FrameCount;

        static Engine()
        {
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
        }

        // ---- the host's part ----

        /// <summary>The scene table: a scene name and what builds its root objects.</summary>
        public static void AddScene(string name, Action build)
        {
            s_scenes[name] = build;
            if (!s_sceneOrder.Contains(name)) s_sceneOrder.Add(name);
        }

        /// <summary>A prefab or other asset a scene or a test hands in for a Resources path.</summary>
        public static void AddAsset(string path, Object asset)
        {
            GameObject go = asset as GameObject;
            if (go != null) MarkAsset(go);
            s_assets[path] = asset;
        }

        internal static Object GetAsset(string path)
        {
            Object o;
            return s_assets.TryGetValue(path, out o) ? o : null;
        }

        internal static IEnumerable<Object> AssetsUnder(string folder)
        {
            return s_assets.Where(a => a.Key.StartsWith(folder.TrimEnd('/') + "/", StringComparison.Ordinal)).OrderBy(a => a.Key, StringComparer.Ordinal).Select(a => a.Value);
        }

        /// <summary>Objects built inside the callback are assets (prefabs): they get no lifecycle.</summary>
        public static GameObject BuildPrefab(Func<GameObject> build)
        {
            bool was = s_buildingAssets;
            s_buildingAssets = true;
            try { return build(); }
            finally { s_buildingAssets = was; }
        }

        /// <summary>Brings objects built as assets into the live scene, as a scene load would: Awake and OnEnable run.</summary>
        public static void AddToScene(GameObject root)
        {
            List<GameObject> all = new List<GameObject>();
            root.CollectHierarchy(all);
            foreach (GameObject g in all) { g.m_isAsset = false; if (!s_objects.Contains(g)) s_objects.Add(g); }
            foreach (GameObject g in all)
            {
                if (!g.activeInHierarchy) continue;
                foreach (Component c in g.m_components.ToArray()) OnComponentAdded(c);
            }
        }

        static void MarkAsset(GameObject go)
        {
            List<GameObject> all = new List<GameObject>();
            go.CollectHierarchy(all);
            foreach (GameObject g in all) { g.m_isAsset = true; s_objects.Remove(g); }
        }

        /// <summary>Loads a scene at once (the host's boot).</summary>
        public static void LoadScene(string name)
        {
            s_pendingScene = name;
            DoLoadScene();
        }

        /// <summary>Destroys every object and forgets the table's state: a clean engine for the next test.</summary>
        public static void Reset()
        {
            foreach (GameObject g in s_objects.ToArray()) DestroyNow(g);
            s_objects.Clear();
            s_toStart.Clear();
            s_destroyQueue.Clear();
            s_coroutines.Clear();
            s_assets.Clear();
            s_pendingScene = null;
            s_pendingOperation = null;
            Application.s_loadedLevelName = "";
            Application.s_loadedLevel = 0;
            Time.Reset();
            Input.Reset();
            FrameCount = 0;
        }

        /// <summary>Runs one frame of the player loop.</summary>
        public static void Frame()
        {
            Input.BeginFrame();
            RunStarts();
            // FixedUpdate: once per Time.fixedDeltaTime of game time passed, which Time.deltaTime gives inside.
            Time.s_fixedPending += Time.deltaTime;
            Time.s_inFixedStep = true;
            while (Time.fixedDeltaTime > 0f && Time.s_fixedPending >= Time.fixedDeltaTime)
            {
                Time.s_fixedPending -= Time.fixedDeltaTime;
                foreach (MonoBehaviour mb in Behaviours()) if (mb.m_started) Call(mb, "FixedUpdate");
            }
            Time.s_inFixedStep = false;
            foreach (MonoBehaviour mb in Behaviours()) if (mb.m_started) Call(mb, "Update");
            Physics.StepCollisions();
            RunCoroutines(false);
            foreach (MonoBehaviour mb in Behaviours()) if (mb.m_started) Call(mb, "LateUpdate");
            GUI.RunOnGUI(Behaviours().Where(b => b.m_started).ToList());
            RunCoroutines(true);
            RunDestroyQueue();
            if (s_pendingScene != null) DoLoadScene();
            Input.EndFrame();
            Time.Advance();
            FrameCount++;
        }

        /// <summary>Runs frames for the given seconds of game time.</summary>
        public static void Run(float seconds)
        {
            int frames = Math.Max(1, (int)Math.Ceiling(seconds / Time.s_step));
            for (int i = 0; i < frames; i++) Frame();
        }

        public static void Quit()
        {
            // Only OnApplicationQuit runs here: objects stay alive and no OnDisable or OnDestroy
            // follows, whereas Unity destroys the scene's objects after it.
            foreach (MonoBehaviour mb in Behaviours()) Call(mb, "OnApplicationQuit");
        }

        public static IEnumerable<GameObject> LiveObjects()
        {
            return s_objects.Where(g => !g.m_destroyed).ToArray();
        }

        // ---- lifecycle ----

        internal static void Register(GameObject go)
        {
            if (!go.m_isAsset) s_objects.Add(go);
        }

        static IEnumerable<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject g in s_objects.ToArray())
            {
                if (g.m_destroyed || !g.activeInHierarchy) continue;
                foreach (Component c in g.m_components.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null && !mb.m_destroyed && mb.enabled) list.Add(mb);
                }
            }
            return list;
        }

        internal static void OnComponentAdded(Component c)
        {
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb == null || c.gameObject.m_isAsset || !c.gameObject.activeInHierarchy) return;
            Awaken(mb);
        }

        static void Awaken(MonoBehaviour mb)
        {
            if (mb.m_awoken) return;
            mb.m_awoken = true;
            Call(mb, "Awake");
            if (mb.enabled && !mb.m_destroyed) Call(mb, "OnEnable");
            if (!s_toStart.Contains(mb)) s_toStart.Add(mb);
        }

        internal static void OnEnabledChanged(Behaviour b, bool value)
        {
            MonoBehaviour mb = b as MonoBehaviour;
            if (mb == null || !mb.m_awoken) { if (mb != null && value) Awaken(mb); return; }
            Call(mb, value ? "OnEnable" : "OnDisable");
        }

        internal static void OnActiveChanged(GameObject go, bool active)
        {
            if (go.m_isAsset) return;
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if (mb == null || mb.m_destroyed) continue;
                if (active)
                {
                    if (!mb.m_awoken) Awaken(mb);
                    else if (mb.enabled) Call(mb, "OnEnable");
                }
                else
                {
                    // Unity stops a script's coroutines when its object goes inactive.
                    mb.StopAllCoroutines();
                    if (mb.enabled && mb.m_awoken) Call(mb, "OnDisable");
                }
            }
        }

        static void RunStarts()
        {
            while (s_toStart.Count > 0)
            {
                MonoBehaviour[] batch = s_toStart.ToArray();
                s_toStart.Clear();
                foreach (MonoBehaviour mb in batch)
                {
                    if (mb.m_destroyed || mb.m_started) continue;
                    if (!mb.enabled || !mb.gameObject.activeInHierarchy) { s_toStart.Add(mb); continue; }
                    mb.m_started = true;
                    Call(mb, "Start");
                }
                if (s_toStart.All(m => !m.enabled || !m.gameObject.activeInHierarchy)) break;
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, bool anyParameters)
        {
            string key = type.FullName + "::" + name + (anyParameters ? "*" : "");
            MethodInfo found;
            if (s_methods.TryGetValue(key, out found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name) continue;
                    if (!anyParameters && m.GetParameters().Length != 0) continue;
                    if (anyParameters && m.GetParameters().Length > 1) continue;
                    found = m;
                    break;
                }
                if (found != null) break;
            }
            s_methods[key] = found;
            return found;
        }

        /// <summary>The behaviour whose callback is running: GUI.depth is that behaviour's.</summary>
        internal static MonoBehaviour Current;

        internal static void Call(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMethod(mb.GetType(), name, false);
            if (m == null) return;
            MonoBehaviour caller = Current;
            Current = mb;
            object result = Invoke(mb, m, null);
            Current = caller;
            // Start (and other callbacks) may be coroutines, as Unity allows.
            IEnumerator routine = result as IEnumerator;
            if (routine != null) mb.StartCoroutine(routine);
        }

        internal static object Invoke(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            return null;
        }

        // ---- coroutines ----

        static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in s_coroutines.ToArray())
            {
                if (co.m_done) { s_coroutines.Remove(co); continue; }
                if (co.m_owner.m_destroyed) { co.m_done = true; s_coroutines.Remove(co); continue; }
                if (endOfFrame != (co.m_waitingFor is WaitForEndOfFrame)) continue;
                if (!endOfFrame && co.m_lastStepFrame == FrameCount) continue;
                if (!co.Ready()) continue;
                co.Step();
                if (co.m_done) s_coroutines.Remove(co);
            }
        }

        // ---- destruction ----

        internal static void QueueDestroy(Object obj, float t)
        {
            s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        static void RunDestroyQueue()
        {
            foreach (var pair in s_destroyQueue.ToArray())
            {
                if (pair.Value > Time.time + 1e-4f) continue;
                s_destroyQueue.Remove(pair);
                DestroyNow(pair.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj)) return;
            GameObject go = obj as GameObject;
            if (go != null)
            {
                List<GameObject> all = new List<GameObject>();
                go.CollectHierarchy(all);
                for (int i = all.Count - 1; i >= 0; i--)
                {
                    GameObject g = all[i];
                    bool wasActive = g.activeInHierarchy;
                    // As in Unity, each component's OnDestroy still finds the object's other components.
                    Component[] components = g.m_components.ToArray();
                    foreach (Component c in components) DestroyComponent(c, wasActive, false);
                    foreach (Component c in components) c.m_destroyed = true;
                    g.m_destroyed = true;
                    s_objects.Remove(g);
                }
                if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
                return;
            }
            Component comp = obj as Component;
            if (comp != null)
            {
                if (comp is Transform) { DestroyNow(comp.gameObject); return; }
                DestroyComponent(comp, comp.gameObject.activeInHierarchy);
                comp.gameObject.m_components.Remove(comp);
                return;
            }
            obj.m_destroyed = true;
        }

        static void DestroyComponent(Component c, bool wasActive, bool mark = true)
        {
            if (c.m_destroyed) return;
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null && mb.m_awoken)
            {
                if (wasActive && mb.enabled) Call(mb, "OnDisable");
                Call(mb, "OnDestroy");
            }
            c.m_destroyed = mark;
            if (mb != null) foreach (Coroutine co in s_coroutines) if (co.m_owner == mb) co.m_done = true;
        }

        // ---- finding ----

        internal static Object[] FindOfType(Type type, bool includeInactive)
        {
            List<Object> list = new List<Object>();
            foreach (GameObject g in s_objects.ToArray())
            {
                if (g.m_destroyed || (!includeInactive && !g.activeInHierarchy)) continue;
                if (type.IsInstanceOfType(g)) { list.Add(g); continue; }
                foreach (Component c in g.m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add(c);
            }
            // As in Unity, the array's element type is the type asked for, so `as Player[]` works.
            Array result = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), list.Count);
            for (int i = 0; i < list.Count; i++) result.SetValue(list[i], i);
            return (Object[])result;
        }

        internal static GameObject FindGameObject(string name)
        {
            if (name.StartsWith("/")) name = name.Substring(1);
            string[] parts = name.Split(new[] { '/' }, 2);
            foreach (GameObject g in s_objects.ToArray())
            {
                if (g.m_destroyed || !g.activeInHierarchy || g.name != parts[0]) continue;
                if (parts.Length == 1) return g;
                Transform t = g.transform.Find(parts[1]);
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        // ---- Instantiate ----

        internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject go = original as GameObject;
            Component comp = original as Component;
            if (go == null && comp == null) return original.CloneAsset();
            GameObject source = go ?? comp.gameObject;

            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<GameObject> sources = new List<GameObject>();
            source.CollectHierarchy(sources);
            bool was = s_buildingAssets;
            s_buildingAssets = true;
            foreach (GameObject s in sources)
            {
                GameObject copy = new GameObject(s.name, true);
                copy.tag = s.tag;
                copy.layer = s.layer;
                copy.m_activeSelf = s.m_activeSelf;
                map[s] = copy;
                map[s.transform] = copy.transform;
                copy.transform.localPosition = s.transform.localPosition;
                copy.transform.localRotation = s.transform.localRotation;
                copy.transform.localScale = s.transform.localScale;
                if (s != source)
                {
                    Transform p = (Transform)map[s.transform.m_parent];
                    copy.transform.m_parent = p;
                    p.m_children.Add(copy.transform);
                }
                foreach (Component c in s.m_components)
                {
                    if (c is Transform || c.m_destroyed) continue;
                    Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                    cc.m_gameObject = copy;
                    copy.m_components.Add(cc);
                    map[c] = cc;
                }
            }
            s_buildingAssets = was;
            foreach (var pair in map)
            {
                Component c = pair.Key as Component;
                if (c == null || c is Transform) continue;
                CopyFields(c, (Component)pair.Value, map);
            }
            GameObject root = (GameObject)map[source];
            root.name = source.name + "(Clone)";
            if (position.HasValue) root.transform.localPosition = position.Value;
            if (rotation.HasValue) root.transform.localRotation = rotation.Value;
            List<GameObject> copies = new List<GameObject>();
            root.CollectHierarchy(copies);
            foreach (GameObject c in copies) { c.m_isAsset = false; s_objects.Add(c); }
            foreach (GameObject c in copies)
            {
                if (!c.activeInHierarchy) continue;
                foreach (Component cc in c.m_components.ToArray()) OnComponentAdded(cc);
            }
            return go != null ? root : map[comp];
        }

        /// <summary>
        /// Every instance field that is not readonly is copied, private ones included, except the
        /// four lifecycle fields, whereas Unity copies only serialized fields. Only Object
        /// references and Object arrays are pointed at the copies, so a List or other collection
        /// ends up shared by the original and the clone.
        /// </summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.Name == "m_gameObject" || f.Name == "m_destroyed" || f.Name == "m_awoken" || f.Name == "m_started") continue;
                    if (f.IsInitOnly) continue;
                    object value = f.GetValue(from);
                    f.SetValue(to, Remap(value, map));
                }
            }
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            Object o = value as Object;
            if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            Array arr = value as Array;
            if (arr != null && typeof(Object).IsAssignableFrom(arr.GetType().GetElementType()))
            {
                Array copy = (Array)arr.Clone();
                for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                return copy;
            }
            return value;
        }

        // ---- scenes ----

        internal static string SceneName(int index)
        {
            return index >= 0 && index < s_sceneOrder.Count ? s_sceneOrder[index] : "#" + index;
        }

        internal static AsyncOperation RequestScene(string name)
        {
            if (!s_scenes.ContainsKey(name))
            {
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
                return new AsyncOperation { m_isDone = true };
            }
            s_pendingScene = name;
            // The whole load runs at the end of this frame and the operation is done then, unlike
            // Unity's LoadLevelAsync, which loads over several frames.
            s_pendingOperation = new AsyncOperation();
            return s_pendingOperation;
        }

        static void DoLoadScene()
        {
            string name = s_pendingScene;
            s_pendingScene = null;
            // A kept object (with its children) outlives the load; a kept child leaves the parent
            // that the load destroys.
            foreach (GameObject g in s_objects.ToArray())
            {
                if (g.m_dontDestroy && g.transform.m_parent != null && !g.transform.root.gameObject.m_dontDestroy) g.transform.parent = null;
            }
            foreach (GameObject g in s_objects.ToArray())
            {
                if (g.transform.m_parent == null && !g.m_dontDestroy) DestroyNow(g);
            }
            s_toStart.RemoveAll(m => m.m_destroyed);
            Application.s_loadedLevelName = name;
            Application.s_loadedLevel = s_sceneOrder.IndexOf(name);
            Action build;
            if (s_scenes.TryGetValue(name, out build)) build();
            foreach (MonoBehaviour mb in Behaviours())
            {
                MethodInfo m = FindMethod(mb.GetType(), "OnLevelWasLoaded", true);
                if (m != null && m.GetParameters().Length == 1) Invoke(mb, m, new object[] { Application.s_loadedLevel });
            }
            if (s_pendingOperation != null) { s_pendingOperation.m_isDone = true; s_pendingOperation = null; }
        }
    }
}
