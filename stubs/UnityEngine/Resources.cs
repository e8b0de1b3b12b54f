// Stand-in for the Unity engine's Resources (read from the Resources folder copied beside the
// program: text files become TextAssets, art and audio files blank placeholders of their type, a
// prefab is whatever object the host or a test handed Engine for that path, a .guiskin file lists
// its custom style names, LoadAll also gives the objects handed in under the folder; a missing path is null)
// and for WWW (a real HTTP request; the setting GAME_HOST_MAP maps host names to this machine and
// every other host is refused).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class Resources
    {
        static string s_root;

        /// <summary>The Resources folder: the setting GAME_RESOURCES, else Resources beside the program.</summary>
        public static string Root
        {
            get
            {
                if (s_root == null)
                {
                    string env = Environment.GetEnvironmentVariable("GAME_RESOURCES");
                    s_root = !string.IsNullOrEmpty(env) ? env : Path.Combine(AppContext.BaseDirectory, "Resources");
                }
                return s_root;
            }
            set { s_root = value; }
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            Object asset = Engine.GetAsset(path);
            if (asset != null) return systemTypeInstance.IsInstanceOfType(asset) ? asset : null;
            string dir = Path.Combine(Root, Path.GetDirectoryName(path) ?? "");
            if (!Directory.Exists(dir)) return null;
            string file = Path.GetFileName(path);
            foreach (string f in Directory.GetFiles(dir))
            {
                if (Path.GetFileNameWithoutExtension(f) != file) continue;
                Object o = FromFile(f);
                if (o != null && systemTypeInstance.IsInstanceOfType(o)) return o;
            }
            return null;
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            List<Object> list = new List<Object>();
            foreach (Object o in Engine.AssetsUnder(path)) if (systemTypeInstance.IsInstanceOfType(o)) list.Add(o);
            string dir = Path.Combine(Root, path);
            if (Directory.Exists(dir))
            {
                List<string> files = new List<string>(Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
                files.Sort(StringComparer.Ordinal);
                foreach (string f in files)
                {
                    Object o = FromFile(f);
                    if (o != null && systemTypeInstance.IsInstanceOfType(o)) list.Add(o);
                }
            }
            return list.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_isDone = true }; }

        static Object FromFile(string file)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".txt":
                case ".xml":
                case ".json":
                case ".bytes":
                    byte[] bytes = File.ReadAllBytes(file);
                    return new TextAsset { name = name, m_text = System.Text.Encoding.UTF8.GetString(bytes) };
                case ".png":
                case ".jpg":
                    // A PNG keeps its size (the IHDR width and height): the atlas maths divide by it.
                    byte[] head = new byte[24];
                    using (FileStream s = File.OpenRead(file)) s.ReadAtLeast(head, head.Length, false);
                    bool png = head[1] == 'P' && head[2] == 'N' && head[3] == 'G';
                    return new Texture2D(png ? BigEndian(head, 16) : 1, png ? BigEndian(head, 20) : 1) { name = name };
                case ".wav":
                case ".ogg":
                case ".mp3":
                    return new AudioClip { name = name };
                case ".mat":
                    return new Material(Shader.Find("Diffuse")) { name = name };
                case ".ttf":
                    return new Font { name = name };
                case ".guiskin":
                    // A skin file lists its custom style names, one a line.
                    List<GUIStyle> styles = new List<GUIStyle>();
                    foreach (string line in File.ReadAllLines(file))
                        if (line.Trim().Length > 0) styles.Add(new GUIStyle { name = line.Trim() });
                    return new GUISkin { name = name, customStyles = styles.ToArray() };
            }
            return null;
        }

        static int BigEndian(byte[] b, int at) { return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3]; }
    }

    public class WWW : IDisposable
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        readonly Task m_task;
        string m_text = "";
        string m_error;
        readonly Dictionary<string, string> m_responseHeaders = new Dictionary<string, string>();

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_task = Send(url, postData, headers);
        }

        // Game time here runs ahead of the clock, so a request is done the frame after it is made: the
        // coroutine waiting on it waits for the answer, as if the network answered within a frame.
        public bool isDone { get { Wait(); return m_task.IsCompleted; } }
        public string text { get { Wait(); return m_text; } }
        public string error { get { Wait(); return m_error; } }
        public Dictionary<string, string> responseHeaders { get { Wait(); return m_responseHeaders; } }

        void Wait()
        {
            try { m_task.Wait(); } catch (AggregateException) { }
        }

        /// <summary>The URL with its host replaced as GAME_HOST_MAP says, or null for a host it doesn't name.</summary>
        static string MapUrl(string url)
        {
            Uri uri = new Uri(url);
            string map = Environment.GetEnvironmentVariable("GAME_HOST_MAP") ?? "";
            foreach (string entry in map.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = entry.Split('=');
                if (kv.Length == 2 && kv[0].Trim() == uri.Host) return "http://" + kv[1].Trim() + uri.PathAndQuery;
            }
            return null;
        }

        async Task Send(string url, byte[] postData, Dictionary<string, string> headers)
        {
            string target;
            try { target = MapUrl(url); }
            catch (UriFormatException) { target = null; }
            if (target == null)
            {
                m_error = "Could not resolve host: " + url;
                return;
            }
            try
            {
                HttpRequestMessage request = new HttpRequestMessage(postData != null ? HttpMethod.Post : HttpMethod.Get, target);
                if (postData != null) request.Content = new ByteArrayContent(postData);
                if (headers != null)
                {
                    foreach (var h in headers)
                    {
                        if (request.Content != null && h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        else
                            request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                }
                HttpResponseMessage response = await s_client.SendAsync(request).ConfigureAwait(false);
                m_text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                m_responseHeaders["STATUS"] = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                foreach (var h in response.Headers) m_responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
                if (!response.IsSuccessStatusCode) m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
            }
            catch (Exception e)
            {
                m_text = "";
                m_error = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
        }

        public void Dispose() { }
    }
}
