using UnityEngine;

/// <summary>
/// One clan of ClanListWin: name, level, members of their limit, the score needed to join, and
/// the join button.
/// </summary>
public class ClanListCell : MonoBehaviour
{
    public UILabel lbl_name;
    public UILabel lbl_level;
    public UILabel lbl_member_num;
    public UILabel lbl_join_limit;
    public UIButton btn_join;

    private int guild_id;

    private void Awake()
    {
        btn_join.onClick.Clear();
        btn_join.onClick.Add(new EventDelegate(OnClickJoin));
    }

    public void Initial(RankingGuild guild)
    {
        guild_id = guild.id;
        lbl_name.text = guild.name;
        lbl_level.text = guild.level.ToString();
        lbl_member_num.text = string.Format("{0}/{1}", guild.num, Grid.GetGuildMemberLimit(guild.level));
        lbl_join_limit.text = guild.joinLimit.ToString();
    }

    private void OnClickJoin()
    {
        GetComponentInParent<ClanListWin>().Join(guild_id);
    }
}
