// Stand-in for the Unity engine's physics: Physics.Raycast against enabled BoxColliders (world-space
// boxes from transform and size, nearest hit, layer mask respected) and MeshColliders (the mesh's
// triangles; a hit gives the texture coordinate there), and Rigidbody moved by gravity
// and impulses each frame, with OnCollisionEnter/OnTriggerEnter sent when it enters a collider and
// OnTriggerExit when it leaves a trigger.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Unity's ForceMode also has Force, with value 0, but this stub names no such member; AddForce
    /// treats any value it does not name as a force divided by mass.
    /// </summary>
    public enum ForceMode { Acceleration = 5, Impulse = 1, VelocityChange = 2 }

    public struct LayerMask
    {
        int m_mask;
        public static implicit operator int(LayerMask mask) { return mask.m_mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_mask = intVal }; }

        static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "HUD" };

        public static int NameToLayer(string layerName) { return Array.IndexOf(s_names, layerName); }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

        internal virtual bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            return false;
        }

        internal virtual bool Contains(Vector3 worldPoint) { return false; }

        internal virtual Vector2 TextureCoord(Ray ray) { return Vector2.zero; }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);

        /// <summary>The world box around the collider's eight corners.</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 h = size * 0.5f;
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                for (int i = 0; i < 8; i++)
                {
                    Vector3 c = transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -h.x : h.x, (i & 2) == 0 ? -h.y : h.y, (i & 4) == 0 ? -h.z : h.z));
                    min = new Vector3(Math.Min(min.x, c.x), Math.Min(min.y, c.y), Math.Min(min.z, c.z));
                    max = new Vector3(Math.Max(max.x, c.x), Math.Max(max.y, c.y), Math.Max(max.z, c.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            // The ray goes into the box's local space, where the box is axis aligned.
            Vector3 o = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 d = transform.InverseTransformPoint(ray.origin + ray.direction) - center - o;
            Vector3 h = size * 0.5f;
            float tMin = float.NegativeInfinity, tMax = float.PositiveInfinity;
            int axis = -1;
            float[] oo = { o.x, o.y, o.z }, dd = { d.x, d.y, d.z }, hh = { h.x, h.y, h.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(dd[i]) < 1e-9f)
                {
                    if (oo[i] < -hh[i] || oo[i] > hh[i]) return false;
                    continue;
                }
                float t1 = (-hh[i] - oo[i]) / dd[i], t2 = (hh[i] - oo[i]) / dd[i];
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > tMin) { tMin = t1; axis = i; }
                if (t2 < tMax) tMax = t2;
                if (tMin > tMax) return false;
            }
            if (tMax < 0f) return false;
            // A ray whose origin lies inside the box hits it here at distance zero, while Unity's
            // raycasts don't detect a collider they start inside.
            float tHit = tMin >= 0f ? tMin : 0f;
            Vector3 worldHit = transform.TransformPoint(o + d * tHit + center);
            distance = (worldHit - ray.origin).magnitude;
            Vector3 n = Vector3.zero;
            if (axis == 0) n = new Vector3(-Math.Sign(dd[0]), 0f, 0f);
            if (axis == 1) n = new Vector3(0f, -Math.Sign(dd[1]), 0f);
            if (axis == 2) n = new Vector3(0f, 0f, -Math.Sign(dd[2]));
            normal = (transform.rotation * n).normalized;
            return true;
        }

        internal override bool Contains(Vector3 worldPoint)
        {
            Vector3 p = transform.InverseTransformPoint(worldPoint) - center;
            return Math.Abs(p.x) <= size.x * 0.5f && Math.Abs(p.y) <= size.y * 0.5f && Math.Abs(p.z) <= size.z * 0.5f;
        }
    }

    /// <summary>The mesh's triangles in world space; a hit's texture coordinate comes from the mesh's uv.</summary>
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;

        /// <summary>The world box around the mesh's vertices.</summary>
        public override Bounds bounds
        {
            get
            {
                Vector3 min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), max = -min;
                foreach (Vector3 v in sharedMesh.vertices)
                {
                    Vector3 c = transform.TransformPoint(v);
                    min = new Vector3(Math.Min(min.x, c.x), Math.Min(min.y, c.y), Math.Min(min.z, c.z));
                    max = new Vector3(Math.Max(max.x, c.x), Math.Max(max.y, c.y), Math.Max(max.z, c.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }

        internal override bool Intersect(Ray ray, out float distance, out Vector3 normal)
        {
            Vector2 uv;
            return Hit(ray, out distance, out normal, out uv);
        }

        internal override Vector2 TextureCoord(Ray ray)
        {
            float distance;
            Vector3 normal;
            Vector2 uv;
            return Hit(ray, out distance, out normal, out uv) ? uv : Vector2.zero;
        }

        bool Hit(Ray ray, out float distance, out Vector3 normal, out Vector2 uv)
        {
            distance = float.PositiveInfinity;
            normal = Vector3.zero;
            uv = Vector2.zero;
            if (sharedMesh == null) return false;
            int[] tri = sharedMesh.triangles;
            Vector3[] v = sharedMesh.vertices;
            Vector2[] uvs = sharedMesh.uv;
            for (int i = 0; i + 2 < tri.Length; i += 3)
            {
                Vector3 a = transform.TransformPoint(v[tri[i]]), e1 = transform.TransformPoint(v[tri[i + 1]]) - a, e2 = transform.TransformPoint(v[tri[i + 2]]) - a;
                Vector3 p = Vector3.Cross(ray.direction, e2);
                float det = Vector3.Dot(e1, p);
                // Either winding passes this test, so back faces are hit as well; Unity's
                // Physics.Raycast skips the back faces of a mesh collider by default.
                if (Math.Abs(det) < 1e-9f) continue;
                Vector3 s = ray.origin - a, q = Vector3.Cross(s, e1);
                float u = Vector3.Dot(s, p) / det, w = Vector3.Dot(ray.direction, q) / det, t = Vector3.Dot(e2, q) / det;
                if (u < 0f || w < 0f || u + w > 1f || t < 0f || t >= distance) continue;
                distance = t;
                normal = Vector3.Cross(e1, e2).normalized;
                if (uvs.Length == v.Length) uv = uvs[tri[i]] * (1f - u - w) + uvs[tri[i + 1]] * u + uvs[tri[i + 2]] * w;
            }
            return distance < float.PositiveInfinity;
        }
    }

    public struct RaycastHit
    {
        internal Collider m_collider;
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        /// <summary>Only a mesh collider gives a texture coordinate; a box gives zero, as in Unity.</summary>
        public Vector2 textureCoord;
        public Collider collider { get { return m_collider; } }
    }

    public class Collision
    {
        internal Collider m_collider;
        public Transform transform { get { return m_collider.transform; } }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public Vector3 velocity;
        public float mass = 1f;
        internal readonly HashSet<Collider> m_touching = new HashSet<Collider>();

        public void AddForce(Vector3 force, ForceMode mode)
        {
            // Velocity changes at once and uses Time.deltaTime, where Unity applies the force at
            // its next physics step over the fixed time step.
            if (mode == ForceMode.Impulse) velocity += force / mass;
            else if (mode == ForceMode.VelocityChange) velocity += force;
            else if (mode == ForceMode.Acceleration) velocity += force * Time.deltaTime;
            else velocity += force * (Time.deltaTime / mass);
        }
    }

    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0f, -9.81f, 0f);

        static IEnumerable<Collider> Colliders(int layerMask)
        {
            foreach (Object o in Engine.FindOfType(typeof(Collider), false))
            {
                Collider c = (Collider)o;
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                yield return c;
            }
        }

        public static RaycastHit[] RaycastAll(Ray ray) { return RaycastAll(ray, float.PositiveInfinity, -5); }

        static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            Ray r = new Ray(ray.origin, ray.direction.normalized);
            foreach (Collider c in Colliders(layerMask))
            {
                float d;
                Vector3 n;
                if (!c.Intersect(r, out d, out n) || d > distance) continue;
                hits.Add(new RaycastHit { m_collider = c, distance = d, normal = n, point = r.origin + r.direction * d, textureCoord = c.TextureCoord(r) });
            }
            // Hits come back nearest first here, whereas Unity's RaycastAll gives its hits in no
            // guaranteed order.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity, -5); }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
        {
            RaycastHit[] hits = RaycastAll(ray, distance, layerMask);
            hitInfo = hits.Length > 0 ? hits[0] : default(RaycastHit);
            return hits.Length > 0;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, distance, -5);
        }

        /// <summary>Moves every awake Rigidbody one step and tells it what it entered.</summary>
        internal static void StepCollisions()
        {
            foreach (Object o in Engine.FindOfType(typeof(Rigidbody), false))
            {
                Rigidbody body = (Rigidbody)o;
                if (body.isKinematic) { body.m_touching.Clear(); continue; }
                if (body.useGravity) body.velocity += gravity * Time.deltaTime;
                // Unlike Unity, bodies pass straight through other colliders, with no contact
                // response, and only the body's position is tested against them. OnTriggerEnter
                // goes only to the body, not also to the trigger's object, and no stay or
                // OnCollisionExit messages are ever sent.
                body.transform.position = body.transform.position + body.velocity * Time.deltaTime;
                Vector3 p = body.transform.position;
                foreach (Collider c in Colliders(-1))
                {
                    if (c.gameObject == body.gameObject || c.transform.IsChildOf(body.transform)) continue;
                    bool inside = c.Contains(p);
                    if (inside && body.m_touching.Add(c))
                    {
                        if (c.isTrigger) Send(body.gameObject, "OnTriggerEnter", c);
                        else Send(body.gameObject, "OnCollisionEnter", new Collision { m_collider = c });
                    }
                    else if (!inside && body.m_touching.Remove(c) && c.isTrigger) Send(body.gameObject, "OnTriggerExit", c);
                }
            }
        }

        static void Send(GameObject go, string message, object arg)
        {
            foreach (Component comp in go.m_components.ToArray())
            {
                if (!(comp is MonoBehaviour) || comp.m_destroyed) continue;
                MethodInfo m = Engine.FindMethod(comp.GetType(), message, true);
                if (m != null) Engine.Invoke(comp, m, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
        }
    }
}
