// Stand-in for NGUI's events and controls (EventDelegate, UIButton, UIEventListener, UIToggle, UIInput, UIPopupList, UISlider): see README.md.
// A click is the "OnClick" message that NGUI's UICamera sends to the touched object; typing sets
// UIInput.value and calls Submit().
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>A handler in a list of handlers (a button's onClick, a tween's onFinished, ...).</summary>
[Serializable]
public class EventDelegate
{
    public delegate void Callback();

    // A behaviour's method is also kept by name, so that Instantiate's copy calls the copy's method.
    [SerializeField] MonoBehaviour mTarget;
    [SerializeField] string mMethodName;
    [NonSerialized] Callback mCallback;

    EventDelegate() { }
    public EventDelegate(Callback call)
    {
        mCallback = call;
        if (call != null && call.Target is MonoBehaviour mb)
        {
            mTarget = mb;
            mMethodName = call.Method.Name;
        }
    }
    public EventDelegate(MonoBehaviour target, string methodName)
    {
        mTarget = target;
        mMethodName = methodName;
    }

    bool Matches(Callback call)
    {
        if (mCallback != null) return mCallback == call;
        return call.Target is MonoBehaviour mb && mb == mTarget && call.Method.Name == mMethodName;
    }

    /// <summary>Calls the handler; false if it has none or its behaviour was destroyed.</summary>
    public bool Execute()
    {
        if (!ReferenceEquals(mTarget, null) && mTarget == null) return false;
        if (mCallback == null && mTarget != null && !string.IsNullOrEmpty(mMethodName))
        {
            for (Type t = mTarget.GetType(); t != null && mCallback == null; t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null && m.ReturnType == typeof(void)) mCallback = (Callback)Delegate.CreateDelegate(typeof(Callback), mTarget, m);
            }
            if (mCallback == null) Debug.LogError("EventDelegate: " + mTarget.GetType().Name + " has no method " + mMethodName + "()");
        }
        if (mCallback == null) return false;
        mCallback();
        return true;
    }

    /// <summary>Adds the callback to the list unless it is there already.</summary>
    public static EventDelegate Add(List<EventDelegate> list, Callback callback)
    {
        if (list == null || callback == null) return null;
        foreach (EventDelegate d in list)
            if (d != null && d.Matches(callback)) return d;
        EventDelegate added = new EventDelegate(callback);
        list.Add(added);
        return added;
    }

    /// <summary>Makes the callback the list's only handler.</summary>
    internal static void Set(List<EventDelegate> list, Callback callback)
    {
        if (list == null) return;
        list.Clear();
        Add(list, callback);
    }

    /// <summary>Calls each handler of the list, in order.</summary>
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null) return;
        foreach (EventDelegate d in list.ToArray())
            if (d != null) d.Execute();
    }
}

public class UIButton : MonoBehaviour
{
    /// <summary>The button whose onClick is running.</summary>
    public static UIButton current;

    public List<EventDelegate> onClick = new List<EventDelegate>();

    [SerializeField] bool mIsEnabled = true;
    [SerializeField] string mNormalSprite;
    [SerializeField] bool mHasDefaultColor;
    [SerializeField] Color mDefaultColor = Color.white;

    /// <summary>Whether a click calls onClick; it follows the collider's enabled where the button has one.</summary>
    public bool isEnabled
    {
        get
        {
            if (!enabled) return false;
            Collider c = GetComponent<Collider>();
            return c != null ? c.enabled : mIsEnabled;
        }
        set
        {
            mIsEnabled = value;
            Collider c = GetComponent<Collider>();
            if (c != null) c.enabled = value;
        }
    }

    /// <summary>The sprite the button shows; setting it sets the button's UISprite.</summary>
    public string normalSprite
    {
        get
        {
            if (mNormalSprite != null) return mNormalSprite;
            UISprite sprite = GetComponent<UISprite>();
            return sprite != null ? sprite.spriteName : null;
        }
        set
        {
            mNormalSprite = value;
            UISprite sprite = GetComponent<UISprite>();
            if (sprite != null) sprite.spriteName = value;
        }
    }

    /// <summary>The colour the button shows; setting it sets the button's widget.</summary>
    public Color defaultColor
    {
        get
        {
            if (mHasDefaultColor) return mDefaultColor;
            UIWidget w = GetComponent<UIWidget>();
            return w != null ? w.color : Color.white;
        }
        set
        {
            mDefaultColor = value;
            mHasDefaultColor = true;
            UIWidget w = GetComponent<UIWidget>();
            if (w != null) w.color = value;
        }
    }

    void OnClick()
    {
        if (current != null || !isEnabled) return;
        current = this;
        try { EventDelegate.Execute(onClick); }
        finally { current = null; }
    }
}

