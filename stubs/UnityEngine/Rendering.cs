// Stand-in for the Unity engine's renderer: nothing is drawn. Renderers, materials, meshes,
// textures and text meshes hold their data so the scripts can read back what they set.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public static class RenderSettings { public static bool fog; }
    public static class Gizmos
    {
        public static Color color;
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
    public enum TextureWrapMode { Repeat }
    public enum TransparencySortMode { Default, Perspective, Orthographic }
    public enum CameraClearFlags { Skybox = 1, Nothing = 4 }
    public enum TextAlignment { Left, Center }
    public enum TextAnchor { UpperLeft }
    public enum ScaleMode { ScaleToFit }
    public enum WrapMode { Default = 0, Once = 1, Loop = 2 }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader in this stub, while Unity returns null for a shader it
        /// cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Texture : Object
    {
        internal int m_width, m_height;
        public virtual int width { get { return m_width; } set { m_width = value; } }
        public virtual int height { get { return m_height; } set { m_height = value; } }
    }

    public class Texture2D : Texture
    {
        Color[] m_pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, false) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            m_width = width;
            m_height = height;
            m_pixels = new Color[Math.Max(0, width * height)];
        }

        public Color GetPixel(int x, int y)
        {
            // This stub clamps out-of-range coordinates to the edge whatever the wrap mode, while
            // Unity follows the texture's wrap mode.
            if (m_width == 0 || m_height == 0) return new Color(0f, 0f, 0f, 0f);
            x = Mathf.Clamp(x, 0, m_width - 1);
            y = Mathf.Clamp(y, 0, m_height - 1);
            return m_pixels[y * m_width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
            m_pixels[y * m_width + x] = color;
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] block = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) block[j * blockWidth + i] = GetPixel(x + i, y + j);
            return block;
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }

        /// <summary>
        /// Nothing is copied in this stub, while Unity reads the pixels of the active render target
        /// into the texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) { }

        public void Compress(bool highQuality) { }

        public void Apply() { }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            return new RenderTexture { m_width = width, m_height = height };
        }

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
        readonly Dictionary<string, Color> m_colors = new Dictionary<string, Color>();
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader;
            foreach (var p in source.m_textures) m_textures[p.Key] = p.Value;
            foreach (var p in source.m_colors) m_colors[p.Key] = p.Value;
        }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        readonly Dictionary<string, Vector2> m_offsets = new Dictionary<string, Vector2>();
        readonly Dictionary<string, Vector2> m_scales = new Dictionary<string, Vector2>();

        public void SetTextureOffset(string property, Vector2 offset) { m_offsets[property] = offset; }
        public Vector2 GetTextureOffset(string property) { Vector2 v; return m_offsets.TryGetValue(property, out v) ? v : Vector2.zero; }
        public void SetTextureScale(string property, Vector2 scale) { m_scales[property] = scale; }
        /// <summary>
        /// In this stub _MainTex and _Color are always present, and other names only once they have
        /// been set, while Unity asks the material's shader.
        /// </summary>
        public bool HasProperty(string property) { return property == "_MainTex" || property == "_Color" || m_textures.ContainsKey(property) || m_colors.ContainsKey(property); }

        public void SetTexture(string property, Texture texture) { m_textures[property] = texture; }
        public Texture GetTexture(string property) { Texture t; return m_textures.TryGetValue(property, out t) ? t : null; }
        public void SetColor(string property, Color color) { m_colors[property] = color; }
        public Color GetColor(string property) { Color c; return m_colors.TryGetValue(property, out c) ? c : new Color(1f, 1f, 1f, 1f); }

        internal override Object CloneAsset() { return new Material(this) { name = name }; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public Color[] colors = new Color[0];
        public int[] triangles = new int[0];

        public int vertexCount { get { return vertices.Length; } }
    }

    public class MeshFilter : Component
    {
        Mesh m_mesh;

        /// <summary>Blank placeholder: a unit quad, as the scenes' plane meshes would give.</summary>
        public Mesh mesh
        {
            get
            {
                if (m_mesh == null)
                {
                    m_mesh = new Mesh();
                    m_mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f) };
                    m_mesh.uv = new[] { new Vector2(0f, 0f), new Vector2(1f, 0f), new Vector2(0f, 1f), new Vector2(1f, 1f) };
                    m_mesh.colors = new[] { Color.white, Color.white, Color.white, Color.white };
                    m_mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
                }
                return m_mesh;
            }
            set { m_mesh = value; }
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        Material m_material;

        public Material material
        {
            get { if (m_material == null) m_material = new Material(Shader.Find("Diffuse")); return m_material; }
            set { m_material = value; }
        }

        /// <summary>
        /// This stub checks only enabled and active objects, while Unity also requires that some
        /// camera sees the renderer.
        /// </summary>
        public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        public void SetVertexCount(int count) { }
        public void SetPosition(int index, Vector3 position) { }
        public void SetColors(Color start, Color end) { }
    }

    public class ParticleEmitter : Component
    {
        public bool emit;
    }

    public class Font : Object
    {
    }

    [RequireComponent(typeof(MeshRenderer))]
    public class TextMesh : Component
    {
        public string text = "";
        public Font font;
        public float characterSize = 1f;
        public TextAlignment alignment;
    }

    public class TextAsset : Object
    {
        internal string m_text;
        internal TextAsset() { }
        /// <summary>A text a scene or a test hands in (a sprite's animation data).</summary>
        public TextAsset(string text) { m_text = text; }
        public string text { get { return m_text; } }
    }

    public class AnimationClip : Object
    {
    }

    public class AnimationState
    {
        public string name;
        public float speed = 1f;
        public float length = 1f;
        public WrapMode wrapMode;
    }

    /// <summary>Animations hold their state; a clip "plays" for its length in game time.</summary>
    public class Animation : Behaviour, IEnumerable<AnimationState>
    {
        readonly Dictionary<string, AnimationState> m_states = new Dictionary<string, AnimationState>();
        string m_playing;
        float m_endTime;

        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                // An unknown name gets a new state here, while Unity returns null for an animation
                // it doesn't hold.
                if (!m_states.TryGetValue(name, out s)) { s = new AnimationState { name = name }; m_states[name] = s; }
                return s;
            }
        }

        public bool isPlaying { get { return m_playing != null && (Time.time < m_endTime || this[m_playing].wrapMode == WrapMode.Loop); } }

        public bool IsPlaying(string name) { return isPlaying && m_playing == name; }

        /// <summary>
        /// This stub always starts the clip and returns true, while Unity returns false when there
        /// is no clip of that name.
        /// </summary>
        public bool Play(string name)
        {
            AnimationState s = this[name];
            m_playing = name;
            m_endTime = Time.time + s.length / Math.Max(0.0001f, Math.Abs(s.speed));
            return true;
        }

        public void Stop() { m_playing = null; }

        public void Stop(string name) { if (m_playing == name) m_playing = null; }

        public void Rewind(string name) { if (m_playing == name) Play(name); }

        /// <summary>
        /// Any name gets a new clip here, while Unity returns null for a clip it doesn't hold.
        /// </summary>
        public AnimationClip GetClip(string name) { return new AnimationClip { name = name }; }

        public IEnumerator<AnimationState> GetEnumerator() { return m_states.Values.GetEnumerator(); }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
