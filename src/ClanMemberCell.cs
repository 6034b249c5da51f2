using UnityEngine;

/// <summary>
/// One row of the clan member list: name, level, rank, online state and the chips and signets
/// donated this week or in total. A member the player may manage expands on a click to show the
/// button to his profile.
/// </summary>
public class ClanMemberCell : MonoBehaviour
{
    public UILabel lbl_name;
    public UILabel lbl_level;
    public UILabel lbl_permission;
    public UILabel lbl_chip;
    public UILabel lbl_signet;
    public UISprite spr_online;
    public GameObject expand_node;
    public UIButton btn_info;

    GuildMember member;
    bool weekly;
    bool _is_expand;

    public int MemberID
    {
        get { return member.id; }
    }

    public bool is_expand
    {
        get { return _is_expand; }
        set
        {
            _is_expand = value;
            expand_node.SetActive(value);
        }
    }

    void Awake()
    {
        UIEventListener.Get(gameObject).onClick += OnClickCell;
        btn_info.onClick.Add(new EventDelegate(OnClickInfo));
    }

    public void Initial(GuildMember member)
    {
        this.member = member;
        lbl_name.text = member.nickname;
        lbl_level.text = Localization.Format("lv-display", member.lv);
        lbl_permission.text = MyUtils.GetGuildPermissionString(member.permission);
        spr_online.spriteName = member.online ? "friends_online" : "friends_offline";
        is_expand = false;
        RefreshDonation();
    }

    /// <summary>
    /// Shows this week's donations, or with false the totals.
    /// </summary>
    public void SetWeekly(bool weekly)
    {
        this.weekly = weekly;
        RefreshDonation();
    }

    void RefreshDonation()
    {
        lbl_chip.text = (weekly ? member.weeklyChip : member.chip).ToString();
        lbl_signet.text = (weekly ? member.weeklySignet : member.signet).ToString();
    }

    void OnClickCell(GameObject go)
    {
        if (!Singleton<GuildData>.Instance.IsAdministrable(member))
            return;
        SoundManager.PlaySFX("Sounds/sfx/decide");
        is_expand = !is_expand;
    }

    void OnClickInfo()
    {
        StatusWin.ShowStatus(member.id);
    }
}