/// <summary>Delegates for the messages that NGUI sends to a touched object.</summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);
    public delegate void VectorDelegate(GameObject go, Vector2 delta);

    [NonSerialized] public VoidDelegate onClick;
    [NonSerialized] public BoolDelegate onPress;
    [NonSerialized] public VectorDelegate onDrag;

    void OnClick() { if (onClick != null) onClick(gameObject); }
    void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
    void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }

    /// <summary>The object's listener, added if it has none.</summary>
    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        return listener != null ? listener : go.AddComponent<UIEventListener>();
    }
}

/// <summary>A checkbox: a click flips it.</summary>
public class UIToggle : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] bool mIsActive;

    public bool value { get { return mIsActive; } set { Set(value, true); } }

    /// <summary>Sets the state; onChange fires on a change when notify is set.</summary>
    public void Set(bool state, bool notify)
    {
        if (mIsActive == state) return;
        mIsActive = state;
        if (notify) EventDelegate.Execute(onChange);
    }

    void OnClick()
    {
        if (enabled) value = !value;
    }
}

/// <summary>A text field: its label shows the value, or defaultText while it is empty.</summary>
public class UIInput : MonoBehaviour
{
    public enum InputType { Standard, Password }
    public enum Validation { None, Integer }
    public enum KeyboardType { Default, NumberPad, PhonePad, EmailAddress }

    /// <summary>The input whose onChange or onSubmit is running.</summary>
    public static UIInput current;

    public UILabel label;
    public InputType inputType = InputType.Standard;
    public KeyboardType keyboardType = KeyboardType.Default;
    public Validation validation = Validation.None;
    /// <summary>Most characters the value keeps; 0 for no limit.</summary>
    public int characterLimit;
    public List<EventDelegate> onSubmit = new List<EventDelegate>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] string mValue = "";
    [SerializeField] string mDefaultText = "";
    bool mStarted;
    bool mSelected;

    /// <summary>The text; what is set is validated and cut to characterLimit, and a change fires onChange.</summary>
    public string value
    {
        get { return mValue; }
        set
        {
            string v = Validate(value ?? "");
            if (v == mValue) return;
            mValue = v;
            UpdateLabel();
            Fire(onChange);
        }
    }

    public string defaultText
    {
        get { return mDefaultText; }
        set
        {
            mDefaultText = value ?? "";
            UpdateLabel();
        }
    }

    public bool isSelected { get { return mSelected; } set { mSelected = value; } }

    /// <summary>Takes the label's own text as the default text if none was given.</summary>
    protected void Start()
    {
        if (mStarted) return;
        mStarted = true;
        if (string.IsNullOrEmpty(mDefaultText) && label != null && string.IsNullOrEmpty(mValue)) mDefaultText = label.text;
        UpdateLabel();
    }

    /// <summary>Sends the value: onSubmit fires.</summary>
    public void Submit()
    {
        Fire(onSubmit);
    }

    void Fire(List<EventDelegate> list)
    {
        UIInput previous = current;
        current = this;
        try { EventDelegate.Execute(list); }
        finally { current = previous; }
    }

    string Validate(string text)
    {
        if (validation == Validation.Integer)
        {
            System.Text.StringBuilder digits = new System.Text.StringBuilder();
            foreach (char c in text)
                if (c >= '0' && c <= '9' || c == '-' && digits.Length == 0) digits.Append(c);
            text = digits.ToString();
        }
        if (characterLimit > 0 && text.Length > characterLimit) text = text.Substring(0, characterLimit);
        return text;
    }

    void UpdateLabel()
    {
        if (label == null) return;
        if (mValue.Length == 0) label.text = mDefaultText;
        else label.text = inputType == InputType.Password ? new string('*', mValue.Length) : mValue;
    }
}

/// <summary>A drop-down list of items, each with its data; value is the chosen item.</summary>
public class UIPopupList : MonoBehaviour
{
    public List<string> items = new List<string>();
    public List<object> itemData = new List<object>();
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] string mSelectedItem;

    public string value
    {
        get { return mSelectedItem; }
        set
        {
            if (mSelectedItem == value) return;
            mSelectedItem = value;
            EventDelegate.Execute(onChange);
        }
    }

    /// <summary>The chosen item's data.</summary>
    public object data
    {
        get
        {
            int i = mSelectedItem == null ? -1 : items.IndexOf(mSelectedItem);
            return i >= 0 && i < itemData.Count ? itemData[i] : null;
        }
    }

    public void AddItem(string text, object data)
    {
        items.Add(text);
        itemData.Add(data);
    }

    public void Clear()
    {
        items.Clear();
        itemData.Clear();
    }
}

/// <summary>A slider from 0 to 1.</summary>
public class UISlider : MonoBehaviour
{
    public List<EventDelegate> onChange = new List<EventDelegate>();

    [SerializeField] float mValue = 1f;

    public float value
    {
        get { return mValue; }
        set
        {
            float v = Mathf.Clamp01(value);
            if (mValue == v) return;
            mValue = v;
            EventDelegate.Execute(onChange);
        }
    }
}
