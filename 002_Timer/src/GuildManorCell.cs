using System;
using UnityEngine;

/// <summary>
/// One manor of the guild war line-up: the member who defends it, or empty; a click asks to choose
/// its defender.
/// </summary>
public class GuildManorCell : MonoBehaviour
{
    public UILabel lbl_index;
    public UILabel lbl_name;
    public UISprite spr_hero;
    public UIButton btn_change;

    int slot;
    Action<int> onChange;

    void Awake()
    {
        btn_change.onClick.Add(new EventDelegate(OnClickChange));
    }

    /// <param name="playerID">The defending member; 0 or less for an empty manor.</param>
    /// <param name="slot">The manor's place in the line-up.</param>
    /// <param name="onChange">Called with the slot to choose another defender.</param>
    public void Initial(int playerID, int slot, Action<int> onChange)
    {
        this.slot = slot;
        this.onChange = onChange;
        lbl_index.text = Localization.Format("manor-index", slot + 1);
        GuildMember member = Singleton<GuildData>.Instance.playerList.Find(m => m.id == playerID);
        if (member != null)
        {
            lbl_name.text = member.nickname;
            spr_hero.spriteName = string.Format("troop_{0}_circle", member.currentHero);
            spr_hero.gameObject.SetActive(true);
        }
        else
        {
            lbl_name.text = Localization.Get("manor-empty");
            spr_hero.gameObject.SetActive(false);
        }
    }

    void OnClickChange()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        onChange(slot);
    }
}
