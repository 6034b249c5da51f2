using UnityEngine;

/// <summary>
/// A hero's active skill: its icon, name and level. A click opens the skill's description,
/// except inside that description itself.
/// </summary>
public class ActiveSkillCell : MonoBehaviour
{
    public UISprite spr_icon;
    public UILabel lbl_name;
    public UILabel lbl_level;

    private int skillID;
    private int skillLv;

    void Awake()
    {
        UIEventListener.Get(gameObject).onClick += OnClickCell;
    }

    /// <summary>
    /// heroID is the skill's owner; a hero's active skill has the hero's id, so callers often pass
    /// the same id twice.
    /// </summary>
    public void Init(int heroID, int skillID, int level)
    {
        this.skillID = skillID;
        skillLv = level;
        var info = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill(skillID);
        if (info == null)
        {
            spr_icon.spriteName = string.Format("troop_{0}", heroID);
            lbl_name.text = string.Empty;
        }
        else
        {
            spr_icon.spriteName = (string)info.icon;
            lbl_name.text = Localization.Get((string)info.name);
        }
        lbl_level.text = Localization.Format("lv-display", level);
    }

    void OnClickCell(GameObject go)
    {
        if (skillID <= 0 || GetComponentInParent<SkillDescriptionWin>() != null)
        {
            return;
        }
        SoundManager.PlaySFX("Sounds/sfx/decide");
        var win = MyPage.RootPopUp("SkillDescriptionWin");
        win.GetComponent<SkillDescriptionWin>().Init(skillID, skillLv);
    }
}
