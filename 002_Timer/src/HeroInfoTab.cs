using UnityEngine;

/// <summary>
/// The info panel of a hero: stats, level and the upgrade for gold. A hero can be upgraded up to
/// the player's level (and the game's "hero_level_limit").
/// </summary>
public class HeroInfoTab : EntityInfoTab
{
    public UILabel lbl_level;

    public override void RefreshInfo(int heroID, int trialId = 0)
    {
        base.RefreshInfo(heroID, trialId);
        HeroInfo hero;
        bool owned = Singleton<PlayerData>.Instance.heroList.TryGetValue(heroID, out hero);
        lbl_level.text = Localization.Format("lv-display", owned ? hero.level : 1);

        // Heroes are chosen in the hero list, so this panel has no select button.
        btn_select.gameObject.SetActive(false);
        bool upgradable = owned && trialId <= 0
            && hero.level < (int)Grid.GetGameConfig("hero_level_limit") && UpgradeEnable(heroID);
        btn_upgrade.gameObject.SetActive(upgradable);
        if (upgradable)
        {
            upgrade_txt.text = string.Format("(g){0}\n{1}", GetCost(heroID), Localization.Get("upgrade"));
        }
    }

    protected override void OnClickUpgrade()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        int heroID = crt_id;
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
}
