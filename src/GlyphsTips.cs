using UnityEngine;

/// <summary>
/// The tip over a glyph: the troop it strengthens, its level and its value.
/// </summary>
public class GlyphsTips : MonoBehaviour
{
    public UILabel lbl_name;
    public UILabel lbl_desc;

    /// <summary>
    /// Shows the tip of glyphsId at the world position worldPos.
    /// </summary>
    public void Show(int glyphsId, Vector3 worldPos)
    {
        GlyphsConfigExpand config = Grid.GetGlyphsConfig(glyphsId);
        EnetityInfo troop = Grid.GetEnetityInfoByID((int)config.troop);
        lbl_name.text = string.Format("{0} {1} {2}", Localization.Get(troop.name), Localization.Format("lv-display", (int)config.lv), Localization.Get("glyphs"));
        lbl_desc.text = Localization.Format(string.Format("glyphs-desc-{0}", (int)config.type), (float)config.value);
        transform.position = worldPos;
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
