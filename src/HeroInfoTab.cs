using UnityEngine;

/// <summary>
/// The info panel of a hero: stats and level. An owned hero levels up for gold (up to the player's
/// level and the game's "hero_level_limit", btn_upgrade) and its active skill for chips
/// (btn_select); a hero not owned is made of chips (btn_upgrade) or tried for its trial time
/// (btn_select, when a trial item 30000 + id exists). A hero on trial offers neither. The skill
/// cell shows its active skill (a click describes it).
/// </summary>
public class HeroInfoTab : EntityInfoTab
{
    public UILabel lbl_level;
    public ActiveSkillCell skill_cell;

    // The stats of the hero's level, as battles build them.
    protected override EnetityInfo GetBattleEntityInfo(int id)
    {
        HeroInfo hero;
        return Singleton<HeroUpgradeProperty>.Instance.GetHeroEnetityWithLV(id, Singleton<PlayerData>.Instance.heroList.TryGetValue(id, out hero) && hero.level > 0 ? hero.level : 1);
    }

    public override void RefreshInfo(int heroID, int trialId = 0)
    {
        base.RefreshInfo(heroID, trialId);
        HeroInfo hero;
        bool owned = Singleton<PlayerData>.Instance.heroList.TryGetValue(heroID, out hero) && hero.level > 0;
        lbl_level.text = Localization.Format("lv-display", owned ? hero.level : 1);
        skill_cell.Init(heroID, heroID, owned ? hero.skillLV : 1);

        if (trialId > 0)
        {
            btn_upgrade.gameObject.SetActive(false);
            btn_select.gameObject.SetActive(false);
        }
        else if (owned)
        {
            bool upgradable = hero.level < (int)Grid.GetGameConfig("hero_level_limit") && UpgradeEnable(heroID);
            btn_upgrade.gameObject.SetActive(upgradable);
            if (upgradable)
            {
                upgrade_txt.text = string.Format("(g){0}\n{1}", GetCost(heroID), Localization.Get("upgrade"));
            }
            btn_select.gameObject.SetActive(hero.skillLV < GlobalConfig.SKILL_LEVEL_MAX);
            select_txt.text = string.Format("(chip){0}\n{1}", GetSkillChip(heroID), Localization.Get("skill-upgrade"));
        }
        else
        {
            btn_upgrade.gameObject.SetActive(true);
            upgrade_txt.text = string.Format("(chip){0}\n{1}", GetCompoundChip(), Localization.Get("compound"));
            btn_select.gameObject.SetActive(Singleton<ItemConfig>.Instance.GetItemProperty(30000 + heroID) != null);
            select_txt.text = Localization.Get("trial");
        }
    }

    bool Owned
    {
        get { return Singleton<PlayerData>.Instance.HasHero(crt_id); }
    }

    protected override void OnClickUpgrade()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        int heroID = crt_id;
        if (!Owned)
        {
            PurchaseWin.Init2(ProductList.HERO_COMPOUND, name_txt.text, "(chip)", GetCompoundChip(), heroID, OnPurchaseFinished);
            return;
        }
        if (!IsUpgradeAffordable(heroID))
        {
            Alert.Init(Localization.Get("not-enough-gold"), () =>
            {
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_EXCHANGE);
            });
            return;
        }
        Alert.Init(Localization.Format("purchase-cost", "(g)" + GetCost(heroID)), () =>
        {
            WebSocketClient.instance.HeroLevelUp(heroID, (s) =>
            {
                if (s)
                {
                    RefreshInfo(heroID);
                    return true;
                }
                return false;
            });
        });
    }

    protected override void OnClickSelect()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        int heroID = crt_id;
        if (Owned)
        {
            PurchaseWin.Init2(ProductList.HERO_UPGRADE, Localization.Get("skill-upgrade"), "(chip)", GetSkillChip(heroID), heroID, () => RefreshInfo(heroID));
            return;
        }
        WebSocketClient.instance.Trial(heroID, (s) =>
        {
            if (s)
            {
                CloseView();
                parent_page.OnPurchaseEntity();
                return true;
            }
            return false;
        });
    }

    /// <summary>
    /// An owned hero below the player's level can be upgraded.
    /// </summary>
    public static bool UpgradeEnable(int heroID)
    {
        HeroInfo hero;
        return Singleton<PlayerData>.Instance.heroList.TryGetValue(heroID, out hero)
            && hero.level < Singleton<PlayerData>.Instance.lv;
    }

    /// <summary>
    /// Gold for the hero's next level.
    /// </summary>
    public static int GetCost(int heroID)
    {
        return Grid.GetHeroUpgradeGold(Singleton<PlayerData>.Instance.heroList[heroID].level);
    }

    public static bool IsUpgradeAffordable(int heroID)
    {
        return Singleton<PlayerData>.Instance.gold >= GetCost(heroID);
    }

    /// <summary>
    /// Chips for the next level of the hero's active skill.
    /// </summary>
    static int GetSkillChip(int heroID)
    {
        ActiveSkillLevelInfo info = Singleton<HeroSkillProperty>.Instance.GetActiveSkillLevelInfo(Singleton<PlayerData>.Instance.heroList[heroID].skillLV);
        return info != null ? info.chip : 0;
    }

    static int GetCompoundChip()
    {
        return Grid.GetGameConfig<int>("hero_compound_chip", 30);
    }
}
