using System;
using UnityEngine;

/// <summary>
/// A guild member offered for a manor of the guild war: his name, level and hero; the button puts
/// him in the chosen manor. Members already defending a manor are marked.
/// </summary>
public class GuildEnlistCell : MonoBehaviour
{
    public UILabel lbl_name;
    public UILabel lbl_level;
    public UISprite spr_hero;
    public UISprite spr_in_manor;
    public UIButton btn_select;

    GuildMember member;
    Action<int> onSelect;

    void Awake()
    {
        btn_select.onClick.Add(new EventDelegate(OnClickSelect));
    }

    public void Initial(GuildMember member, Action<int> onSelect)
    {
        this.member = member;
        this.onSelect = onSelect;
        lbl_name.text = member.nickname;
        lbl_level.text = Localization.Format("lv-display", member.lv);
        spr_hero.spriteName = string.Format("troop_{0}_circle", member.currentHero);
        bool inManor = Singleton<GuildData>.Instance.manorList.Contains(member.id);
        spr_in_manor.gameObject.SetActive(inManor);
        btn_select.isEnabled = !inManor;
    }

    void OnClickSelect()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        onSelect(member.id);
    }
}
