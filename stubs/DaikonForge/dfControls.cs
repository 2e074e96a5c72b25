// Stand-in for the Daikon Forge GUI: the df* controls as components holding their text, visibility, flags,
// opacity, position and size, and the listbox, dropdown, checkbox, slider and textbox values with their change
// events (raised only on a change, values clamped). Nothing is drawn; the typed commands click, type, select and
// show act on the controls (dfInput).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public delegate void MouseEventHandler(dfControl control, dfMouseEventArgs mouseEvent);
public delegate void FocusEventHandler(dfControl control, dfFocusEventArgs args);
public delegate void PropertyChangedEventHandler<T>(dfControl control, T value);

public class dfMouseEventArgs { public dfControl Source; }
public class dfFocusEventArgs { public dfControl GotFocus; }
public class dfFontBase : UnityEngine.Object { }

public class dfControl : MonoBehaviour
{
    internal static dfControl sFocused;
    [SerializeField] bool _isVisible = true, _isEnabled = true, _isInteractive = true;
    [SerializeField] byte _opacity = 255;
    [SerializeField] Vector3 _relativePosition;
    [SerializeField] Vector2 _size = new Vector2(100, 25);

    public event MouseEventHandler Click;
    public event FocusEventHandler EnterFocus;

    public bool IsVisible { get { return _isVisible; } set { _isVisible = value; } }
    public bool IsEnabled { get { return _isEnabled; } set { _isEnabled = value; } }
    public bool IsInteractive { get { return _isInteractive; } set { _isInteractive = value; } }
    public float Opacity { get { return _opacity / 255f; } set { _opacity = (byte)(Mathf.Clamp01(value) * 255); } }
    public Vector3 RelativePosition { get { return _relativePosition; } set { _relativePosition = value; } }
    public Vector3 Position { get { return new Vector3(_relativePosition.x, -_relativePosition.y, _relativePosition.z); } set { _relativePosition = new Vector3(value.x, -value.y, value.z); } }
    public Vector2 Size { get { return _size; } set { _size = value; } }
    public float Width { get { return _size.x; } set { _size.x = value; } }
    public float Height { get { return _size.y; } set { _size.y = value; } }

    public void Show() { IsVisible = true; }
    public void Hide() { IsVisible = false; }
    /// <summary>
    /// Does nothing in this stub; in Daikon Forge, Invalidate marks the control so it is rendered
    /// again.
    /// </summary>
    public void Invalidate() { }
    /// <summary>
    /// BringToFront and SendToBack do nothing here, unlike Daikon Forge, where they move the
    /// control to the top or bottom of its parent's z-order.
    /// </summary>
    public void BringToFront() { }
    public void SendToBack() { }

    public void Focus()
    {
        sFocused = this;
        EnterFocus?.Invoke(this, new dfFocusEventArgs { GotFocus = this });
    }
    public void Unfocus() { if (sFocused == this) sFocused = null; }

    public dfControl Find(string name)
    {
        if (gameObject.name == name) return this;
        foreach (GameObject g in gameObject.GetComponentsInChildren<Transform>().Select(t => t.gameObject))
            if (g.name == name && g.GetComponent<dfControl>() != null) return g.GetComponent<dfControl>();
        return null;
    }

    public dfControl AddPrefab(GameObject prefab)
    {
        GameObject go = (GameObject)Instantiate(prefab);
        go.transform.SetParent(transform, false);
        return go.GetComponent<dfControl>();
    }

    // Visible on screen: this and every control above it are visible, its object is active, and no GUI manager
    // above it is disabled.
    internal bool IsShown
    {
        get
        {
            if (!gameObject.activeInHierarchy) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                dfControl c = t.GetComponent<dfControl>();
                if (c != null && (!c.IsVisible || c.Opacity <= 0)) return false;
                dfGUIManager manager = t.GetComponent<dfGUIManager>();
                if (manager != null && !manager.enabled) return false;
            }
            return true;
        }
    }

    // Its place on screen: its own offset and those of the controls above it, and its size.
    Vector3 ScreenPosition
    {
        get
        {
            Vector3 p = Vector3.zero;
            for (Transform t = transform; t != null; t = t.parent)
            {
                dfControl c = t.GetComponent<dfControl>();
                if (c != null) p += c.RelativePosition;
            }
            return p;
        }
    }
    internal bool Overlaps(dfControl other)
    {
        Vector3 a = ScreenPosition, b = other.ScreenPosition;
        return a.x < b.x + other.Width && b.x < a.x + Width && a.y < b.y + other.Height && b.y < a.y + Height;
    }

    internal virtual void RaiseClick() { Click?.Invoke(this, new dfMouseEventArgs { Source = this }); }
    internal virtual string ShownText { get { return null; } }
}

public class dfInteractiveBase : dfControl { }

public class dfButton : dfInteractiveBase
{
    public string Text = "";
    public dfFontBase Font;
    public void UpdateFontInfo() { }
    internal override string ShownText { get { return Text; } }
}

public class dfLabel : dfControl
{
    public string Text = "";
    public dfFontBase Font;
    public bool ProcessMarkup;
    public void UpdateFontInfo() { }
    internal override string ShownText { get { return Text; } }
}

public class dfRichTextLabel : dfControl
{
    [SerializeField] string _text = "";
    public int FontSize = 16;
    // grows with its lines when set
    public bool AutoHeight;
    public string Text
    {
        get { return _text; }
        set { _text = value ?? ""; if (AutoHeight) Height = (_text.Split('\n').Length) * FontSize; }
    }
    internal override string ShownText { get { return _text; } }
}

