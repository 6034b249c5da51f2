/*
 * Check-in milestone cell: Initial parses the task id and enables the bonus button once the
 * player's total check-ins reach the task value. Claiming goes through the server. On success it
 * re-runs Initial with the same config and broadcasts a check-in task change.
 */
using UnityEngine;
public class CheckinTaskCell : MonoBehaviour {
    public int id;
    public UISprite icon_spr;
    public UILabel desc_txt;
    public UIButton bonus_btn;
    public UILabel button_txt;
    public RewardCom rewardCom;

    CheckInTaskConfig config;
    [HideInInspector]
    public bool btnActive;
    [HideInInspector]
    public bool btnEnable;
    UISprite bg_spr;
    public void Awake()
    {
        bg_spr = GetComponent<UISprite>();
        // Clearing before adding leaves a single OnClickBonus handler on the button.
        bonus_btn.onClick.Clear();
        bonus_btn.onClick.Add(new EventDelegate(OnClickBonus));
    }

    public void Initial(CheckInTaskConfig task)
    {
	    config = task;
	    // The config id is a string and must parse as an integer, or int.Parse throws.
	    id = int.Parse(task.id);
	    btnActive = true;
	    btnEnable = false;
	    if(btnActive)
	    {
		    btnEnable = Singleton<PlayerData>.Instance.totalCheckIn >= task.value;
	    }
	    icon_spr.spriteName = config.icon;
	    bonus_btn.gameObject.SetActive(btnActive);
	    desc_txt.text = Localization.Format(task.desc, task.value);
	    if(btnActive)
	    {
		    bonus_btn.isEnabled = btnEnable;
		    // The button text reads as a check-in action once the total is reached, and as
		    // unfinished otherwise.
		    button_txt.text = btnEnable? Localization.Get("btn-checkin"): Localization.Get("btn-unfinished");
		    bonus_btn.normalSprite = "btn_7";
		    rewardCom.SetReward(task.bonus);
		    bg_spr.color = new Color(0.8f,0.8f,0.8f);
	    }
	    else
	    {
		    rewardCom.SetReward(null);
		    bg_spr.color = new Color(0.6f,0.6f,0.6f);
	    }
    }
    public void OnClickBonus()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
	    WebSocketClient.instance.CheckinTask(config.id, b=>
	    {
		    if(b)
		    {
			    Initial(config);
			    Singleton<NotificationCenter>.Instance.Notify(NotificationID.CHECK_IN_TASK_CHANGE, null);
			    return true;
		    }
			return false;
	    });
    }
}
