// Stand-in for NGUI's widgets (UIRect, UIWidget, UISprite, UITexture, UILabel, UIPanel, UIRoot): see README.md.
// Nothing is drawn: a widget keeps its text, sprite name, size, colour and pivot; anchors are kept
// as values and UpdateAnchors places the widget from them.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>What widgets and panels share: alpha, the anchors and the UIRoot above.</summary>
public abstract class UIRect : MonoBehaviour
{
    [Serializable]
    public class AnchorPoint
    {
        public Transform target;
        public float relative;
        public int absolute;
        [NonSerialized] internal UIRect rect;

        public AnchorPoint() { }
        public AnchorPoint(float relative) { this.relative = relative; }

        public void Set(Transform target, float relative, float absolute)
        {
            this.target = target;
            this.relative = relative;
            rect = null;
            this.absolute = Mathf.FloorToInt(absolute + 0.5f);
        }
    }

    public AnchorPoint leftAnchor = new AnchorPoint(0f);
    public AnchorPoint rightAnchor = new AnchorPoint(1f);
    public AnchorPoint bottomAnchor = new AnchorPoint(0f);
    public AnchorPoint topAnchor = new AnchorPoint(1f);

    public abstract float alpha { get; set; }

    public UIRoot root { get { return GetComponentInParent<UIRoot>(); } }

    /// <summary>The rect's corners in world space: bottom-left, top-left, top-right, bottom-right.</summary>
    internal abstract Vector3[] WorldCorners();

    /// <summary>Anchors all four sides to t where they are now (null removes the anchors).</summary>
    public void SetAnchor(Transform t)
    {
        leftAnchor.Set(t, 0f, 0f);
        rightAnchor.Set(t, 1f, 0f);
        bottomAnchor.Set(t, 0f, 0f);
        topAnchor.Set(t, 1f, 0f);
        ResetAnchors();
        if (t == null) return;
        Transform parent = transform.parent;
        Vector3[] mine = WorldCorners();
        Vector3 min = ToParent(parent, mine[0]), max = ToParent(parent, mine[2]);
        leftAnchor.absolute = Mathf.RoundToInt(min.x - Side(leftAnchor, parent, true));
        rightAnchor.absolute = Mathf.RoundToInt(max.x - Side(rightAnchor, parent, true));
        bottomAnchor.absolute = Mathf.RoundToInt(min.y - Side(bottomAnchor, parent, false));
        topAnchor.absolute = Mathf.RoundToInt(max.y - Side(topAnchor, parent, false));
    }

    /// <summary>Finds again the rects (widget or panel) that the anchors' targets carry.</summary>
    public void ResetAnchors()
    {
        foreach (AnchorPoint a in Anchors()) a.rect = a.target != null ? a.target.GetComponent<UIRect>() : null;
    }

    /// <summary>Places the rect from its anchors.</summary>
    public void UpdateAnchors()
    {
        Transform parent = transform.parent;
        bool horizontal = leftAnchor.target != null && rightAnchor.target != null;
        bool vertical = bottomAnchor.target != null && topAnchor.target != null;
        if (!horizontal && !vertical) return;
        float left = 0f, right = 0f, bottom = 0f, top = 0f;
        if (horizontal)
        {
            left = Side(leftAnchor, parent, true);
            right = Side(rightAnchor, parent, true);
        }
        if (vertical)
        {
            bottom = Side(bottomAnchor, parent, false);
            top = Side(topAnchor, parent, false);
        }
        OnAnchor(horizontal, vertical, left, right, bottom, top);
    }

    /// <summary>Brings the rect up to date with its anchors; it also runs each frame.</summary>
    public void Update() { UpdateAnchors(); }

    /// <summary>Takes the sides that the anchors give, in the parent's space.</summary>
    internal virtual void OnAnchor(bool horizontal, bool vertical, float left, float right, float bottom, float top) { }

