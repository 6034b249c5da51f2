/*
 * Shows one achievement's next unclaimed bonus tier. Initial reads the config's bonus map of
 * target value to reward, picks the first tier the player hasn't claimed, and fills the icon,
 * description, progress and reward. The claim button appears only when the player's value reaches
 * that tier's target; otherwise the progress text and bar show instead. OnClickBonus claims the
 * tier held in achieveKey and, on success, calls Initial again so the cell moves on to the next
 * tier.
 */
using UnityEngine;
using System.Collections.Generic;

public class AchievementCell : MonoBehaviour
{
    private const int STAR_WIDTH = 24;
    
    public int id;
    AchievementConfig config;
    string achieveKey;

    public UISprite icon_spr;
    public UILabel desc_txt;
    public UILabel process_txt;
    public UISprite process_spr;
    public UIButton bonus_btn;
    public RewardCom rewardCom;

    [HideInInspector]
    public bool btnActive;
    [HideInInspector]
    public bool btnEnable;

    public void Awake()
    {
        bonus_btn.onClick.Clear();
        bonus_btn.onClick.Add(new EventDelegate(OnClickBonus));
    }

    public void Initial( AchievementConfig achieve )
    {
        config = achieve;

        id = int.Parse(achieve.id);
        // Keys are target values as strings and values are rewards; the order the keys come out in
        // decides which tier counts as next.
        Dictionary<string, object> bonus = DataParser.DeserializeObject<Dictionary<string, object>>(achieve.bonus);

        // Clear.
        btnActive = false;
        btnEnable = false;
        string achieveBonus = "0";
        int value = Singleton<PlayerData>.Instance.AchieveValue(achieve.type);
        List<string> keys = new List<string>(bonus.Keys);
        for (int i = 0; i < keys.Count; ++i )
        {
            achieveKey = keys[i];
            // Claimed tiers are recorded by position, e.g. achievement id "7" and the third key
            // give "7_2"; the loop stops at the first unclaimed position, leaving achieveKey on
            // that tier, or on the last key if every tier is claimed.
            string key = string.Format("{0}_{1}", achieve.id, i);
            if (Singleton<PlayerData>.Instance.achievement.ContainsKey(key)) continue;

            btnActive = true;
            achieveBonus = bonus[achieveKey].ToString();
            int tgt = int.Parse(achieveKey);
            btnEnable = value >= tgt;
            if (btnActive) break;
        }

        icon_spr.spriteName = config.icon;
        desc_txt.text = Localization.Format(achieve.desc, achieveKey);

        int sameLv = 0;

        if (btnActive)
        {
            bonus_btn.gameObject.SetActive(btnEnable);
            bonus_btn.isEnabled = btnEnable;

            process_txt.gameObject.SetActive(!btnEnable);
            process_spr.gameObject.SetActive(!btnEnable);

            process_txt.text = string.Format("{0}/{1}", value, achieveKey);
            // Example: value 30 against key "50" fills 0.6 and shows "30/50".
            process_spr.fillAmount = value / float.Parse(achieveKey);

            int v;
            // A purely numeric reward gets the "c|" prefix, so "100" becomes "c|100"; any other
            // string is passed on unchanged.
            if(int.TryParse(achieveBonus, out v)){
                rewardCom.SetReward("c|" + achieveBonus);
            } else {
                rewardCom.SetReward(achieveBonus);
            }

            ++sameLv;
        }
        else
        {
            bonus_btn.gameObject.SetActive(false);
            process_txt.gameObject.SetActive(false);
            process_spr.gameObject.SetActive(false);
            rewardCom.SetReward(null);
        }

    }

    public void OnClickBonus()
    {
        WebSocketClient.instance.AchieveBonus(config.id, achieveKey, (bool b) => {
            if (b)
            {
                Initial(config);
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.ACHIEVE_CHANGED, null);
                return true;
            }
            else
            {
                return false;
            }
        });
    }

}
