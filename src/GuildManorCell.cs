using System;
using UnityEngine;

/// <summary>
/// One manor of the guild war line-up: the member who defends it, or empty; a click asks to choose
/// its defender. The defender's own manor offers to set the formation that attackers will meet.
/// </summary>
public class GuildManorCell : MonoBehaviour
{
    public UILabel lbl_index;
    public UILabel lbl_name;
    public UISprite spr_hero;
    public UIButton btn_change;
    public UIButton btn_formation;

    int slot;
    Action<int> onChange;

    void Awake()
    {
        btn_change.onClick.Add(new EventDelegate(OnClickChange));
        btn_formation.onClick.Add(new EventDelegate(OnClickFormation));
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
        btn_formation.gameObject.SetActive(playerID == Singleton<PlayerData>.Instance.id);
    }

    void OnClickChange()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        onChange(slot);
    }

    // The formation is placed in a GVG_Formation room, whose start button saves it (IngamePage).
    void OnClickFormation()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        DFE.instance.StartGame((int)DFE.RoomType.GVG_Formation, (int)DFE.GameMode.Embattle_Prepare, UnityEngine.Random.Range(1, 5));
    }
}
