/*
 * Builds a scrollable summary of the current hero's bonuses in three sections: hero level and
 * skills, summed equipment effects, and glyph bonuses for the selected troops. Each section is
 * gathered into one StringBuilder. A title label and a content label are taken from the pooled
 * containers only if the section produced text, and they are stacked downward by their heights.
 * Labels left over from an earlier refresh are moved away at the end, and clicking the cover hides
 * the panel.
 */
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Text;
public class BuffDetailView : MonoBehaviour {
    public GameObject root_go;
    public Transform cover;
    public UILabel tempTitle;
    public UILabel tempContent;
    public UIScrollView scrollview;
    private ListContainer<UILabel> titleContainer;
    private ListContainer<UILabel> contentContainer;

    void Awake()
    {
        // The pools are built around the template labels; RefreshInfo reuses them on each call
        // through Reset, GetObject/MoveNext and UnifyRest.
        titleContainer = new ListContainer<UILabel>(tempTitle);
        contentContainer = new ListContainer<UILabel>(tempContent);

        UIEventListener.Get(cover.gameObject).onClick += OnClickExit;
    }

    public void Show()
    {
        root_go.SetActive(true);
        RefreshInfo();
        scrollview.ResetPosition();
    }

    private void RefreshInfo()
    {
        // startY is a layout cursor that drops by each label's height plus its gap, so sections
        // stack top to bottom; for example, a title 20 high with a gap of 5 puts the next label at
        // -25.
        float startX = 0;
        float startY = 0;
        float titleSpaceY = 5;
        float contentSpaceY = 0;

        titleContainer.Reset();
        contentContainer.Reset();

        HeroInfo heroInfo = Singleton<PlayerData>.Instance.heroList[Singleton<PlayerData>.Instance.currentHero];
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("[10C0EE]" + Localization.Get("skill_target_hero") + Localization.Get("level") + "[-] " + Localization.Format("lv-display", heroInfo.level));
        ActiveSkillInfo active = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill(heroInfo.id);
        // The evolve stage is the skill level divided by the per-stage requirement, rounded up and
        // raised to at least 1; with a requirement of 10, skill levels 0 and 10 give 1, and 11
        // gives 2.
        int evolve = Mathf.CeilToInt((float)heroInfo.skillLV / GlobalConfig.SKILL_EVOLVE_LEVEL_NEED);
        evolve = evolve < 1 ? 1 : evolve;
        sb.AppendLine("[10C0EE]" + Localization.Get("skill_target_hero") + Localization.Get("guild-skill-tab") + "[-] " + Localization.Format("evolve-display", evolve) + " " + active.GetDesc(heroInfo.skillLV, false));
        List<SkillInfo> skills = Singleton<HeroSkillProperty>.Instance.GetHeroSkills(heroInfo.id);
        for (int i = 0; i < skills.Count; ++i)
        {
            var info = skills[i];
            // Only skills whose unlock level is at or below the hero's level are listed.
            if (info.lockLevel <= heroInfo.level)
            {
                sb.AppendLine(Singleton<HeroSkillProperty>.Instance.GetDescription(info, "10C0EE"));
            }
        }
        // The hero section always has text here, because two lines were appended unconditionally
        // above.
        if (sb.Length > 0)
        {
            var titleLab = GetNewTitle(Localization.Get("skill_target_hero"));
            titleLab.transform.localPosition = new Vector3(startX, startY, 0);
            startY -= titleSpaceY + titleLab.height;

            var contentLab = GetNewContent(sb.ToString());
            contentLab.transform.localPosition = new Vector3(startX, startY, 0);
            startY -= contentSpaceY + contentLab.height;
            // Clearing the builder lets the next section start empty, so it is skipped if it adds
            // nothing.
            sb.Remove(0, sb.Length);
        }
        //装备
        Dictionary<int, float> targetDict = new Dictionary<int, float>();
        Dictionary<int, AEquipmentEffect> effectDict = new Dictionary<int, AEquipmentEffect>();
        // Sums each effect type across all equipped items and keeps the first effect seen of each
        // type for its target string. Values are indexed by item level minus one, so a level 1
        // item reads valueList[0], and two items adding 0.1 and 0.2 to one type give 0.3.
        foreach (var kv in heroInfo.equip)
        {
            // Empty slots, and uids not found among the player's items, are skipped.
            if (string.IsNullOrEmpty(kv.Value))
                continue;
            var itemInfo = Singleton<PlayerData>.Instance.FindItemByUid(kv.Value);
            if (itemInfo == null)
                continue;
            var effectData = Singleton<EquipmentConfig>.Instance.GetConfig(itemInfo.item);
            foreach (var effect in effectData.effectList)
            {
                int key = (int)effect.type;
                if (effectDict.ContainsKey(key))
                {
                    // Both dictionaries gain their keys together in the else branch, so a key
                    // found in effectDict is also in targetDict.
                    targetDict[key] += effect.valueList[itemInfo.level - 1];
                }
                else
                {
                    effectDict[key] = effect;
                    targetDict[key] = effect.valueList[itemInfo.level - 1];
                }
            }
        }
        foreach (var kv in effectDict)
        {
            sb.AppendLine(MyUtils.GetEffectDesc((HeroSkillBase.SkillType)kv.Key, targetDict[kv.Key], kv.Value.targetString, "10C0EE"));
        }
        if (sb.Length > 0)
        {
            var titleLab = GetNewTitle(Localization.Get("equip"));
            titleLab.transform.localPosition = new Vector3(startX, startY, 0);
            startY -= titleSpaceY + titleLab.height;

            var contentLab = GetNewContent(sb.ToString());
            contentLab.transform.localPosition = new Vector3(startX, startY, 0);
            startY -= contentSpaceY + contentLab.height;
            sb.Remove(0, sb.Length);
        }
        //纹章
        targetDict.Clear();
        foreach (var s in Singleton<PlayerData>.Instance.troopSelected)
        {
            targetDict[s] = 0;
        }
        // Reads the glyph ids on the active glyph page; ids of 0 or less are skipped as empty.
        var ids = Singleton<PlayerData>.Instance.glyphsList[Singleton<PlayerData>.Instance.glyphsPage];
        for (int i = 0; i < ids.Count; ++i)
        {
            int id = ids[i];
            if (id > 0)
            {
                GlyphsConfigExpand ce = Grid.GetGlyphsConfig(id);
                if (ce == null) continue;
                if (targetDict.ContainsKey((int)ce.troop))
                {
                    targetDict[(int)ce.troop] += ce.value;
                }
            }
        }
        foreach (var kv in targetDict)
        {
            // Troops whose glyph total is not positive produce no line.
            if (kv.Value <= 0) continue;
            var et = Grid.GetEnetityInfoByID(kv.Key);
            // The description key depends on the troop's anti-type: flyer or turret, land or
            // amphibian, or any other. The sum is printed as a current-culture percentage, so 0.15
            // shows as about 15.00 %.
            if (et.antiType == TroopAntiType.Flyer || et.antiType == TroopAntiType.Turret)
            {
                sb.AppendLine(string.Format("[10C0EE]{0}[-] {1}", Localization.Get(et.name), Localization.Format("skill_des_114", string.Empty, string.Format("{0:p}", kv.Value))));
            }
            else if (et.antiType == TroopAntiType.Land || et.antiType == TroopAntiType.Amphibians)
            {
                sb.AppendLine(string.Format("[10C0EE]{0}[-] {1}", Localization.Get(et.name), Localization.Format("skill_des_113", string.Empty, string.Format("{0:p}", kv.Value))));
            }
            else
            {
                sb.AppendLine(string.Format("[10C0EE]{0}[-] {1}", Localization.Get(et.name), Localization.Format("skill_des_111", string.Empty, string.Format("{0:p}", kv.Value))));
            }

        }
        if (sb.Length > 0)
        {
            var titleLab = GetNewTitle(Localization.Get("glyphs"));
            titleLab.transform.localPosition = new Vector3(startX, startY, 0);
            startY -= titleSpaceY + titleLab.height;

            var contentLab = GetNewContent(sb.ToString());
            contentLab.transform.localPosition = new Vector3(startX, startY, 0);
            startY -= contentSpaceY + contentLab.height;
            sb.Remove(0, sb.Length);
        }

        // Labels not used in this refresh are moved out of view rather than destroyed.
        titleContainer.UnifyRest(MyUtils.MoveAway);
        contentContainer.UnifyRest(MyUtils.MoveAway);
        scrollview.ResetPosition();
    }

    UILabel GetNewTitle(string str)
    {
        // Takes the current pooled label and advances the pool cursor, so each call within one
        // refresh returns a different label.
        var lab = titleContainer.GetObject();
        titleContainer.MoveNext();

        lab.text = str;
        return lab;
    }

    UILabel GetNewContent(string str)
    {
        var lab = contentContainer.GetObject();
        contentContainer.MoveNext();

        lab.text = str;
        return lab;
    }
    void OnClickExit(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        root_go.SetActive(false);
    }
}
