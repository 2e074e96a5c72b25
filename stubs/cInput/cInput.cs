// Stand-in for the cInput asset: a registry of named actions bound to key names and of axes made of two
// actions, queried by action name against the engine stand-in's keyboard (fed by the typed commands);
// its key binding window, driven by the typed command "rebind", with the new keys kept in PlayerPrefs;
// cGUI's settings are plain values.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class cInput : MonoBehaviour
{
    class Binding { public string Action, Primary, Secondary; }
    class Axis { public string Name, Negative, Positive; }
    static List<Binding> sKeys = new List<Binding>();
    static List<Binding> sDefaults = new List<Binding>();
    static List<Axis> sAxes = new List<Axis>();

    public static int length { get { return sKeys.Count; } }

    const string SavedPrefix = "cInput.";
    static bool sMenuShown;

    public static void Init() { Player.Commands["rebind"] = Rebind; }

    // The key binding window: it lists each action with its keys. While it is open, "rebind ACTION KEY" gives
    // the action its new key and "rebind close" closes it.
    public static void ShowMenu(bool show)
    {
        sMenuShown = show;
        if (!show) return;
        Debug.Log("cInput key bindings:");
        foreach (Binding b in sKeys) Debug.Log("  " + b.Action + ": " + b.Primary + " / " + b.Secondary);
    }

    public static void SetKey(string action, string primary) { SetKey(action, primary, "None"); }
    public static void SetKey(string action, string primary, string secondary)
    {
        Binding b = Find(action);
        if (b == null) { sKeys.Add(b = new Binding { Action = action }); sDefaults.Add(new Binding { Action = action, Primary = primary, Secondary = secondary }); }
        b.Primary = primary; b.Secondary = secondary;
        string saved = PlayerPrefs.GetString(SavedPrefix + action);
        if (saved.Length > 0) { string[] keys = saved.Split('|'); b.Primary = keys[0]; b.Secondary = keys[1]; }
    }

    static void Rebind(string arg)
    {
        if (!sMenuShown) { Debug.Log("rebind: the key binding window is not open"); return; }
        if (arg == "close") { ShowMenu(false); return; }
        int sp = arg.IndexOf(' ');
        Binding b = sp < 0 ? null : Find(arg.Substring(0, sp));
        if (b == null) { Debug.Log("rebind ACTION KEY"); return; }
        b.Primary = arg.Substring(sp + 1);
        PlayerPrefs.SetString(SavedPrefix + b.Action, b.Primary + "|" + b.Secondary);
        Debug.Log("  " + b.Action + ": " + b.Primary + " / " + b.Secondary);
    }

    public static int SetAxis(string name, string negative, string positive, float sensitivity, float gravity, float deadzone)
    {
        sAxes.RemoveAll(a => a.Name == name);
        sAxes.Add(new Axis { Name = name, Negative = negative, Positive = positive });
        return sAxes.Count - 1;
    }

    public static void ResetInputs()
    {
        foreach (Binding d in sDefaults) { Binding b = Find(d.Action); b.Primary = d.Primary; b.Secondary = d.Secondary; PlayerPrefs.DeleteKey(SavedPrefix + d.Action); }
    }

    static Binding Find(string action) { return sKeys.FirstOrDefault(k => k.Action == action); }
    static bool Any(string action, System.Func<string, bool> test)
    {
        Binding b = Find(action);
        return b != null && ((b.Primary != "None" && test(b.Primary)) || (b.Secondary != "None" && test(b.Secondary)));
    }

    public static bool GetKey(string action) { return Any(action, Input.Held); }
    public static bool GetKeyDown(string action) { return Any(action, Input.Down); }
    public static bool GetKeyUp(string action) { return Any(action, Input.Up); }
    public static bool GetButton(string action) { return GetKey(action); }
    public static bool GetButtonDown(string action) { return GetKeyDown(action); }
    public static bool GetButtonUp(string action) { return GetKeyUp(action); }

    public static float GetAxis(string name)
    {
        Axis a = sAxes.FirstOrDefault(x => x.Name == name);
        if (a == null) return 0f;
        return (GetKey(a.Positive) ? 1f : 0f) - (GetKey(a.Negative) ? 1f : 0f);
    }

    // (action, 0) the action's name, 1 its primary key, 2 its secondary key
    public static string GetText(string action, int which) { return Text(Find(action), which); }
    public static string GetText(int index, int which) { return Text(index >= 0 && index < sKeys.Count ? sKeys[index] : null, which); }
    static string Text(Binding b, int which)
    {
        if (b == null) return "None";
        return which == 0 ? b.Action : which == 1 ? b.Primary : b.Secondary;
    }
}

public static class cGUI
{
    public static Color bgColor;
    public static GUISkin cSkin;
    public static Vector2 windowMaxSize;
}