    AnchorPoint[] Anchors() { return new[] { leftAnchor, rightAnchor, bottomAnchor, topAnchor }; }

    /// <summary>An anchor's side in the parent's space: the point `relative` across its target, plus `absolute`.</summary>
    static float Side(AnchorPoint a, Transform parent, bool horizontal)
    {
        if (a.rect == null && a.target != null) a.rect = a.target.GetComponent<UIRect>();
        Vector3 min, max;
        if (a.rect != null)
        {
            Vector3[] corners = a.rect.WorldCorners();
            min = ToParent(parent, corners[0]);
            max = ToParent(parent, corners[2]);
        }
        else min = max = ToParent(parent, a.target.position);
        float from = horizontal ? min.x : min.y, to = horizontal ? max.x : max.y;
        return from + (to - from) * a.relative + a.absolute;
    }

    static Vector3 ToParent(Transform parent, Vector3 world) { return parent == null ? world : parent.InverseTransformPoint(world); }
}

public class UIWidget : UIRect
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public delegate void OnDimensionsChanged();

    [SerializeField] Color mColor = Color.white;
    [SerializeField] Pivot mPivot = Pivot.Center;
    [SerializeField] int mWidth = 100;
    [SerializeField] int mHeight = 100;

    /// <summary>Called when the width or height changes.</summary>
    [NonSerialized] public OnDimensionsChanged onChange;

    public Color color { get { return mColor; } set { mColor = value; } }
    public override float alpha { get { return mColor.a; } set { mColor.a = Mathf.Clamp01(value); } }
    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }

    public int width
    {
        get { return mWidth; }
        set { SetSize(Mathf.Max(0, value), mHeight); }
    }
    public int height
    {
        get { return mHeight; }
        set { SetSize(mWidth, Mathf.Max(0, value)); }
    }
    public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

    /// <summary>Whether it would be seen: active, enabled and not transparent.</summary>
    public bool isVisible { get { return isActiveAndEnabled && mColor.a > 0.001f; } }

    void SetSize(int w, int h)
    {
        if (w == mWidth && h == mHeight) return;
        mWidth = w;
        mHeight = h;
        if (onChange != null) onChange();
    }

    /// <summary>Snaps the widget to whole pixels (its size stays: no art is loaded to measure).</summary>
    public virtual void MakePixelPerfect()
    {
        Vector3 p = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), Mathf.Round(p.z));
    }

    /// <summary>Where the transform sits inside the rect: (0, 0) bottom-left, (1, 1) top-right.</summary>
    internal Vector2 pivotOffset
    {
        get
        {
            int p = (int)mPivot;
            return new Vector2(p % 3 * 0.5f, 1f - p / 3 * 0.5f);
        }
    }

    internal override Vector3[] WorldCorners()
    {
        Vector2 o = pivotOffset;
        float x0 = -o.x * mWidth, y0 = -o.y * mHeight, x1 = x0 + mWidth, y1 = y0 + mHeight;
        Transform t = transform;
        return new[]
        {
            t.TransformPoint(x0, y0, 0f), t.TransformPoint(x0, y1, 0f),
            t.TransformPoint(x1, y1, 0f), t.TransformPoint(x1, y0, 0f),
        };
    }

    internal override void OnAnchor(bool horizontal, bool vertical, float left, float right, float bottom, float top)
    {
        Vector2 o = pivotOffset;
        Vector3 p = transform.localPosition;
        int w = mWidth, h = mHeight;
        if (horizontal)
        {
            w = Mathf.RoundToInt(right - left);
            p.x = left + o.x * w;
        }
        if (vertical)
        {
            h = Mathf.RoundToInt(top - bottom);
            p.y = bottom + o.y * h;
        }
        transform.localPosition = p;
        SetSize(Mathf.Max(0, w), Mathf.Max(0, h));
    }
}

public abstract class UIBasicSprite : UIWidget
{
    public enum Flip { Nothing, Horizontally, Vertically, Both }

