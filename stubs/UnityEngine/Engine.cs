// Stand-in for the Unity engine's services: Application (scenes by name, a blank screenshot), Time, Input (fed
// by the typed commands), Screen, Debug (standard output and the log callback), PlayerPrefs (a file beside the
// game), Resources (text files), WWW (a real HTTP POST), and the editor attributes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using LitJson;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        internal static LogCallback sLogCallback;
        public static string loadedLevelName { get; internal set; } = "";
        public static int loadedLevel { get; internal set; } = -1;
        public static bool isEditor { get { return false; } }
        public static string dataPath { get { return Player.DataPath; } }
        /// <summary>
        /// This is the same folder as dataPath here, where Unity gives persistentDataPath as a
        /// separate per-user folder the game can write to.
        /// </summary>
        public static string persistentDataPath { get { return Player.DataPath; } }
        public static string streamingAssetsPath { get { return Player.DataPath + "StreamingAssets"; } }
        /// <summary>
        /// This is a fixed string, where Unity reports the full version of the engine that is
        /// running.
        /// </summary>
        public static string unityVersion { get { return "4.6"; } }
        public static void LoadLevel(string name) { Player.PendingLevel = name; }
        public static void Quit() { Player.QuitRequested = true; Debug.Log("Application.Quit"); }
        /// <summary>
        /// Only logs the address, where Unity opens it in the system's browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
        public static void RegisterLogCallback(LogCallback cb) { sLogCallback = cb; }
        // There is no renderer to capture: the screenshot is a blank 1x1 image.
        public static void CaptureScreenshot(string path)
        {
            File.WriteAllBytes(path, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg=="));
        }
    }

    public static class Time
    {
        internal const float FrameStep = 1f / 30f;
        public static float timeScale { get; set; } = 1f;
        // inside FixedUpdate, the fixed step, as Unity gives it
        internal static bool sInFixedStep;
        /// <summary>
        /// Outside FixedUpdate every frame counts as exactly 1/30 s times timeScale, where Unity
        /// measures the real length of the last frame; at timeScale 0.5 this gives about 0.0167.
        /// </summary>
        public static float deltaTime { get { return sInFixedStep ? fixedDeltaTime : FrameStep * timeScale; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; internal set; }
        public static float realtimeSinceStartup { get; internal set; }
    }

    public enum KeyCode
    {
        Joystick1Button0 = 350, Joystick1Button1, Joystick1Button2, Joystick1Button3, Joystick1Button4, Joystick1Button5,
        Joystick1Button6, Joystick1Button7, Joystick1Button8, Joystick1Button9, Joystick1Button10, Joystick1Button11,
        Joystick1Button12, Joystick1Button13, Joystick1Button14, Joystick1Button15, Joystick1Button16, Joystick1Button17,
        Joystick1Button18, Joystick1Button19
    }

    // Keys by their Unity names ("Escape", "Mouse0", "A"), as the typed commands give them.
    public static class Input
    {
        static HashSet<string> sHeld = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static HashSet<string> sDown = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static HashSet<string> sUp = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static List<string> sPress = new List<string>(), sRelease = new List<string>();

        internal static void QueuePress(string k) { sPress.Add(k); }
        internal static void QueueRelease(string k) { sRelease.Add(k); }
        internal static void BeginFrame()
        {
            sDown.Clear(); sUp.Clear();
            foreach (string k in sPress) { sHeld.Add(k); sDown.Add(k); }
            foreach (string k in sRelease) { sHeld.Remove(k); sUp.Add(k); }
            sPress.Clear(); sRelease.Clear();
        }
        internal static bool Held(string k) { return sHeld.Contains(k); }
        internal static bool Down(string k) { return sDown.Contains(k); }
        internal static bool Up(string k) { return sUp.Contains(k); }

        /// <summary>
        /// Always 0, where Unity reads the named axis from the input settings, so code that moves
        /// by axes sees no input here.
        /// </summary>
        public static float GetAxis(string axis) { return 0f; }
        public static bool GetKey(KeyCode k) { return Held(k.ToString()); }
        public static bool GetMouseButtonDown(int button) { return Down("Mouse" + button); }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1280 by 720, where Unity reports the current window size.
        /// </summary>
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
        public static bool lockCursor { get; set; }
        public static bool showCursor { get; set; } = true;
    }

    public enum CursorMode { Auto, ForceSoftware }
    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode mode) { }
    }

    public static class Debug
    {
        static void Write(object msg, LogType type)
        {
            string s = msg == null ? "Null" : msg.ToString();
            Console.WriteLine(s);
            // The stack trace passed on is always empty, where Unity passes the trace of the
            // logging call.
            Application.sLogCallback?.Invoke(s, "", type);
        }
        public static void Log(object msg) { Write(msg, LogType.Log); }
        public static void LogError(object msg) { Write(msg, LogType.Error); }
        public static void LogWarning(object msg) { Write(msg, LogType.Warning); }
        internal static void LogException(Exception e) { Write(e.ToString(), LogType.Exception); }
        public static void DrawLine(Vector3 a, Vector3 b, Color c, float duration) { }
    }

    public class PlayerPrefsException : Exception
    {
        public PlayerPrefsException(string msg) : base(msg) { }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> sValues;
        static string FilePath { get { return Player.DataPath + "PlayerPrefs.txt"; } }
        static Dictionary<string, string> Values
        {
            get
            {
                if (sValues == null)
                    sValues = File.Exists(FilePath) ? JsonMapper.ToObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                return sValues;
            }
        }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static string GetString(string key) { string v; return Values.TryGetValue(key, out v) ? v : ""; }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static void DeleteKey(string key) { Values.Remove(key); }
        public static void Save() { File.WriteAllText(FilePath, JsonMapper.ToJson(Values)); }
        internal static IEnumerable<string> Keys { get { return Values.Keys.ToList(); } }
    }

    public class TextAsset : Object
    {
        public string text { get; internal set; }
    }

    public static class Resources
    {
        /// <summary>
        /// Reads a file below the data folder, by the path as given or with .txt added, and returns
        /// it only as a TextAsset; Unity loads any kind of asset from the Resources folders built
        /// into the game, by a path without extension.
        /// </summary>
        public static Object Load(string path)
        {
            string full = Path.IsPathRooted(path) ? path : Player.DataPath + path;
            foreach (string p in new[] { full, full + ".txt" })
                if (File.Exists(p)) return new TextAsset { name = Path.GetFileNameWithoutExtension(p), text = File.ReadAllText(p) };
            return null;
        }
    }

    public class WWWForm
    {
        internal List<KeyValuePair<string, string>> _fields = new List<KeyValuePair<string, string>>();
        public void AddField(string name, string value) { _fields.Add(new KeyValuePair<string, string>(name, value ?? "")); }
    }

    public class WWW
    {
        static readonly HttpClient sClient = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        static int sPending;
        // Requests still on their way; the player keeps to real time while there are any.
        internal static int Pending { get { return sPending; } }
        volatile bool _done;
        public string error { get; private set; }
        public string text { get; private set; } = "";
        public bool isDone { get { return _done; } }

        public WWW(string url, WWWForm form)
        {
            System.Threading.Interlocked.Increment(ref sPending);
            System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    HttpResponseMessage r = await sClient.PostAsync(url, new FormUrlEncodedContent(form._fields));
                    text = await r.Content.ReadAsStringAsync();
                    if (!r.IsSuccessStatusCode) error = ((int)r.StatusCode) + " " + r.ReasonPhrase;
                }
                catch (Exception e) { error = e.Message; }
                _done = true;
                System.Threading.Interlocked.Decrement(ref sPending);
            });
        }
    }

    public class WaitForSeconds
    {
        internal float _seconds, _until;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class MultilineAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public class AddComponentMenu : Attribute { public AddComponentMenu(string menu) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        internal Type type;
        public RequireComponent(Type t) { type = t; }
    }
}
