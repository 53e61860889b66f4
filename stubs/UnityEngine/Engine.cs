// Stand-in für die Unity-Engine (kein Unity-Code): Zeit, Eingabe, Log, Anwendung, Bildschirm,
// dazu StandIn mit dem Frame-Schritt, der Eingabe-Einspeisung und dem Reset (nur im Stand-in).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }

    /// <summary>
    /// Only None, Escape and Space exist here, so any other key name fails Enum.Parse; Unity's
    /// KeyCode covers every key.
    /// </summary>
    public enum KeyCode { None = 0, Escape = 27, Space = 32 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position, deltaPosition;
        public TouchPhase phase;
    }

    public static class Input
    {
        internal static Vector2 mouse, lastMouse, mouseDelta;
        internal static readonly bool[] buttons = new bool[3], lastButtons = new bool[3], down = new bool[3], up = new bool[3];
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), lastKeys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        internal static readonly Dictionary<int, Vector2> fingers = new Dictionary<int, Vector2>(), lastFingers = new Dictionary<int, Vector2>();
        internal static Touch[] touches = new Touch[0];

        public static Vector3 mousePosition => mouse;
        public static bool GetMouseButton(int button) => lastButtons[button];
        public static bool GetMouseButtonDown(int button) => down[button];
        public static bool GetMouseButtonUp(int button) => up[button];
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool anyKeyDown => keysDown.Count > 0 || down.Any(d => d);
        /// <summary>
        /// Any other axis name gives 0 here; Unity reads the axis from its input settings and
        /// throws for a name that is not defined.
        /// </summary>
        public static float GetAxisRaw(string axisName) => axisName == "Mouse X" ? mouseDelta.x : axisName == "Mouse Y" ? mouseDelta.y : 0f;
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];

        // Down/Up gelten genau für den Frame, in dem sich der Zustand geändert hat. Wie im Player
        // (simulateMouseWithTouches ist dort an) führt ein Finger die Maus und hält die linke Taste.
        internal static void BeginFrame()
        {
            bool touched = fingers.Count > 0;
            if (touched) mouse = fingers.Values.First();
            for (int i = 0; i < 3; i++)
            {
                bool held = buttons[i] || (i == 0 && touched);
                down[i] = held && !lastButtons[i]; up[i] = !held && lastButtons[i]; lastButtons[i] = held;
            }
            keysDown.Clear();
            keysDown.UnionWith(keys.Except(lastKeys));
            lastKeys.Clear(); lastKeys.UnionWith(keys);
            mouseDelta = mouse - lastMouse; lastMouse = mouse;
            var list = new List<Touch>();
            foreach (var f in fingers)
            {
                bool known = lastFingers.TryGetValue(f.Key, out var last);
                Vector2 delta = known ? f.Value - last : Vector2.zero;
                list.Add(new Touch { fingerId = f.Key, position = f.Value, deltaPosition = delta,
                    phase = !known ? TouchPhase.Began : delta.magnitude > 0f ? TouchPhase.Moved : TouchPhase.Stationary });
            }
            foreach (var f in lastFingers.Where(f => !fingers.ContainsKey(f.Key)))
                list.Add(new Touch { fingerId = f.Key, position = f.Value, phase = TouchPhase.Ended });
            touches = list.ToArray();
            lastFingers.Clear();
            foreach (var f in fingers) lastFingers[f.Key] = f.Value;
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message, Object context = null) => Write(message, LogType.Log);
        public static void LogWarning(object message, Object context = null) => Write(message, LogType.Warning);
        public static void LogError(object message, Object context = null) => Write(message, LogType.Error);
        public static void LogException(Exception exception) => Write(exception, LogType.Exception);

        static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            Console.WriteLine(type == LogType.Log ? text : $"[{type}] {text}");
            Application.RaiseLog(text, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static event Action quitting;
        public static bool isPlaying => true;
        /// <summary>
        /// This value is only stored and nothing here limits the frame rate by it, as Unity's
        /// player does.
        /// </summary>
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// This invokes quitting at once and the process keeps running; in a Unity player, Quit
        /// also shuts the application down.
        /// </summary>
        public static void Quit() => quitting?.Invoke();
        /// <summary>
        /// The stack trace argument is always empty here, while Unity can pass the trace of the
        /// logging call.
        /// </summary>
        internal static void RaiseLog(string text, LogType type) => logMessageReceived?.Invoke(text, "", type);
    }

    public enum ScreenOrientation { Portrait = 1, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }
    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; private set; } = FullScreenMode.FullScreenWindow;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            Screen.width = width; Screen.height = height; fullScreenMode = fullscreenMode;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    // Zeichnet nichts (nur der Editor zeigt Gizmos); die Farbe bleibt erhalten.
    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    /// <summary>Nur im Stand-in: der Teil des Players, den sonst Unity übernimmt.</summary>
    public static class StandIn
    {
        /// <summary>Ein Frame: Start, FixedUpdate, Update, Coroutinen, LateUpdate, OnPreCull.</summary>
        public static void Step(float deltaTime = 1f / 60f)
        {
            Time.frameCount++;
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.unscaledTime += deltaTime;
            Input.BeginFrame();
            foreach (var b in Lifecycle.behaviours.ToList())
                if (b.isActiveAndEnabled && !b.started) { b.started = true; Lifecycle.Call(b, "Start"); }
            // FixedUpdate runs exactly once per Step whatever deltaTime is; Unity runs it zero or
            // more times per frame according to fixedDeltaTime.
            Lifecycle.Each("FixedUpdate");
            Lifecycle.fixedSteps++;
            Lifecycle.ResumeCoroutines(true);
            Lifecycle.Each("Update");
            Lifecycle.ResumeCoroutines(false);
            Lifecycle.Each("LateUpdate");
            foreach (var cam in Object.FindObjectsOfType<Camera>().Where(c => c.enabled))
                Lifecycle.Each("OnPreCull", b => b.gameObject == cam.gameObject);
        }

        public static void SetMouse(Vector2 position) => Input.mouse = position;
        public static void SetMouseButton(int button, bool pressed) => Input.buttons[button] = pressed;
        public static void SetKey(KeyCode key, bool pressed) { if (pressed) Input.keys.Add(key); else Input.keys.Remove(key); }

        /// <summary>Finger auf den Bildschirm setzen oder bewegen; null hebt ihn ab.</summary>
        public static void SetTouch(int fingerId, Vector2? position)
        {
            if (position.HasValue) Input.fingers[fingerId] = position.Value; else Input.fingers.Remove(fingerId);
        }

        /// <summary>Fokus der Anwendung: OnApplicationFocus an alle aktiven Skripte.</summary>
        public static void SetFocus(bool hasFocus) => Lifecycle.Each("OnApplicationFocus", null, hasFocus);

        /// <summary>Zerstört alle Objekte und leert die Eingabe; frameCount zählt weiter.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.all.Where(g => g.transform.parent == null).ToList()) Object.Destroy(go);
            Lifecycle.coroutines.Clear();
            Physics.ignored.Clear();
            Input.keys.Clear(); Input.fingers.Clear();
            Array.Clear(Input.buttons, 0, 3);
            Step();
        }
    }
}
