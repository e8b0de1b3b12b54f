// Stand-in for the Unity engine's devices: Camera (projection for a fixed screen), Input (touches
// and the mouse from a queue the host or a test fills; a touch also moves the mouse, as on a phone;
// the tilt the host or a test sets),
// and audio (sources, clips and the listener hold their state; no sound).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public int cullingMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public TransparencySortMode transparencySortMode;
        public RenderTexture targetTexture;
        public Color backgroundColor;

        /// <summary>
        /// Read-only and taken from the screen size; in Unity aspect can also be assigned, and
        /// otherwise it follows the camera's pixel rect.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public static Camera main
        {
            get
            {
                foreach (Object o in Engine.FindOfType(typeof(Camera), false))
                {
                    Camera c = (Camera)o;
                    if (c.enabled && c.gameObject.tag == "MainCamera") return c;
                }
                return null;
            }
        }

        public static Camera mainCamera { get { return main; } }

        /// <summary>
        /// Draws nothing here; in Unity it renders the view at once.
        /// </summary>
        public void Render() { }

        Vector3 ToView(Vector3 world) { return MathHelp.Inverse(transform.rotation) * (world - transform.position); }

        Vector3 FromView(Vector3 view) { return transform.position + transform.rotation * view; }

        float HalfHeightAt(float z)
        {
            return orthographic ? orthographicSize : z * (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = ToView(position);
            float hh = HalfHeightAt(v.z);
            if (hh == 0f) hh = 1e-6f;
            float hw = hh * aspect;
            return new Vector3((v.x / hw + 1f) * 0.5f * Screen.width, (v.y / hh + 1f) * 0.5f * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float hh = HalfHeightAt(position.z);
            float hw = hh * aspect;
            float x = (position.x / Screen.width * 2f - 1f) * hw;
            float y = (position.y / Screen.height * 2f - 1f) * hh;
            return FromView(new Vector3(x, y, position.z));
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            if (orthographic) return new Ray(origin, transform.forward);
            Vector3 far = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane + 1f));
            return new Ray(origin, (far - origin).normalized);
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
        public int tapCount;
    }

    public static class Input
    {
        struct Step
        {
            public TouchPhase phase;
            public Vector2 position;
        }

        static readonly Queue<Step> s_queue = new Queue<Step>();
        static Touch s_touch;
        static bool s_touching;
        static bool s_down;
        static Vector3 s_acceleration;

        /// <summary>The device's part: a finger goes down, moves, and lifts, one step a frame.</summary>
        public static void Press(Vector2 screenPosition) { s_queue.Enqueue(new Step { phase = TouchPhase.Began, position = screenPosition }); }
        public static void Move(Vector2 screenPosition) { s_queue.Enqueue(new Step { phase = TouchPhase.Moved, position = screenPosition }); }
        public static void Release() { s_queue.Enqueue(new Step { phase = TouchPhase.Ended, position = s_touch.position }); }

        public static void Release(Vector2 screenPosition) { s_queue.Enqueue(new Step { phase = TouchPhase.Ended, position = screenPosition }); }

        /// <summary>A tap: down on one frame, up on the next.</summary>
        public static void Tap(Vector2 screenPosition)
        {
            Press(screenPosition);
            Release(screenPosition);
        }

        /// <summary>The device's part: the phone held at this tilt until the next call.</summary>
        public static void Tilt(Vector3 acceleration) { s_acceleration = acceleration; }

        internal static void Reset()
        {
            s_queue.Clear();
            s_touching = false;
            s_down = false;
            s_touch = new Touch();
            s_acceleration = Vector3.zero;
        }

        internal static void BeginFrame()
        {
            s_down = false;
            s_touch.deltaPosition = Vector2.zero;
            if (s_queue.Count == 0)
            {
                if (s_touching) s_touch.phase = TouchPhase.Stationary;
                return;
            }
            Step step = s_queue.Dequeue();
            if (step.phase == TouchPhase.Began)
            {
                s_touching = true;
                s_down = true;
                // tapCount is always 1 and fingerId always 0 here; Unity counts repeated taps and
                // numbers each finger.
                s_touch = new Touch { fingerId = 0, position = step.position, phase = TouchPhase.Began, tapCount = 1 };
                return;
            }
            if (!s_touching) return;
            s_touch.deltaPosition = step.position - s_touch.position;
            s_touch.position = step.position;
            s_touch.phase = step.phase;
        }

        internal static void EndFrame()
        {
            if (s_touching && s_touch.phase == TouchPhase.Ended) s_touching = false;
        }

        internal static bool Touching { get { return s_touching; } }
        internal static Touch Current { get { return s_touch; } }

        /// <summary>
        /// At most one touch here; Unity reports every finger.
        /// </summary>
        public static int touchCount { get { return s_touching ? 1 : 0; } }

        public static Touch GetTouch(int index)
        {
            if (!s_touching || index != 0) throw new ArgumentException("Index out of bounds.");
            return s_touch;
        }

        public static Vector3 mousePosition { get { return new Vector3(s_touch.position.x, s_touch.position.y, 0f); } }
        public static bool GetMouseButton(int button) { return button == 0 && s_touching; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && s_down; }
        public static Vector3 acceleration { get { return s_acceleration; } }
        /// <summary>
        /// Always 0 and false here, whatever the name; Unity reads the input manager's axes and
        /// keys.
        /// </summary>
        public static float GetAxis(string axisName) { return 0f; }
        public static bool GetKey(string name) { return false; }
    }

    public enum AudioSpeakerMode { Raw = 0, Stereo = 2 }

    public static class AudioSettings
    {
        public static AudioSpeakerMode speakerMode = AudioSpeakerMode.Stereo;
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Settable here, with a default of one second; in Unity length is read-only and comes from
        /// the sound data.
        /// </summary>
        public float length = 1f;
    }

    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        /// <summary>
        /// Both are only held here: a clip still ends on game time while paused, whereas Unity's
        /// listener sets the master volume and pauses all audio.
        /// </summary>
        public static bool pause;
    }

    public class AudioSource : Behaviour
    {
        bool m_playing;
        float m_endTime;
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float minDistance = 1f;

        /// <summary>A clip plays for its length in game time unless it loops.</summary>
        public bool isPlaying { get { return m_playing && clip != null && (loop || Time.time < m_endTime); } }

        public void Play()
        {
            m_playing = true;
            m_endTime = Time.time + (clip != null ? clip.length / Math.Max(0.01f, Math.Abs(pitch)) : 0f);
        }

        public void Stop() { m_playing = false; }
    }
}
