/*
 * Shows one title task with description, title, progress and reward, plus a claim button. Initial
 * pulls the reward index, current value, goal, level and button state from PlayerData; a
 * successful claim calls Initial again with the same config to redraw with fresh values.
 */
using UnityEngine;

public class TitleTaskCell : MonoBehaviour
{
    const int STAR_WIDTH = 24;
    TitleConfig config;

    public int id;
    public UISprite icon_spr;
    public UILabel desc_txt;
    public UILabel title_txt;
    public UILabel process_txt;
    public UISprite process_spr;
    public UIButton bonus_btn;
    public RewardCom rewardCom;

    [HideInInspector]
    public bool btnActive;

    [HideInInspector]
    public bool btnEnable;

    string str_title;

    public void Awake()
    {
        // Cleared first so only one click handler remains.
        bonus_btn.onClick.Clear();
        bonus_btn.onClick.Add(new EventDelegate(OnClickBonus));
    }

    public void Initial(TitleConfig conf)
    {
        config = conf;
        id = conf.id;

        btnActive = false;
        btnEnable = false;

        int level = 1;
        int reward = 0;
        int goal = 0;
        int cur = 0;
        Singleton<PlayerData>.Instance.GetTitleValue(config,
            out reward,
            out cur,
            out goal,
            out level,
            out btnActive);

        // Claimable only when active and cur has reached goal, e.g. cur 5, goal 5.
        if (btnActive)
        {
            btnEnable = cur >= goal;
        }

        desc_txt.text = Localization.Format(conf.desc, goal);
        str_title = "[F0FB31]" + Localization.Get(string.Format("title{0}_{1}", conf.id, level)) + "[-]";
        title_txt.text = str_title;

        // Active but unfinished shows progress instead: cur 3, goal 5 gives "3/5" and fill 0.6,
        // with the button hidden.
        if (btnActive)
        {
            bonus_btn.gameObject.SetActive(btnEnable);
            bonus_btn.isEnabled = btnEnable;
            process_txt.gameObject.SetActive(!btnEnable);
            process_spr.gameObject.SetActive(!btnEnable);

            process_txt.text = string.Format("{0}/{1}", cur, goal);
            process_spr.fillAmount = (float)cur / goal;
        }
        else
        {
            bonus_btn.gameObject.SetActive(false);
            process_txt.gameObject.SetActive(false);
            process_spr.gameObject.SetActive(false);
        }

        if (!string.IsNullOrEmpty(conf.bonus))
        {
            // bonus holds '#'-separated entries and reward picks one by index; e.g. three entries
            // with reward 3 fall past the end and no reward is shown.
            string[] rewards = conf.bonus.Split('#');
            if (reward >= rewards.Length)
            {
                rewardCom.SetReward(null);
            }
            else
            {
                rewardCom.SetReward(rewards[reward]);
            }
        }
        else
        {
            rewardCom.SetReward(null);
        }
    }

    public void OnClickBonus()
    {
        WebSocketClient.instance.GetTitle(config.id, (bool b) => {
            if (b)
            {
                Initial(config);
                return true;
            }
            return false;
        });
    }
}
