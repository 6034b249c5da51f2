using System;
using UnityEngine;

/// <summary>
/// One seat of the glyph tab: a glyph, empty, or locked. Pressing a glyph shows its tip and picks
/// it up; dropping it on another open seat swaps the two. A click on the first locked seat offers
/// its unlock (the shop table's UNLOCK_GLYPH product).
/// </summary>
public class GlyphsSeat : MonoBehaviour
{
    // How near (in the seats' units) a dropped glyph must be to a seat to land in it.
    const float DROP_RADIUS = 60f;

    /// <summary>The seat whose unlock is being bought; PurchaseWin sends it.</summary>
    public static int selectIndex;

    public UISprite spr_icon;
    public UISprite spr_lock;
    public UILabel lbl_level;

    [NonSerialized]
    public GlyphsTips glyphs_tips;
    [HideInInspector]
    public int index;
    [HideInInspector]
    public int glyphsId;

    public Action<int, int> OnSwap;
    public Action<int> OnMouseUp;
    public Action<int> OnMouseDown;
    public Action<int, Vector2> OnMouseMove;

    bool locked;
    bool canOpen;
    bool dragging;
    Vector3 dragPos;

    void Awake()
    {
        UIEventListener listener = UIEventListener.Get(gameObject);
        listener.onPress += OnPressSeat;
        listener.onDrag += OnDragSeat;
        listener.onClick += OnClickSeat;
    }

    /// <param name="glyphsId">The seated glyph; 0 or less for an empty seat, -1 for a locked one.</param>
    /// <param name="canOpen">A locked seat that can be unlocked now.</param>
    public void Initial(int glyphsId, bool canOpen)
    {
        this.glyphsId = glyphsId;
        this.canOpen = canOpen;
        locked = glyphsId == -1;
        spr_lock.gameObject.SetActive(locked);
        spr_lock.spriteName = canOpen ? "glyphs_seat_unlock" : "glyphs_seat_lock";
        if (glyphsId > 0)
        {
            spr_icon.spriteName = string.Format("glyphs{0}", glyphsId);
            spr_icon.gameObject.SetActive(true);
            lbl_level.text = Localization.Format("lv-display", (int)Grid.GetGlyphsConfig(glyphsId).lv);
        }
        else
        {
            spr_icon.gameObject.SetActive(false);
            lbl_level.text = string.Empty;
        }
    }

    void OnPressSeat(GameObject go, bool pressed)
    {
        if (pressed)
        {
            if (glyphsId <= 0)
                return;
            dragging = true;
            dragPos = transform.localPosition;
            glyphs_tips.Show(glyphsId, transform.position);
            OnMouseDown(index);
            return;
        }
        if (!dragging)
            return;
        dragging = false;
        glyphs_tips.Hide();
        OnMouseUp(index);
        GlyphsSeat target = FindDropSeat();
        if (target != null)
            OnSwap(index, target.index);
    }

    void OnDragSeat(GameObject go, Vector2 delta)
    {
        if (!dragging)
            return;
        dragPos += (Vector3)delta;
        OnMouseMove(index, dragPos);
    }

    // The open seat, other than this one, nearest to where the glyph was dropped.
    GlyphsSeat FindDropSeat()
    {
        Vector3 world = transform.parent.TransformPoint(dragPos);
        GlyphsSeat best = null;
        float bestDistance = DROP_RADIUS;
        foreach (GlyphsSeat seat in GetComponentInParent<GlyphsTab>().seat_list)
        {
            if (seat == this || seat.locked || !seat.gameObject.activeSelf)
                continue;
            float distance = Vector3.Distance(seat.transform.parent.InverseTransformPoint(world), seat.transform.localPosition);
            if (distance < bestDistance)
            {
                bestDistance = distance;
                best = seat;
            }
        }
        return best;
    }

    void OnClickSeat(GameObject go)
    {
        if (!locked || !canOpen)
            return;
        SoundManager.PlaySFX("Sounds/sfx/decide");
        selectIndex = index;
        PurchaseWin.Init(ProductList.UNLOCK_GLYPH);
    }
}