    [SerializeField] Flip mFlip = Flip.Nothing;
    [SerializeField] float mFillAmount = 1f;

    public Flip flip { get { return mFlip; } set { mFlip = value; } }
    public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
    [SerializeField] string mSpriteName;

    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UITexture : UIBasicSprite
{
    [SerializeField] Texture mTexture;

    public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}

public class UILabel : UIWidget
{
    [SerializeField] string mText = "";
    [SerializeField] UIFont mFont;
    [SerializeField] NGUIText.Alignment mAlignment = NGUIText.Alignment.Automatic;
    [SerializeField] Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f);

    public string text { get { return mText; } set { mText = value ?? ""; } }

    /// <summary>The label's font; a label that was given none has the stand-in's font, which draws every character.</summary>
    public UIFont bitmapFont { get { return mFont ?? UIFont.Default; } set { mFont = value; } }

    public NGUIText.Alignment alignment { get { return mAlignment; } set { mAlignment = value; } }
    public Color gradientBottom { get { return mGradientBottom; } set { mGradientBottom = value; } }

    /// <summary>The link ([url=...]) under a point. No glyphs are laid out, so it is the text's first link.</summary>
    public string GetUrlAtPosition(Vector3 worldPos)
    {
        int start = mText.IndexOf("[url=", StringComparison.Ordinal);
        if (start < 0) return null;
        start += 5;
        int end = mText.IndexOf(']', start);
        return end < 0 ? null : mText.Substring(start, end - start);
    }

    /// <summary>Fits the label's BoxCollider to its rect.</summary>
    public void ResizeCollider()
    {
        BoxCollider box = GetComponent<BoxCollider>();
        if (box == null) return;
        Vector2 o = pivotOffset;
        box.center = new Vector3((0.5f - o.x) * width, (0.5f - o.y) * height, 0f);
        box.size = new Vector3(width, height, 0f);
    }
}

/// <summary>A panel: its widgets' depth and alpha. It clips nothing and covers the window.</summary>
public class UIPanel : UIRect
{
    [SerializeField] float mAlpha = 1f;
    [SerializeField] int mDepth;

    public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
    public int depth { get { return mDepth; } set { mDepth = value; } }

    public float width { get { return GetWindowSize().x; } }
    public float height { get { return GetWindowSize().y; } }

    /// <summary>The screen's size in the UIRoot's units.</summary>
    public Vector2 GetWindowSize()
    {
        UIRoot rt = root;
        float adjust = rt != null ? rt.pixelSizeAdjustment : 1f;
        return new Vector2(Screen.width * adjust, Screen.height * adjust);
    }

    /// <summary>The visible area: centre (x, y) and half size (z, w), in the panel's space.</summary>
    public Vector4 drawCallClipRange
    {
        get
        {
            Vector2 size = GetWindowSize();
            return new Vector4(0f, 0f, size.x * 0.5f, size.y * 0.5f);
        }
    }

    internal override Vector3[] WorldCorners()
    {
        Vector2 half = GetWindowSize() * 0.5f;
        Transform t = transform;
        return new[]
        {
            t.TransformPoint(-half.x, -half.y, 0f), t.TransformPoint(-half.x, half.y, 0f),
            t.TransformPoint(half.x, half.y, 0f), t.TransformPoint(half.x, -half.y, 0f),
        };
    }
}

/// <summary>The top of a UI: its virtual screen size.</summary>
public class UIRoot : MonoBehaviour
{
    public static List<UIRoot> list = new List<UIRoot>();

    public int manualWidth = 1280;
    public int manualHeight = 720;

    /// <summary>UI units a screen pixel is worth.</summary>
    public float pixelSizeAdjustment { get { return Screen.height > 0 ? (float)manualHeight / Screen.height : 1f; } }

    void OnEnable() { list.Add(this); }
    void OnDisable() { list.Remove(this); }
}
