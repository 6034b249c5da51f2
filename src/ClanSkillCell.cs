/*
 * Renders one guild skill: its icon, name, current value with a next-level preview, a star bar
 * sized by level, and an unlock button. Initial fills every field from the config and level and
 * caches the required guild level and the signet cost. OnClickSelf checks that cost against
 * GuildData, asks for confirmation through Alert, and sends GuildSkill. On success it re-runs
 * Initial with the level read back from GuildData.skillList.
 */
using UnityEngine;

public class ClanSkillCell : MonoBehaviour
{
    public UISprite icon_spr;
    public UILabel name_txt;
    public UILabel desc_txt;
    public UIButton unlock_btn;
    public UILabel signet_txt;
    public UISprite star_spr;
    const int STAR_WIDTH = 24;

    GuildSkillConfig config;
    int guildLevel;
    int signet;

    void Start()
    {
        unlock_btn.onClick.Add(new EventDelegate(OnClickSelf));
    }

    public void Initial(GuildSkillConfig config, int level)
    {
        this.config = config;
        icon_spr.spriteName = config.icon;
        name_txt.text = Localization.Get(config.name,true);
        // A level of 0 or below shows level 1's value, so an unlearned skill previews its first
        // level. The next value is clamped the same way.
        float value = config.GetValue(( level > 0 ? level : 1)) ;
        float nextValue = config.GetValue(level + 1 > 0 ? level + 1 : 1);
        string valueStr = string.Empty;
        // Skill id 3 shows its raw value. All others show a rounded percentage, so 0.15 becomes
        // "15%".
        if (config.id == 3)
        {
            valueStr = value.ToString();
        }
        else
        {
            valueStr = string.Format("{0:F0}%", value * 100);
        }

        desc_txt.text = Localization.Format(config.desc, valueStr);
        // The green next-level suffix is added only for learned skills (level > 0), a non-negative
        // next value, and ids other than 3.
        if (nextValue >= 0 && level > 0 && config.id != 3)
        {
            valueStr = string.Format("{0:F0}%", nextValue * 100);
            desc_txt.text = string.Format("{0}({1}[00FF00]{2}[-])", desc_txt.text, Localization.Get("next-level",true), valueStr);
        }

        int starCount = level;
        // Each level adds 24 px of stars, so level 3 gives 72. Level 0 hides the bar.
        star_spr.width = STAR_WIDTH * starCount;
        star_spr.gameObject.SetActive(starCount>0);

        guildLevel = config.GetGuildLevel(level);
        signet = config.GetSignet(level);
        // A guild level of -1 from the config hides the unlock button completely.
        if (guildLevel == -1)
        {
            unlock_btn.gameObject.SetActive(false);
        }
        else if(Singleton<GuildData>.Instance.level < guildLevel)
        {
            signet_txt.text = Localization.Format("next-unlock-level",  guildLevel);
            unlock_btn.isEnabled = false;
        }
        else
        {
            signet_txt.text = Localization.Format("guild-skill-unlock", signet);
            unlock_btn.isEnabled = Singleton<GuildData>.Instance.EnableSkill;
        }
    }

    public void OnClickSelf()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // This compares against the signet cost cached by the last Initial call.
        if(Singleton<GuildData>.Instance.signet < signet)
        {
            Alert.Init(Localization.Get("guild-signet-not-enough",true), null, null, 0);
            return;
        }
        Alert.Init(Localization.Format("purchase-cost", string.Format("(sig){0}", signet)), () =>
        {
            WebSocketClient.instance.GuildSkill(config.id,s=>
            {
                if (s)
                {
                    SoundManager.PlaySFX("Sounds/sfx/battle_loot");
                    // Re-rendering with the level from skillList updates the values, the stars and
                    // the next cost.
                    Initial(config, Singleton<GuildData>.Instance.skillList.Find(m => m.id == config.id).lv);
                    return true;
                }
                else
                {
                    return false;
                }
            });
        }, null, 0);
    }
}
