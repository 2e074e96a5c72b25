// Stand-in for the Unity player: the scenes registered by name, prefabs built as assets, the fixed-step frame
// loop (Start, FixedUpdate, Update, coroutines, LateUpdate, deferred destroys and level loads), and the typed
// commands read between frames in place of mouse and keyboard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Player
    {
        static Dictionary<string, Action> sScenes = new Dictionary<string, Action>();
        static List<string> sSceneOrder = new List<string>();
        static float sFixedAccum;
        internal static string PendingLevel;
        public static bool QuitRequested { get; internal set; }
        public static int FrameCount { get; private set; }
        public static string DataPath { get { return AppContext.BaseDirectory; } }
        // Commands added by other stand-ins (the GUI's click, type, select, show): name → handler of the rest of the line.
        public static Dictionary<string, Action<string>> Commands = new Dictionary<string, Action<string>>(StringComparer.OrdinalIgnoreCase);

        public static void RegisterScene(string name, Action build)
        {
            if (!sScenes.ContainsKey(name)) sSceneOrder.Add(name);
            sScenes[name] = build;
        }

        // Builds a prefab: an asset outside the scene, which only Instantiate brings to life.
        public static GameObject Prefab(string name, Action<GameObject> build)
        {
            World.BuildingAssets++;
            try { GameObject go = new GameObject(name); World.Prefabs.Add(go); build?.Invoke(go); return go; }
            finally { World.BuildingAssets--; }
        }

        // Clears everything, as a fresh start of the player.
        public static void Reset()
        {
            foreach (GameObject g in World.Live().ToList()) if (g.transform.parent == null) World.DestroyNow(g);
            World.Coroutines.Clear(); World.PendingDestroy.Clear();
            PendingLevel = null; QuitRequested = false; Time.timeScale = 1;
            Application.loadedLevelName = ""; Application.loadedLevel = -1;
        }

        public static void LoadLevelNow(string name)
        {
            PendingLevel = null;
            Action build;
            if (!sScenes.TryGetValue(name, out build)) { Debug.LogError("Level '" + name + "' is not registered"); return; }
            foreach (GameObject g in World.Live().ToList())
                if (g.transform.parent == null && !g._keepOnLoad) World.DestroyNow(g);
            World.Coroutines.RemoveAll(c => Object.IsNull(c._owner));
            World.Loading++;
            try { build(); }
            finally { World.Loading--; }
            Application.loadedLevelName = name;
            Application.loadedLevel = sSceneOrder.IndexOf(name);
            World.AwakenAll();
            foreach (MonoBehaviour mb in World.Behaviours())
                if (mb._awoken && mb.gameObject.activeInHierarchy) World.Send(mb, "OnLevelWasLoaded", Application.loadedLevel);
        }

        static bool Runs(MonoBehaviour mb) { return !mb._destroyed && mb._awoken && mb.enabled && mb.gameObject.activeInHierarchy; }

        public static void Frame()
        {
            if (WWW.Pending > 0) System.Threading.Thread.Sleep((int)(Time.FrameStep * 1000));
            FrameCount++;
            Input.BeginFrame();
            Time.time += Time.deltaTime;
            // realtimeSinceStartup advances by the fixed FrameStep on each frame in this stub, not
            // by wall-clock time as in Unity, so a slow frame still reports the same step.
            Time.realtimeSinceStartup += Time.FrameStep;
            foreach (MonoBehaviour mb in World.Behaviours())
                if (Runs(mb) && !mb._started) { mb._started = true; World.Send(mb, "Start", null); }
            sFixedAccum += Time.deltaTime;
            // This stub runs as many fixed steps as the accumulated time allows, with no cap;
            // Unity limits the catch-up by Time.maximumDeltaTime. For example, if deltaTime is 0.5
            // and fixedDeltaTime is 0.125, FixedUpdate is called four times in this frame.
            while (Time.fixedDeltaTime > 0 && sFixedAccum >= Time.fixedDeltaTime)
            {
                sFixedAccum -= Time.fixedDeltaTime;
                Time.sInFixedStep = true;
                foreach (MonoBehaviour mb in World.Behaviours()) if (Runs(mb) && mb._started) World.Send(mb, "FixedUpdate", null);
                Time.sInFixedStep = false;
            }
            foreach (MonoBehaviour mb in World.Behaviours()) if (Runs(mb) && mb._started) World.Send(mb, "Update", null);
            World.StepCoroutines();
            foreach (MonoBehaviour mb in World.Behaviours()) if (Runs(mb) && mb._started) World.Send(mb, "LateUpdate", null);
            World.FlushDestroyed();
            if (PendingLevel != null) LoadLevelNow(PendingLevel);
        }

        public static void RunFrames(float seconds)
        {
            int n = Math.Max(1, (int)Math.Round(seconds / Time.FrameStep));
            for (int i = 0; i < n && !QuitRequested; i++) Frame();
        }

        // Runs one typed command; false when it asks to quit.
        public static bool Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return true;
            Console.WriteLine("> " + line);
            int sp = line.IndexOf(' ');
            string cmd = sp < 0 ? line : line.Substring(0, sp), arg = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            switch (cmd.ToLowerInvariant())
            {
                case "quit": return false;
                case "wait":
                    float s;
                    RunFrames(float.TryParse(arg, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out s) ? s : 0);
                    return true;
                case "key": Input.QueuePress(arg); Frame(); Input.QueueRelease(arg); Frame(); return true;
                case "hold": Input.QueuePress(arg); Frame(); return true;
                case "release": Input.QueueRelease(arg); Frame(); return true;
                case "lookat": LookAt(arg); Frame(); return true;
            }
            Action<string> handler;
            if (Commands.TryGetValue(cmd, out handler)) { handler(arg); Frame(); }
            else Console.WriteLine("unknown command: " + cmd);
            return true;
        }

        static void LookAt(string name)
        {
            GameObject target = World.Live().FirstOrDefault(g => g.name == name && g.activeInHierarchy);
            GameObject cam = GameObject.FindGameObjectWithTag("MainCamera");
            if (target == null || cam == null) { Console.WriteLine("lookat: no " + (target == null ? "object " + name : "main camera")); return; }
            Collider col = target.GetComponent<Collider>();
            Vector3 pos = col != null ? col.bounds.center : target.transform.position;
            cam.transform.rotation = Quaternion.LookRotation(pos - cam.transform.position);
            // the view controller above the camera, if any, turns the view the same way
            for (Transform t = cam.transform; t != null; t = t.parent) t.gameObject.SendMessage("LookAt", pos, SendMessageOptions.DontRequireReceiver);
        }

        // The player loop: typed commands between frames until quit or the end of input.
        public static void Run(TextReader input)
        {
            string line;
            while (!QuitRequested && (line = input.ReadLine()) != null)
                if (!Execute(line)) { QuitRequested = true; break; }
            Frame();
            Reset(); // quitting destroys every object, as the Unity player does
            PlayerPrefs.Save();
        }
    }
}
