/*
 * Shows an active skill's cell and description at a given level, and redraws them with the
 * player's current level whenever hero info changes while the window is enabled.
 */
using UnityEngine;

public class SkillDescriptionWin : MonoBehaviour
{
    public ActiveSkillCell skill_root;
    public UILabel des_text;
    public UIButton exit_btn;

    int curSkillID;

    private void Awake()
    {
        exit_btn.onClick.Add(new EventDelegate(OnClickExit));
    }

    public void OnEnter()
    {
    }

    void OnEnable()
    {
        // Subscribed only while enabled, matching the removal in OnDisable, so a hidden window
        // does not refresh.
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.HERO_INFO_CHANGED, OnHeroInfoChanged);
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.HERO_INFO_CHANGED, OnHeroInfoChanged);
    }

    public void Init(int skillID, int level)
    {
        // Kept so OnHeroInfoChanged can reload the same skill.
        this.curSkillID = skillID;

        skill_root.Init(skillID, skillID, level);
        var skill_info = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill(skillID);
        des_text.text = skill_info.GetDesc(level, true);
    }

    void OnClickExit()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        MyPage.RootPopDown();
    }

    void OnHeroInfoChanged(Notification no)
    {
        if (no.id != NotificationID.HERO_INFO_CHANGED)
        {
            return;
        }
        var skill_level = Singleton<PlayerData>.Instance.GetHeroSkillLevel(curSkillID);
        Init(curSkillID, skill_level);
    }
}
