/*
 * Extends the troop icon with an evolution-level label and a halo. Every base setter hides both,
 * and SetTroopID also tints them white or gray to match the enabled state. Only a later SetDetail
 * call reveals the level label and may swap the frame by glyph level. A static helper checks
 * whether the current hero's unlocked skills target a given troop.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// 详细信息界面的单位Icon
/// </summary>
public class TroopDetailIcon : TroopIcon
{
	public UILabel lbl_evo_lv;
	public UISprite spr_halo;

	public override void SetTroopID(int id, bool enable = true, bool circleIcon = false)
	{
		base.SetTroopID(id, enable, circleIcon);
		HideDetail();
		if (enable)
		{
			// The tint is set even while the parts are hidden, so it already matches when
			// SetDetail shows the label.
			if (lbl_evo_lv != null) lbl_evo_lv.color = Color.white;
			if (spr_halo != null) spr_halo.color = Color.white;
		}
		else
		{
			if (lbl_evo_lv != null) lbl_evo_lv.color = Color.gray;
			if (spr_halo != null) spr_halo.color = Color.gray;
		}
	}

	public override void SetHeroInfo(HeroInfo info)
	{
		base.SetHeroInfo(info);
		HideDetail();
	}

	public override void SetChipID(int id, bool circleIcon = false)
	{
		base.SetChipID(id, circleIcon);
		HideDetail();
	}

	private void HideDetail()
	{
		if (lbl_evo_lv != null) lbl_evo_lv.gameObject.SetActive(false);
		if (spr_halo != null) spr_halo.gameObject.SetActive(false);
	}

	public void SetDetail(EnetityInfo info)
	{
		// The level label appears only for a glyph level above 0; otherwise it stays hidden by the
		// setters.
		if (lbl_evo_lv != null && (int)info.glyphsLv > 0)
		{
			lbl_evo_lv.gameObject.SetActive(true);
			lbl_evo_lv.text = Localization.Format("lv-display", info.glyphsLv);
		}

		if (spr_halo != null)
		{
			spr_halo.gameObject.SetActive(false);
		}

		// Heroes keep the frame chosen by SetHeroInfo; only a visible frame on a non-hero entity
		// is replaced.
		if (spr_icon_frame != null && spr_icon_frame.gameObject.activeSelf && !info.IsHero())
		{
			spr_icon_frame.spriteName = MyUtils.GetTroopFrame((int)info.glyphsLv);
		}
	}

    /// <summary>
    /// 检查当前使用的英雄是否有技能能影响当前士卡
    /// </summary>
    /// <param name="troopId"></param>
    /// <returns></returns>
    public static bool HasHeroSkillEffect(int troopId)
    {
        // Without a connection the check uses the fixed hero id 1001 at level 1.
        int cur_hero_id = WebSocketClient.instance.IsConnected ? Singleton<PlayerData>.Instance.currentHero : 1001;
        int cur_hero_lv = WebSocketClient.instance.IsConnected ? Singleton<PlayerData>.Instance.GetHeroLevel(cur_hero_id) : 1;
        var ls = Singleton<HeroSkillProperty>.Instance.GetHeroSkills(cur_hero_id);
        for (int i = 0; i < ls.Count; i++)
        {
            var skill = ls[i];
            if (skill == null)
            {
                continue;
            }
            // Null entries are skipped, and so are skills whose lockLevel is above the hero's
            // level.
            if (cur_hero_lv < (int)skill.lockLevel)
            {
                continue;
            }
            if (skill.targetList.Contains(troopId))
            {
                return true;
            }
        }
        return false;
    }
}
