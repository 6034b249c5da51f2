/*
 * Fills one claim record of a red packet from msg.rec by player id: the claimer's hero icon, name,
 * claim time, and reward text. The congratulation label shows only on the local player's own
 * record.
 */
using UnityEngine;

public class RedpacketRecCell : MonoBehaviour
{
    public TroopIcon icon;
    public UILabel lbl_name;
    public UILabel lbl_time;
    public UILabel lbl_reward;
    public UILabel lbl_congratulation;

    public void Initial(GuildMessage msg,int playerID, string rewardString)
    {
        var rewardData = msg.rec[playerID];
        icon.SetHeroInfo(new HeroInfo(rewardData.ph, rewardData.hlv, rewardData.slv));
        lbl_name.text = rewardData.pn;

        var now = msg.ca;
        var recTime = rewardData.rt;
        // Claims on the same date as the packet's creation time show only the time of day. Other
        // dates get a yy-MM-dd prefix.
        var isToday = now.Date == recTime.Date;
        // The time of day is the claim time minus its own midnight.
        var timeSpan = recTime - recTime.Date;
        lbl_time.text = isToday ? MyUtils.FormatTimeSpan(timeSpan) : string.Format("{0} {1}",
            recTime.Date.ToString("yy-MM-dd"), MyUtils.FormatTimeSpan(timeSpan));

        lbl_reward.text = rewardString;

        lbl_congratulation.gameObject.SetActive(playerID == Singleton<PlayerData>.Instance.id);
    }

}
