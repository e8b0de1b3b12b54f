// Stand-in for the Unity engine (4.x API): UnityEngine.Object, GameObject, Component, Transform, Behaviour.
// Plain objects kept in one live list; destroyed objects, and components made with new rather than
// AddComponent, compare equal to null, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;
        internal bool m_dontDestroy;
        string m_name = "";
        static int s_nextId = 1;
        readonly int m_id = s_nextId++;

        public virtual string name { get { return m_name; } set { m_name = value; } }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        // A component made with new, which no GameObject holds, is null too, as in Unity.
        internal static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed || (o is Component c && ReferenceEquals(c.m_gameObject, null)); }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public override bool Equals(object o) { return o is Object ob ? this == ob : (o == null && IsNull(this)); }

        public override int GetHashCode() { return m_id; }

        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.QueueDestroy(obj, t);
        }

        public static void DestroyObject(Object obj) { Destroy(obj, 0f); }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNull(target)) return;
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            (go ?? target).m_dontDestroy = true;
        }

        public static Object[] FindSceneObjectsOfType(Type type) { return Engine.FindOfType(type, false); }

        public static Object[] FindObjectsOfType(Type type) { return Engine.FindOfType(type, false); }

        public static Object FindObjectOfType(Type type)
        {
            Object[] all = Engine.FindOfType(type, false);
            return all.Length > 0 ? all[0] : null;
        }

        public static Object Instantiate(Object original) { return Engine.Clone(original, null, null); }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Engine.Clone(original, position, rotation);
        }

        internal virtual Object CloneAsset() { return (Object)MemberwiseClone(); }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        /// <summary>
        /// Keeps one type only; Unity's RequireComponent also has constructors taking two and three
        /// types, kept in m_Type1 and m_Type2, which this stub lacks.
        /// </summary>
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped; Unity keeps it in a header field and shows it above the
        /// field in the Inspector.
        /// </summary>
        public HeaderAttribute(string header) { }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }

        public T GetComponent<T>() where T : class { return m_gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() where T : class { return m_gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() where T : class { return m_gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponentsInChildren<T>() where T : class { return m_gameObject.GetComponentsInChildren<T>(); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
        public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject.SendMessage(methodName, null, options); }
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public class Behaviour : Component
    {
        bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (m_gameObject != null && m_gameObject.activeInHierarchy && !m_destroyed)
                    Engine.OnEnabledChanged(this, value);
            }
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_isAsset;
        Transform m_transform;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool asset)
        {
            this.name = name;
            m_isAsset = asset || Engine.s_buildingAssets;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            Engine.Register(this);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }

        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_activeSelf || m_destroyed) return false;
                Transform p = m_transform.parent;
                return p == null || p.gameObject.activeInHierarchy;
            }
        }

        /// <summary>The old API: reading tells activeInHierarchy, writing sets this object alone.</summary>
        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            List<GameObject> affected = new List<GameObject>();
            CollectHierarchy(affected);
            List<bool> before = affected.ConvertAll(g => g.activeInHierarchy);
            m_activeSelf = value;
            for (int i = 0; i < affected.Count; i++)
            {
                bool now = affected[i].activeInHierarchy;
                if (now != before[i]) Engine.OnActiveChanged(affected[i], now);
            }
        }

        public void SetActiveRecursively(bool state)
        {
            List<GameObject> all = new List<GameObject>();
            CollectHierarchy(all);
            // Children first get their own flag, then this object switches the whole branch.
            for (int i = all.Count - 1; i > 0; i--) all[i].m_activeSelf = state || all[i].m_activeSelf;
            SetActive(state);
            for (int i = 1; i < all.Count; i++) all[i].SetActive(state);
        }

        internal void CollectHierarchy(List<GameObject> list)
        {
            list.Add(this);
            foreach (Transform c in m_transform.m_children.ToArray()) c.gameObject.CollectHierarchy(list);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                if (req.m_Type0 != null && GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
            }
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            Engine.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() where T : class
        {
            foreach (Component c in m_components) if (!c.m_destroyed && c is T t) return t;
            return null;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() where T : class
        {
            List<T> list = new List<T>();
            foreach (Component c in m_components) if (!c.m_destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() where T : class
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : null;
        }

        public T[] GetComponentsInChildren<T>() where T : class { return GetComponentsInChildren<T>(false); }

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            List<GameObject> all = new List<GameObject>();
            CollectHierarchy(all);
            List<T> list = new List<T>();
            foreach (GameObject g in all)
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                foreach (Component c in g.m_components) if (!c.m_destroyed && c is T t) list.Add(t);
            }
            return list.ToArray();
        }

        public void SendMessage(string methodName, object value, SendMessageOptions options)
        {
            bool found = false;
            foreach (Component c in m_components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.m_destroyed) continue;
                MethodInfo m = Engine.FindMethod(c.GetType(), methodName, true);
                if (m == null) continue;
                found = true;
                Engine.Invoke(c, m, m.GetParameters().Length == 0 ? null : new object[] { value });
            }
            if (!found && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>
        /// Empty: Unity poses the object as the clip stands at that time, but here no transform
        /// changes.
        /// </summary>
        public void SampleAnimation(AnimationClip clip, float time) { }

        public static GameObject Find(string name) { return Engine.FindGameObject(name); }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            // An unknown tag gives an empty array here, unlike Unity, which throws for a tag that
            // is not defined.
            foreach (GameObject g in Engine.LiveObjects()) if (g.tag == tag && g.activeInHierarchy) list.Add(g);
            return list.ToArray();
        }
    }

    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);

        public Transform parent
        {
            get { return m_parent; }
            set
            {
                // Unity keeps the world position, rotation and scale when the parent changes.
                Vector3 pos = position;
                Quaternion rot = rotation;
                Vector3 scale = lossyScale;
                if (m_parent != null) m_parent.m_children.Remove(this);
                m_parent = value;
                if (value != null) value.m_children.Add(this);
                position = pos;
                rotation = rot;
                Vector3 ps = value != null ? value.lossyScale : new Vector3(1f, 1f, 1f);
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
        }

        static float Div(float a, float b) { return b == 0f ? 0f : a / b; }

        public Transform root { get { return m_parent == null ? this : m_parent.root; } }
        public int childCount { get { return m_children.Count; } }
        public int GetChildCount() { return m_children.Count; }
        public Transform GetChild(int index) { return m_children[index]; }

        public Vector3 lossyScale
        {
            get
            {
                // Scales are multiplied axis by axis with rotation ignored; Unity derives
                // lossyScale from the whole transform, so the two differ under a rotated parent
                // with unequal scale.
                Vector3 p = m_parent != null ? m_parent.lossyScale : new Vector3(1f, 1f, 1f);
                return new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
            }
        }

        public Vector3 position
        {
            get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
            set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? localRotation : m_parent.rotation * localRotation; }
            set { localRotation = m_parent == null ? value : MathHelp.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return MathHelp.ToEuler(rotation); }
            set { rotation = Quaternion.Euler(value.x, value.y, value.z); }
        }

        public Vector3 forward
        {
            get { return rotation * new Vector3(0f, 0f, 1f); }
            set { rotation = Quaternion.LookRotation(value); }
        }
        public Vector3 up { get { return rotation * new Vector3(0f, 1f, 0f); } }
        public Vector3 right { get { return rotation * new Vector3(1f, 0f, 0f); } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 scaled = new Vector3(p.x * localScale.x, p.y * localScale.y, p.z * localScale.z);
            Vector3 local = localPosition + localRotation * scaled;
            return m_parent == null ? local : m_parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = m_parent == null ? p : m_parent.InverseTransformPoint(p);
            Vector3 v = MathHelp.Inverse(localRotation) * (inParent - localPosition);
            return new Vector3(Div(v.x, localScale.x), Div(v.y, localScale.y), Div(v.z, localScale.z));
        }

        public void Rotate(Vector3 axis, float angle) { localRotation = localRotation * Quaternion.AngleAxis(angle, axis); }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 0f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        public Transform Find(string name)
        {
            Transform t = this;
            foreach (string part in name.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.m_children) if (!c.m_destroyed && c.gameObject.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public Transform FindChild(string name) { return Find(name); }

        internal bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_parent) if (t == parent) return true;
            return false;
        }

        public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }
    }
}
