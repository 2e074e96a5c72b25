// Stand-in for Daikon Forge's event binding (the handlers the GUI editor binds): a source control's event by
// name, bound when the object wakes to a method of a target component by name. And dfInput, the typed commands
// that act through the controls: click NAME, type NAME TEXT, select NAME INDEX, show.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine;

public class dfEventBinding : MonoBehaviour
{
    public Component SourceComponent;
    public string SourceEvent = "Click";
    public Component TargetComponent;
    public string TargetMethod;

    void Awake()
    {
        if (SourceComponent == null || TargetComponent == null) return;
        EventInfo ev = SourceComponent.GetType().GetEvent(SourceEvent);
        MethodInfo target = TargetComponent.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public)
            .Where(m => m.Name == TargetMethod).OrderByDescending(m => m.GetParameters().Length).FirstOrDefault();
        if (ev == null || target == null) { Debug.LogError("dfEventBinding: cannot bind " + SourceEvent + " to " + TargetMethod); return; }
        // handler(args...) => target.Method(the leading args it takes)
        ParameterInfo[] evParams = ev.EventHandlerType.GetMethod("Invoke").GetParameters();
        ParameterExpression[] ps = evParams.Select(p => Expression.Parameter(p.ParameterType, p.Name)).ToArray();
        ParameterInfo[] tp = target.GetParameters();
        Expression[] args = tp.Select((p, i) => i < ps.Length && p.ParameterType.IsAssignableFrom(ps[i].Type)
            ? (Expression)ps[i] : Expression.Default(p.ParameterType)).ToArray();
        Expression call = Expression.Call(Expression.Constant(TargetComponent), target, args);
        ev.AddEventHandler(SourceComponent, Expression.Lambda(ev.EventHandlerType, call, ps).Compile());
    }
}

public static class dfInput
{
    public static void Register()
    {
        Player.Commands["click"] = Click;
        Player.Commands["type"] = Type;
        Player.Commands["select"] = Select;
        Player.Commands["show"] = arg => Show();
    }

    // Visible controls by screen, the screen made last first.
    static IEnumerable<IGrouping<Transform, dfControl>> Screens()
    {
        return UnityEngine.Object.FindObjectsOfType<dfControl>().Where(c => c.IsShown).GroupBy(c => c.transform.root).Reverse();
    }
    static IEnumerable<dfControl> Shown() { return Screens().SelectMany(g => g); }

    // What a mouse can reach: the top screen's controls, and a lower screen's where nothing of the screens above
    // covers them.
    static IEnumerable<dfControl> Reachable()
    {
        List<dfControl> above = new List<dfControl>();
        foreach (IGrouping<Transform, dfControl> screen in Screens())
        {
            foreach (dfControl c in screen.Where(c => !above.Any(a => a.Overlaps(c)))) yield return c;
            above.AddRange(screen);
        }
    }
    static T Named<T>(string name) where T : dfControl
    {
        T c = Reachable().OfType<T>().FirstOrDefault(x => x.name == name);
        if (c == null) Console.WriteLine(Shown().OfType<T>().Any(x => x.name == name) ? name + " can't be reached: a screen above covers it" : "no visible " + typeof(T).Name + " named " + name);
        return c;
    }

    public static void Click(string name)
    {
        dfControl c = Named<dfControl>(name);
        if (c == null) return;
        if (!c.IsEnabled || !c.IsInteractive) { Console.WriteLine(name + " is disabled"); return; }
        c.RaiseClick();
    }

    // Into a text box (then submitted), a slider (a number) or a multi-line box.
    public static void Type(string arg)
    {
        int sp = arg.IndexOf(' ');
        string name = sp < 0 ? arg : arg.Substring(0, sp), text = sp < 0 ? "" : arg.Substring(sp + 1);
        dfMultiTextBox multi = UnityEngine.Object.FindObjectsOfType<dfMultiTextBox>().FirstOrDefault(m => m.name == name);
        if (multi != null) { multi.text = text; return; }
        dfSlider slider = Reachable().OfType<dfSlider>().FirstOrDefault(x => x.name == name);
        float number;
        if (slider != null && float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number)) { slider.Value = number; return; }
        dfTextbox box = Named<dfTextbox>(name);
        if (box == null) return;
        box.Text = text;
        box.Focus();
        Player.Frame();
        box.Submit();
    }

    public static void Select(string arg)
    {
        string[] parts = arg.Split(' ');
        int index;
        if (parts.Length < 2 || !int.TryParse(parts[1], out index)) { Console.WriteLine("select NAME INDEX"); return; }
        dfControl c = Named<dfControl>(parts[0]);
        if (c is dfListbox lb) lb.SelectedIndex = index;
        else if (c is dfDropdown dd) dd.SelectedIndex = index;
        else if (c != null) Console.WriteLine(parts[0] + " is not a listbox or dropdown");
    }

    public static void Show()
    {
        Console.WriteLine("--- screen ---");
        foreach (dfControl c in Shown())
        {
            string text = c.ShownText;
            if (!string.IsNullOrEmpty(text) || c is dfButton) Console.WriteLine("  " + c.name + (string.IsNullOrEmpty(text) ? "" : ": " + text.Replace("\n", "\\n").Replace("\r", "")));
        }
        Console.WriteLine("--------------");
    }
}

// Stand-in for Daikon Forge's property binding (made in the GUI editor): copies a member of a source component to
// a member of a target every frame; a two-way binding also copies a change of the target back.
public class dfPropertyBinding : MonoBehaviour
{
    public Component SourceComponent;
    public string SourceMember;
    public Component TargetComponent;
    public string TargetMember = "Text";
    public bool TwoWay;
    object _last;

    static object Get(Component c, string member)
    {
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        FieldInfo f = c.GetType().GetField(member, all);
        return f != null ? f.GetValue(c) : c.GetType().GetProperty(member, all)?.GetValue(c);
    }
    static void Set(Component c, string member, object v)
    {
        const BindingFlags all = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        FieldInfo f = c.GetType().GetField(member, all);
        if (f != null) f.SetValue(c, v);
        else c.GetType().GetProperty(member, all)?.SetValue(c, v);
    }

    void LateUpdate()
    {
        if (SourceComponent == null || TargetComponent == null) return;
        object s = Get(SourceComponent, SourceMember), t = Get(TargetComponent, TargetMember);
        if (!Equals(s, _last)) { Set(TargetComponent, TargetMember, s); _last = s; }
        else if (TwoWay && !Equals(t, _last)) { Set(SourceComponent, SourceMember, t); _last = t; }
    }
}
