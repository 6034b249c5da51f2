using System;
using System.Collections.Generic;

/// <summary>
/// Keeps each player's passive skills (hero, equipment, halo) and glyphs, and the battle stats of
/// every unit that they give: Grid.GetBattleEnetityInfo(playerId, troopId) reads them.
/// </summary>
public static class HeroSkillController
{
    private static Dictionary<int, PlayerSkillData> s_skillDic = new Dictionary<int, PlayerSkillData>();
    private static Dictionary<int, PlayerGlyphsData> s_glyphsDic = new Dictionary<int, PlayerGlyphsData>();

    /// <summary>
    /// The local player's data for the lobby pages: the current hero, its equipment, the selected
    /// halo and the current glyph page.
    /// </summary>
    public static void CreateCurrentSkillData()
    {
        var pd = Singleton<PlayerData>.Instance;
        var equips = new List<ItemInfo>();
        if (pd.heroList != null && pd.heroList.ContainsKey(pd.currentHero) && pd.heroList[pd.currentHero].equip != null)
        {
            foreach (var uid in pd.heroList[pd.currentHero].equip.Values)
            {
                ItemInfo item = string.IsNullOrEmpty(uid) ? null : pd.FindItemInPackage(uid);
                if (item != null)
                {
                    equips.Add(item);
                }
            }
        }

        _create(pd.id, pd.currentHero, pd.GetHeroLevel(pd.currentHero), equips, pd.selectHaloInfo, _currentGlyphs(pd));
    }

    /// <summary>
    /// One entry for every player of the battle. Room players bring their equipment, halo and
    /// glyphs; the local player outside a room uses its own; the AI has its hero's skills only.
    /// </summary>
    public static void CreateSkillData()
    {
        var pd = Singleton<PlayerData>.Instance;
        foreach (PlayerSyncData psd in DFE.instance.playerSyncDataDic.Values)
        {
            ServerRoomPlayer roomPlayer = Singleton<RoomData>.Instance.players.Find(p => p.id == psd.playerUserId);
            if (roomPlayer != null)
            {
                _create(psd.playerUserId, psd.currentHero, psd.heroLv, roomPlayer.package, roomPlayer.halo, roomPlayer.glyphs);
            }
            else if (psd.playerUserId == pd.id && psd.currentHero == pd.currentHero)
            {
                CreateCurrentSkillData();
            }
            else
            {
                _create(psd.playerUserId, psd.currentHero, psd.heroLv, null, null, null);
            }
        }
    }

    public static void ReleaseSkillData()
    {
        foreach (var data in s_skillDic.Values)
        {
            data.Release();
        }

        foreach (var data in s_glyphsDic.Values)
        {
            data.Release();
        }

        s_skillDic.Clear();
        s_glyphsDic.Clear();
        Grid.ClearBattleEnetityInfos();
    }

    /// <summary>
    /// Applies the player's skills of one type and handler class to data for the unit troopID. A
    /// player without skill data changes nothing.
    /// </summary>
    public static void DoEffect(int playerID, int troopID, Type handlerType, HeroSkillBase.SkillType type, ref object data)
    {
        PlayerSkillData skillData;
        if (s_skillDic.TryGetValue(playerID, out skillData))
        {
            skillData.DoEffect(troopID, handlerType, type, ref data);
        }
    }

    public static void DoGlyphs(int playerID, int troopID, HeroSkillBase.SkillType type, ref object data)
    {
        PlayerGlyphsData glyphsData;
        if (s_glyphsDic.TryGetValue(playerID, out glyphsData))
        {
            glyphsData.DoEffect(troopID, type, ref data);
        }
    }

    private static List<int> _currentGlyphs(PlayerData pd)
    {
        var ids = new List<int>();
        if (pd.glyphsPage < pd.glyphsList.Count)
        {
            foreach (int id in pd.glyphsList[pd.glyphsPage])
            {
                ids.Add(id);
            }
        }

        return ids;
    }

    /// <summary>
    /// Replaces the player's data, then rebuilds its battle stats: fresh copies of the table rows
    /// with the stat skills and the glyphs applied once.
    /// </summary>
    private static void _create(int playerID, int heroID, int heroLv, List<ItemInfo> equips, HaloInfo halo, List<int> glyphs)
    {
        _release(playerID);

        var skillData = PlayerSkillData.Obtain();
        skillData.Initial(heroID, heroLv);
        skillData.Initial(equips);
        skillData.Initial(halo);
        s_skillDic[playerID] = skillData;

        var glyphsData = PlayerGlyphsData.Obtain();
        if (glyphs != null)
        {
            glyphsData.Initial(glyphs);
        }
        s_glyphsDic[playerID] = glyphsData;

        Grid.PushBattleEnetityInfo(playerID, heroID, heroLv);
        foreach (EnetityInfo raw in Grid.eneityInfos)
        {
            object info = Grid.GetBattleEnetityInfo(playerID, raw.id, heroLv);
            skillData.DoEffect(raw.id, typeof(HeroSkillBase), HeroSkillBase.SkillType.None, ref info);
            glyphsData.DoEffect(raw.id, HeroSkillBase.SkillType.None, ref info);
        }
    }

    private static void _release(int playerID)
    {
        if (s_skillDic.ContainsKey(playerID))
        {
            s_skillDic[playerID].Release();
            s_skillDic.Remove(playerID);
        }

        if (s_glyphsDic.ContainsKey(playerID))
        {
            s_glyphsDic[playerID].Release();
            s_glyphsDic.Remove(playerID);
        }
    }
}
