using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The glyph bag: each glyph owned with how many copies are free (not seated on the current
/// page). In the compose state only glyphs below the top level with enough free copies to compose
/// the next level ("glyphs_compose_factor" copies) are listed. A click shows a glyph's tip.
/// </summary>
public class GlyphsBagWin : MonoBehaviour
{
    public enum BagState
    {
        Bag,
        Compose,
    }

    /// <summary>What the window lists when it opens next.</summary>
    public static BagState state = BagState.Bag;

    const int COLUMNS = 5;
    const float CELL_SIZE = 110f;

    public UILabel lbl_title;
    public UILabel lbl_empty;
    public IconBase icon;
    public UIScrollView scrollview;
    public GlyphsTips glyphs_tips;
    public UIButton btn_close;

    ListContainer<IconBase> container;
    Dictionary<GameObject, int> icon_glyphs = new Dictionary<GameObject, int>();

    void Awake()
    {
        container = new ListContainer<IconBase>(icon, true, null, true);
        btn_close.onClick.Add(new EventDelegate(OnClickClose));
    }

    void OnEnter()
    {
        Refresh();
    }

    void Refresh()
    {
        lbl_title.text = Localization.Get(state == BagState.Bag ? "glyphs-bag" : "glyphs-compose");
        glyphs_tips.Hide();
        int factor = Grid.GetGameConfig<int>("glyphs_compose_factor", 3);
        int levelMax = (int)Grid.GetGameConfig("glyphs_level_limit");
        PlayerData player = Singleton<PlayerData>.Instance;

        container.Reset();
        icon_glyphs.Clear();
        int n = 0;
        foreach (GlyphsConfigExpand config in Grid.GetAllGlyphs())
        {
            int id = (int)config.id;
            int free = player.UnusedGlyphsCount(id, player.glyphsPage);
            if (free <= 0)
                continue;
            if (state == BagState.Compose && ((int)config.lv >= levelMax || free < factor))
                continue;
            IconBase cell = container.GetObject();
            container.MoveNext();
            cell.SetIconInfo(string.Format("glyphs{0}", id), free, IconBase.Shape.Square);
            cell.transform.localPosition = new Vector3(n % COLUMNS * CELL_SIZE, -(n / COLUMNS) * CELL_SIZE, 0f);
            icon_glyphs[cell.gameObject] = id;
            UIEventListener.Get(cell.gameObject).onClick = OnClickGlyph;
            n++;
        }
        container.UnifyRest();
        lbl_empty.text = Localization.Get("glyphs-empty");
        lbl_empty.gameObject.SetActive(n == 0);
        scrollview.ResetPosition();
    }

    void OnClickGlyph(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        glyphs_tips.Show(icon_glyphs[go], go.transform.position);
    }

    void OnClickClose()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        MyPage.RootPopDown("GlyphsBagWin");
    }
}
