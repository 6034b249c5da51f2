/*
 * Shows one daily task row. Initial combines the task config with PlayerData.dailyTask.data to
 * decide whether the bonus button is shown (btnActive) and enabled (btnEnable). It also builds the
 * description with member day counts, the button caption and sprite, the reward string with an
 * optional VIP extra, and the background shade. OnClickBonus either sends a non-member to the shop
 * and listens for FINISH_PURCHASE, or sends DailyBonus and re-initializes on success. The purchase
 * listener is dropped at the start of Initial and in OnDisable.
 */
using System;
using UnityEngine;

public class DailyTaskCell : MonoBehaviour 
{
    public int id;
    DailyTaskConfig config;
    public UISprite icon_spr;
    public UILabel desc_txt;
    public UISprite process_spr;
    public UILabel process_txt;
    public UIButton bonus_btn;
    public UILabel button_txt;
    public RewardCom rewardCom;

    [HideInInspector]
    public bool btnActive;
    [HideInInspector]
    public bool btnEnable;

    UISprite bg_spr;
    /// <summary>
    /// Returns false until Initial has set a config.
    /// </summary>
    public bool IsMemberTask()
    {
        if (config == null)
        {
            return false;
        }
        else
        {
             return config.isMember || config.isMemberFirst;
        }
    }

    public void Awake()
    {
        bg_spr = GetComponent<UISprite>();
        // Clearing first leaves exactly one click handler even if Awake runs on a reused row.
        bonus_btn.onClick.Clear();
        bonus_btn.onClick.Add(new EventDelegate(OnClickBonus));
    }

    public void Initial(DailyTaskConfig task)
    {
        // Every re-init drops the purchase listener, so it is active only between a shop redirect
        // and the next refresh.
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.FINISH_PURCHASE, Refresh);
        config = task;
        id = int.Parse(task.id);

        btnActive = true;
        btnEnable = false;
        int progress = 0;
        // A member task is claimable while it has no entry. A member-first task is claimable when
        // its entry's second value is 0.
        if (task.isMember)
        {
            if (!Singleton<PlayerData>.Instance.dailyTask.data.ContainsKey(task.id))
            {
                btnEnable = true;
            }
        }
        else if (task.isMemberFirst)
        {
            if (Singleton<PlayerData>.Instance.dailyTask.data.ContainsKey(task.id) && Singleton<PlayerData>.Instance.dailyTask.data[task.id][1] == 0)
            {
                btnEnable = true;
            }
        }
        else if (Singleton<PlayerData>.Instance.dailyTask.data.ContainsKey(task.id))
        {
            // For normal tasks, data[0] is the progress and data[1] == 1 marks the task claimed.
            // For example, progress 3 with condition "3" enables the button.
            int[] data = Singleton<PlayerData>.Instance.dailyTask.data[task.id];
            progress = data[0];
            if (data[1] == 1)           //finished
            {
                btnActive = false;
            }
            else if (progress >= int.Parse(task.condition))
            {
                btnEnable = true;
            }
        }

        icon_spr.spriteName = config.icon;
        bonus_btn.gameObject.SetActive(btnActive);
        process_spr.gameObject.SetActive(false);
        process_txt.gameObject.SetActive(false);
        desc_txt.text = Localization.Format(task.desc, task.condition);
        if (Singleton<PlayerData>.Instance.isMember)
        {
            if (task.isMember)
            {
                desc_txt.text = string.Format("{0}({1})", desc_txt.text, Localization.Format("day-left", Singleton<PlayerData>.Instance.memberDays));
            }
            else if (task.isMemberFirst)
            {
                int leftDay = 0;
                if(Singleton<PlayerData>.Instance.dailyTask.data.ContainsKey(task.id))
                {
                    // A member-first entry stores a timestamp in its first value. The days left
                    // round up, so 1.2 days shows 2, and a past time shows 0.
                    DateTime cacheTime =DataParser.ParseDateTime((long)Singleton<PlayerData>.Instance.dailyTask.data[task.id][0]);
                    if (cacheTime > Singleton<ServerData>.Instance.LocalNow)
                    {
                        leftDay = Mathf.CeilToInt((float)(cacheTime - Singleton<ServerData>.Instance.LocalNow).TotalDays);
                    }
                }
                desc_txt.text = string.Format("[BE91D2][{2}][-]{0}({1})", desc_txt.text, Localization.Format("day-left", leftDay),Localization.Get("shop-member-first",true).Replace("\n",string.Empty));
            }
        }
        if (btnActive)
        {
            bonus_btn.isEnabled = btnEnable;
            if (task.isMember || task.isMemberFirst)
            {
                // Member-type tasks show a claim caption for members and a buy caption with an
                // orange button for everyone else.
                button_txt.text = Singleton<PlayerData>.Instance.isMember ? Localization.Get("btn-checkin",true) : Localization.Get("btn-buy",true);
                bonus_btn.normalSprite = Singleton<PlayerData>.Instance.isMember ? "btn_1" : "btn_1_orange";
            }
            else
            {
                button_txt.text = btnEnable ? Localization.Get("btn-checkin",true) : Localization.Get("btn-unfinished",true);
                bonus_btn.normalSprite = "btn_7"; 
            }
            string tmpBonus = task.bonus;
            // Battle tasks get the VIP daily_first value appended to the bonus with '#' when the
            // player has that right and the value is non-empty.
            if (config.type.Equals("battle")&& Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.daily_first))
            {
                string tmpStr = Grid.GetVIPRightsValue(Singleton<PlayerData>.Instance.charge, VIPRights.daily_first);
                if(!string.IsNullOrEmpty(tmpStr))
                {
                    tmpBonus=tmpBonus+"#"+tmpStr;
                }
            }
            rewardCom.SetReward(tmpBonus);
            // Active rows are lighter grey. Claimed rows are darker and show no reward.
            bg_spr.color = new Color(0.8f, 0.8f, 0.8f);
        }
        else
        {
            bg_spr.color = new Color(0.6f, 0.6f, 0.6f);
            rewardCom.SetReward(null);
        }
        desc_txt.text = string.Format("[23C7C1]{0}[-]", desc_txt.text);
    }

    void Refresh(Notification no)
    {
        // Purchase notifications change nothing until the player has become a member.
        if (Singleton<PlayerData>.Instance.isMember)
        {
            Initial(config);
        }
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.FINISH_PURCHASE, Refresh);
    }

    public void OnClickBonus()
    {
        // Non-members clicking a member task go to the shop's GOODY tab instead of claiming. The
        // listener added afterwards re-initializes the row once membership exists.
        if ((config.isMember || config.isMemberFirst) && !Singleton<PlayerData>.Instance.isMember)
        {
            SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
            MyPage.RootPopClear();
            ShopTabPage tabPage = MyPage.RootPopUp("ShopWin").GetComponent<ShopTabPage>();
            tabPage.SetCurTab(ShopTabPage.TabID.GOODY);
            Singleton<NotificationCenter>.Instance.AddListener(NotificationID.FINISH_PURCHASE, Refresh);
            return;
        }

        SoundManager.PlaySFX("Sounds/sfx/decide");
        WebSocketClient.instance.DailyBonus(config.id, b =>
        {
            if (b)
            {
                // On success the row re-renders from updated data, and DAILY_TASK_CHANGED tells
                // other listeners.
                Initial(config);
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.DAILY_TASK_CHANGED, null);
                return true;
            }
            else
            {
                return false;
            }
        });
    }
}