public class dfPanel : dfControl { public Color32 BackgroundColor; }
public class dfSprite : dfControl { }
public class dfTextureSprite : dfControl { public Texture Texture; }

public class dfScrollPanel : dfControl
{
    [SerializeField] Vector2 _scroll;
    // Clamped to the content below it and rounded to whole pixels.
    public Vector2 ScrollPosition
    {
        get { return _scroll; }
        set
        {
            float maxX = 0, maxY = 0;
            foreach (Transform t in transform)
            {
                dfControl c = t.GetComponent<dfControl>();
                if (c == null) continue;
                maxX = Math.Max(maxX, c.RelativePosition.x + c.Width);
                maxY = Math.Max(maxY, c.RelativePosition.y + c.Height);
            }
            _scroll = new Vector2((float)Math.Round(Mathf.Clamp(value.x, 0, Math.Max(0, maxX - Width))), (float)Math.Round(Mathf.Clamp(value.y, 0, Math.Max(0, maxY - Height))));
        }
    }
}

public class dfCheckbox : dfControl
{
    [SerializeField] bool _checked;
    public event PropertyChangedEventHandler<bool> CheckChanged;
    public bool IsChecked
    {
        get { return _checked; }
        set { if (_checked == value) return; _checked = value; CheckChanged?.Invoke(this, value); }
    }
    internal override string ShownText { get { return _checked ? "[x]" : "[ ]"; } }
    // a click toggles it
    internal override void RaiseClick() { base.RaiseClick(); IsChecked = !IsChecked; }
}

public class dfSlider : dfControl
{
    [SerializeField] float _value;
    public float MinValue = 0, MaxValue = 100, StepSize = 1;
    public dfControl Thumb;
    public event PropertyChangedEventHandler<float> ValueChanged;
    public float Value
    {
        get { return _value; }
        set
        {
            float v = Mathf.Clamp(value, MinValue, MaxValue);
            if (StepSize > 0) v = Mathf.Clamp((float)Math.Round(v / StepSize) * StepSize, MinValue, MaxValue);
            if (v == _value) return;
            _value = v; ValueChanged?.Invoke(this, v);
        }
    }
    internal override string ShownText { get { return _value.ToString(System.Globalization.CultureInfo.InvariantCulture); } }
}

public class dfTextbox : dfInteractiveBase
{
    [SerializeField] string _text = "";
    public int MaxLength = 100;
    public event PropertyChangedEventHandler<string> TextChanged;
    public event PropertyChangedEventHandler<string> TextSubmitted;
    internal void Submit() { TextSubmitted?.Invoke(this, _text); }
    public string Text
    {
        get { return _text; }
        set
        {
            string v = (value ?? "").Replace("\t", " ");
            if (v.Length > MaxLength) v = v.Substring(0, MaxLength);
            if (v == _text) return;
            _text = v; TextChanged?.Invoke(this, v);
        }
    }
    internal override string ShownText { get { return _text; } }
}

// Rows and a selection clamped to [-1, rows-1], raising SelectedIndexChanged only on a change.
public class dfListbox : dfInteractiveBase
{
    [SerializeField] string[] _items = new string[0];
    [SerializeField] int _selected = -1;
    public float ScrollPosition;
    public event PropertyChangedEventHandler<int> SelectedIndexChanged;
    public string[] Items { get { return _items; } set { _items = value ?? new string[0]; ScrollPosition = 0; if (_selected >= _items.Length) SelectedIndex = _items.Length - 1; } }
    public void AddItem(string item) { _items = _items.Concat(new[] { item }).ToArray(); }
    public int SelectedIndex
    {
        get { return _selected; }
        set { int v = Math.Max(-1, Math.Min(value, _items.Length - 1)); if (v == _selected) return; _selected = v; SelectedIndexChanged?.Invoke(this, v); }
    }
    internal override string ShownText { get { return string.Join(" | ", _items.Select((s, i) => (i == _selected ? "*" : "") + s)); } }
}

public class dfDropdown : dfInteractiveBase
{
    [SerializeField] string[] _items = new string[0];
    [SerializeField] int _selected = -1;
    public event PropertyChangedEventHandler<int> SelectedIndexChanged;
    public string[] Items { get { return _items; } set { _items = value ?? new string[0]; } }
    public int SelectedIndex
    {
        get { return _selected; }
        set { int v = Math.Max(-1, Math.Min(value, _items.Length - 1)); if (v == _selected) return; _selected = v; SelectedIndexChanged?.Invoke(this, v); }
    }
    internal override string ShownText { get { return string.Join(" | ", _items.Select((s, i) => (i == _selected ? "*" : "") + s)); } }
}

// Not one of the library's own controls: a multi-line text box whose text the game reads.
public class dfMultiTextBox : MonoBehaviour
{
    public string text = "";
}

public class dfGUIManager : MonoBehaviour
{
    public dfControl AddPrefab(GameObject prefab)
    {
        GameObject go = (GameObject)Instantiate(prefab);
        go.transform.SetParent(transform, false);
        return go.GetComponent<dfControl>();
    }
    /// <summary>
    /// Does nothing in this stub, whereas Daikon Forge's dfGUIManager rebuilds its rendering after
    /// Invalidate.
    /// </summary>
    public void Invalidate() { }
}
