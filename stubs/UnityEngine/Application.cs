// Stand-in for the Unity engine's application services: Application (Android player, scene loading
// through Engine's table, data paths), Time (a fixed step a frame), Debug (standard output), Screen,
// SystemInfo, Handheld, TouchScreenKeyboard (text typed by the host or a test) and their enums.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Most device queries here return fixed answers, while Time, Debug and TouchScreenKeyboard
    /// share state with the frame loop in Engine. Engine advances Time once a frame and reads
    /// Time.deltaTime for its fixed steps, and its frame count decides when a typed line closes the
    /// keyboard.
    /// </summary>
    public enum RuntimePlatform { OSXEditor = 0, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown, Hungarian = Hugarian
    }

    public enum LogType { Error, Warning, Log, Exception }

    public enum ScreenOrientation { LandscapeLeft, LandscapeRight }

    public enum FullScreenMovieControlMode { Full, CancelOnInput }

    public enum FullScreenMovieScalingMode { AspectFit }

    public enum TouchScreenKeyboardType { NamePhonePad }

    /// <summary>Old Unity kept this as a plain int constant.</summary>
    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Application
    {
        internal static string s_loadedLevelName = "";
        internal static int s_loadedLevel;
        static string s_persistentDataPath;
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        internal static LogCallback s_logCallback;

        /// <summary>
        /// Platform is always Android and isEditor always false here, unlike Unity, which reports
        /// the platform the player actually runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static string loadedLevelName { get { return s_loadedLevelName; } }
        public static int loadedLevel { get { return s_loadedLevel; } }
        public static SystemLanguage systemLanguage { get { return s_systemLanguage; } }
        static SystemLanguage s_systemLanguage = SystemLanguage.English;

        /// <summary>The phone's language setting (English unless a test's device is set otherwise).</summary>
        public static void SetSystemLanguage(SystemLanguage language) { s_systemLanguage = language; }

        /// <summary>The setting GAME_DATA_PATH, else a folder under the user's data dir.</summary>
        public static string persistentDataPath
        {
            get
            {
                if (s_persistentDataPath == null)
                {
                    string p = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
                    if (string.IsNullOrEmpty(p))
                        p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "game-standin");
                    Directory.CreateDirectory(p);
                    s_persistentDataPath = p;
                }
                return s_persistentDataPath;
            }
        }

        public static string dataPath { get { return persistentDataPath; } }

        /// <summary>Points the data folder elsewhere (a test's own folder).</summary>
        public static void SetPersistentDataPath(string path)
        {
            Directory.CreateDirectory(path);
            s_persistentDataPath = path;
        }

        public static void LoadLevel(string name) { Engine.RequestScene(name); }

        public static void LoadLevel(int index) { Engine.RequestScene(Engine.SceneName(index)); }

        public static AsyncOperation LoadLevelAsync(string name) { return Engine.RequestScene(name); }

        /// <summary>
        /// Only writes the URL to the log, where Unity would open it.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        public static void RegisterLogCallback(LogCallback handler) { s_logCallback = handler; }
    }

    public static class Time
    {
        internal const float s_step = 1f / 30f;
        static float s_time;
        static readonly Stopwatch s_clock = Stopwatch.StartNew();
        static float s_timeScale = 1f;

        internal static bool s_inFixedStep;
        internal static float s_fixedPending;

        /// <summary>
        /// Outside the fixed step, deltaTime is a fixed 1/30 second times timeScale, not the
        /// measured frame time Unity gives. Game time therefore runs by frames rather than by the
        /// wall clock, and realtimeSinceStartup is the only real clock.
        /// </summary>
        public static float deltaTime { get { return s_inFixedStep ? fixedDeltaTime : s_step * s_timeScale; } }
        public static float time { get { return s_time; } }
        public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }
        public static float timeScale { get { return s_timeScale; } set { s_timeScale = value; } }
        public static float fixedDeltaTime = 0.02f;

        internal static void Advance() { s_time += deltaTime; }

        internal static void Reset() { s_time = 0f; s_timeScale = 1f; fixedDeltaTime = 0.02f; s_fixedPending = 0f; }
    }

    public static class Debug
    {
        public static void Log(object message) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }

        public static void LogException(Exception e)
        {
            Console.WriteLine(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
            if (Application.s_logCallback != null) Application.s_logCallback(e.Message, e.StackTrace, LogType.Exception);
        }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            if (Application.s_logCallback != null) Application.s_logCallback(text, "", type);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Screen size and dpi are fixed numbers whatever the display, unlike Unity, which reports
        /// the device's.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static float dpi { get { return 320f; } }
        public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout = SleepTimeout.SystemSetting;
        public static bool autorotateToLandscapeLeft = true;
        public static bool autorotateToLandscapeRight = true;
    }

    public static class SystemInfo
    {
        static string s_id;

        /// <summary>Stable for this machine.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_id == null)
                {
                    string seed = Environment.MachineName + "|" + Environment.UserName;
                    using (var sha = System.Security.Cryptography.SHA1.Create())
                        s_id = BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(seed))).Replace("-", "").ToLowerInvariant();
                }
                return s_id;
            }
        }

        public static string operatingSystem { get { return "Android OS 4.4.2 / API-19"; } }
        public static string processorType { get { return "ARMv7 VFPv3 NEON"; } }
        public static bool supportsAccelerometer { get { return true; } }
    }

    public static class Handheld
    {
        /// <summary>
        /// Only logs the path, so no movie plays, and Vibrate below does nothing.
        /// </summary>
        public static void PlayFullScreenMovie(string path, Color bgColor, FullScreenMovieControlMode controlMode, FullScreenMovieScalingMode scalingMode)
        {
            Debug.Log("PlayFullScreenMovie: " + path);
        }

        public static void Vibrate() { }
    }

    /// <summary>
    /// The phone's keyboard: it stays open until the host or a test types a line. As on the phone,
    /// the typed text shows while the keyboard is still open, and Done closes it on a later frame.
    /// </summary>
    public class TouchScreenKeyboard
    {
        static readonly Queue<string> s_typed = new Queue<string>();
        static readonly List<TouchScreenKeyboard> s_open = new List<TouchScreenKeyboard>();
        string m_text;
        bool m_active = true;
        int m_typedFrame = -1;

        public string text { get { Poll(); return m_text; } set { m_text = value; } }
        public bool active { get { Poll(); return m_active; } set { m_active = value; } }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType type, bool autocorrection, bool multiline, bool secure, bool alert, string placeholder)
        {
            // A phone shows one keyboard: a new one takes the place of any still open.
            foreach (TouchScreenKeyboard open in s_open) open.m_active = false;
            s_open.Clear();
            TouchScreenKeyboard k = new TouchScreenKeyboard { m_text = text };
            s_open.Add(k);
            return k;
        }

        /// <summary>The device's part: the next open keyboard gets this text and closes.</summary>
        public static void Type(string text) { s_typed.Enqueue(text); }

        /// <summary>Text typed while a GUI text field has the focus and no keyboard is open.</summary>
        internal static string TakeFieldText() { return s_typed.Count > 0 && s_open.Count == 0 ? s_typed.Dequeue() : null; }

        void Poll()
        {
            if (m_active && m_typedFrame >= 0 && Engine.FrameCount > m_typedFrame)
            {
                m_active = false;
                s_open.Remove(this);
            }
            if (!m_active || m_typedFrame >= 0 || s_typed.Count == 0 || s_open.Count == 0 || s_open[0] != this) return;
            m_text = s_typed.Dequeue();
            m_typedFrame = Engine.FrameCount;
        }
    }
}
