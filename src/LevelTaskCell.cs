/*
 * Shows one level task's icon, description and bonus, with the claim button enabled only once the
 * player's level reaches the task's. A click sends activity request 15 with the task's id, so
 * Initial must run before any click.
 */
using UnityEngine;

/// <summary>
/// One level task: its bonus, taken through the activity request once the player's level reaches
/// the task's.
/// </summary>
public class LevelTaskCell : MonoBehaviour
{
    public UISprite icon_spr;
    public UILabel desc_txt;
    public UIButton bonus_btn;
    public UILabel button_txt;
    public RewardCom rewardCom;

    LevelTaskConfig config;

    void Awake()
    {
        // Clearing first leaves OnClickBonus the button's only handler.
        bonus_btn.onClick.Clear();
        bonus_btn.onClick.Add(new EventDelegate(OnClickBonus));
    }

    public void Initial(LevelTaskConfig task)
    {
        config = task;
        // For example, at player level 10 a level-10 task is reached.
        bool reached = Singleton<PlayerData>.Instance.lv >= task.level;
        icon_spr.spriteName = task.icon;
        desc_txt.text = Localization.Format(task.desc, task.level);
        bonus_btn.isEnabled = reached;
        button_txt.text = reached ? Localization.Get("btn-checkin") : Localization.Get("btn-unfinished");
        rewardCom.SetReward(task.bonus);
    }

    void OnClickBonus()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        WebSocketClient.instance.Activity(15, config.id, 0, b => b);
    }
}
