using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The wishing-well tab of the activity window: the wish's steps, the current one marked with its
/// state (done, unfinished, or cooling down until the next wish), and the bonuses it previews.
/// </summary>
public class WishWin : TabSubviewBase
{
    public UILabel lbl_steps;
    public UILabel lbl_state;
    public RewardCom rewardCom;

    public override void Refresh()
    {
        WishModel wish = Singleton<PlayerData>.Instance.wishActivity;
        WishTask task = wish.curTask;
        List<string> steps = new List<string>();
        for (int i = 0; task != null && i < task.subTasks.Count; i++)
        {
            string step = Localization.Format("wish-task-" + task.subTasks[i].task, task.subTasks[i].value);
            steps.Add(i == wish.task ? string.Format("[FFE8C1]{0}[-]", step) : step);
        }
        lbl_steps.text = string.Join("\n", steps.ToArray());
        lbl_state.text = WishBoard.StateText(wish);
        rewardCom.SetReward(wish.bonus == null ? null : string.Join("#", wish.bonus.ToArray()));
    }
}
