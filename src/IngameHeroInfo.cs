/*
 * Fills an in-game panel with one player's hero: name with level or HR, stat rows, skill buffs,
 * active skill, icon frame and equipment. SetHeroInfo reads a PlayerSyncData and compares its
 * stats with base stats for the hero's level. When the WebSocket client is connected the stats
 * come from Grid; otherwise they are built from HeroUpgradeProperty. Equipment comes from RoomData
 * in room mode, or from the local PlayerData for the connected local player; every other case
 * shows empty slots. Both exit buttons notify ON_HIDE_INGAME_PLAYER_INFO and then hide the root.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class IngameHeroInfo : MonoBehaviour
{
    public GameObject go_root;
    public TroopIcon icon;
    public PropertyCell[] properties;
    public UILabel lbl_name;
    public UIButton btn_exit;
    public UIButton btn_exit_bg;
    public UISprite[] buff_sprites;
    public UILabel[] buff_des;
    public IconBase[] equip_icons;
    public ActiveSkillCell skill_cell;

    void Awake()
    {
        btn_exit.onClick.Add(new EventDelegate(OnClickExit));
        btn_exit_bg.onClick.Add(new EventDelegate(OnClickExit));
    }

    public void SetHeroInfo(PlayerSyncData playerData)
    {
        var textLv = Localization.Get("level");
        var skillLv = playerData.activeSkillLv;
        var cfgId = playerData.currentHero;
        var troopID = playerData.currentHero;
        var heroLv = playerData.heroLv;
        var HrLv = playerData.heroHr;
        go_root.SetActive(true);
        EnetityInfo info = null;
        // Set only when info is built locally, so only that copy is released at the end; the info
        // taken from Grid is not released here.
        var destroyInfo = false;
        if (WebSocketClient.instance.IsConnected)
        {
            info = Grid.GetBattleEnetityInfo(playerData.playerUserId, troopID, heroLv);
        }
        else
        {
            info = Singleton<HeroUpgradeProperty>.Instance.GetHeroEnetityWithLV(troopID, heroLv);
            destroyInfo = true;
        }

        // Base stats at the same level are fetched separately and released as soon as the property
        // rows have used them.
        var baseInfo = Singleton<HeroUpgradeProperty>.Instance.GetHeroEnetityWithLV(troopID, heroLv);

        // A positive HR replaces the level text with the localized HR text; both second lines use
        // colored markup closed by [-].
        if (HrLv > 0)
        {
            lbl_name.text = string.Format("{0}\n[00A9DF]{1}[-]", playerData.playerNickName, Localization.Format("hr-display", HrLv));
        }
        else
        {
            lbl_name.text = string.Format("{0}\n[00A9DF]{1} {2}[-]", playerData.playerNickName, textLv, heroLv);
        }
        for (int i = 0; i < properties.Length; i++)
        {
            var it = properties[i];
            if (it == null) continue;
            it.SetTroop(info, baseInfo);
        }
        baseInfo.Release();

        var skills = Singleton<HeroSkillProperty>.Instance.GetHeroSkills(troopID);
        // buff_sprites and buff_des are indexed per skill, so each must hold at least skills.Count
        // entries. A skill whose lockLevel is above heroLv is greyed and shows the level that
        // activates it, for example lockLevel 10 on a level 7 hero.
        for (int i = 0; i < skills.Count; i++)
        {
            var skill = skills[i];
            buff_sprites[i].spriteName = string.Format("troop_{0}", skill.targetList[0]);
            if (skill.lockLevel <= heroLv)
            {
                buff_sprites[i].color = Color.white;
                buff_des[i].text = string.Format("{0}", Singleton<HeroSkillProperty>.Instance.GetDescription(skills[i]));
            }
            else
            {
                buff_sprites[i].color = Color.grey;
                buff_des[i].text = string.Format("[666666]{0}\n({1})[-]",
                    Singleton<HeroSkillProperty>.Instance.GetDescription(skills[i]),
                    Localization.Format("activate-text", Localization.Format("lv-display", skill.lockLevel)));
            }
        }

        skill_cell.Init(cfgId, cfgId, skillLv);

        icon.SetTroopID(troopID);
        // Max skill level wins over max hero level: max skill gives icon_frame_3, max hero level
        // alone gives icon_frame_2, and anything else gives icon_frame_1.
        if (skillLv >= GlobalConfig.SKILL_LEVEL_MAX)
        {
            icon.spr_icon_frame.spriteName = "icon_frame_3";
        }
        else if (heroLv >= GlobalConfig.HERO_LEVEL_MAX)
        {
            icon.spr_icon_frame.spriteName = "icon_frame_2";
        }
        else
        {
            icon.spr_icon_frame.spriteName = "icon_frame_1";
        }


        if (!DFE.instance.IsSingleMode())//room mode
        {
            var serverPlayers = Singleton<RoomData>.Instance.players;
            // Room players are matched by user id; no match or no equip map gives empty slots.
            var playerInfo = serverPlayers.Find(obj => obj.id.Equals(playerData.playerUserId));
            if (playerInfo != null && playerInfo.hero.equip != null)
            {
                _refreshEquipIcons(playerInfo.hero.equip, playerInfo.package);
            }
            else
            {
                _refreshEquipIcons(null, null);
            }
        }
        else if (WebSocketClient.instance.IsConnected && playerData.playerUserId.Equals(Singleton<PlayerData>.Instance.id)) //single mode
        {
            var heroInfo = Singleton<PlayerData>.Instance.heroList[Singleton<PlayerData>.Instance.currentHero];
            if (heroInfo != null && heroInfo.equip != null)
            {
                _refreshEquipIcons(heroInfo.equip, Singleton<PlayerData>.Instance.package);
            }
            else
            {
                _refreshEquipIcons(null, null);
            }
        }
        else
        {
            _refreshEquipIcons(null, null);
        }


        // Released only after the last use of info, because the property rows read it above.
        if (destroyInfo)
        {
            info.Release();
        }
    }

    /// <summary>
    /// Slot keys are 1-based strings matched to 0-based icons, so key "1" fills equip_icons[0] and
    /// "2" fills equip_icons[1]. A missing key or an empty uid leaves the icon empty, and a uid not
    /// in package passes the null Find result to SetItemInfo.
    /// </summary>
    private void _refreshEquipIcons(Dictionary<string, string> equipSlots, List<ItemInfo> package)
    {
        if (equipSlots == null || package == null)
        {
            for (int i = 0; i < equip_icons.Length; i++)
            {
                equip_icons[i].SetEmpty();
            }
            return;
        }

        for (int i = 0; i < equip_icons.Length; i++)
        {
            var slotStr = (i + 1).ToString();
            if (equipSlots.ContainsKey(slotStr))
            {
                var uid = equipSlots[slotStr];
                if (string.IsNullOrEmpty(uid))
                {
                    equip_icons[i].SetEmpty();
                }
                else
                {
                    ItemInfo itemInfo = package.Find(obj => obj.id.Equals(uid));
                    equip_icons[i].SetItemInfo(itemInfo);

                }
            }
            else
            {
                equip_icons[i].SetEmpty();
            }
        }
    }

    private void OnClickExit()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.ON_HIDE_INGAME_PLAYER_INFO);
        Hide();
    }

    public void Show()
    {
        go_root.SetActive(true);
    }

    public void Hide()
    {
        go_root.SetActive(false);
    }
}
