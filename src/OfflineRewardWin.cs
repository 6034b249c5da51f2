using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The system rewards the server has paid (PlayerData.rewardList), the first one shown: its name,
/// description and items. Closing drops it from the list; the lobby then pops the window up again
/// while rewards are left.
/// </summary>
public class OfflineRewardWin : MonoBehaviour
{
    public UILabel lbl_name;
    public UILabel lbl_desc;
    public IconBase[] icons;

    void OnEnter()
    {
        SystemReward reward = Singleton<PlayerData>.Instance.rewardList[0];
        lbl_name.text = reward.name;
        lbl_desc.text = reward.desc;
        int index = 0;
        foreach (KeyValuePair<string, int> item in reward.GetDic())
        {
            if (index < icons.Length)
                icons[index++].SetIconInfo(item.Key, item.Value);
        }
        for (; index < icons.Length; index++)
            icons[index].SetEmpty();
    }

    public void OnClickClose()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        Singleton<PlayerData>.Instance.rewardList.RemoveAt(0);
        MyPage.RootPopDown(gameObject.name);
    }
}
