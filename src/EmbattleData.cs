/*
 * Holds troop layouts and opponent identity for formation battles and builds per-player sync
 * records before a game starts. PrepareGame picks a path from the DFE mode flags, registers the
 * local player on the left, loads enemy troops into dataList through SaveToCrtList, and then
 * registers an opponent on the right. SaveToOldList and CopyFrom keep left and right snapshots of
 * live troops that can be copied back into dataList. SaveToList writes team A's layout to a text
 * file.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;

public class EmbattleData : Singleton<EmbattleData>
{
    /// <summary>
    /// Opponent identity used by PrepareGame for the right-side player outside GVG; set by the
    /// activity branch of PrepareGame or by FakeData.
    /// </summary>
    public int playerId;
    public string playerName;
    public string country;
    public int guildId;
    public string guildName;
    public string title;
    public int heroId;
    public int heroLv;
    public int activeSkillLv;
    /// <summary>
    /// Troop id to nine per-slot values; FakeData fills every entry with either all zeros or all
    /// ones.
    /// </summary>
    public Dictionary<int, int[]> selfBattleDic;
    public Dictionary<int, int[]> otherBattleDic;

    /// <summary>
    /// dataList is the current enemy layout, kept with x never positive; lDataList and rDataList
    /// are the team A and team B snapshots taken by SaveToOldList.
    /// </summary>
    public List<TroopData> dataList = new List<TroopData>();
    public List<TroopData> lDataList = new List<TroopData>();
    public List<TroopData> rDataList = new List<TroopData>();

    public EmbattleData()
    {
    }

    /// <summary>
    /// Creates the dictionaries if needed and clears them, so repeated calls give the same contents
    /// and a fixed opponent identity.
    /// </summary>
    public void FakeData()
    {
        if (selfBattleDic == null)
        {
            selfBattleDic = new Dictionary<int, int[]>();
        }
        
        if (otherBattleDic == null)
        {
            otherBattleDic = new Dictionary<int, int[]>();
        }
        
        selfBattleDic.Clear();
        otherBattleDic.Clear();

        selfBattleDic[(int)TroopID.Wall] = new int[9];
        selfBattleDic[(int)TroopID.ElfArcher] = new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        selfBattleDic[(int)TroopID.MagicBall] = new int[9];
        selfBattleDic[(int)TroopID.Thunder] = new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        selfBattleDic[(int)TroopID.Wolf] = new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        selfBattleDic[(int)TroopID.Gunner] = new int[9];
        selfBattleDic[(int)TroopID.Rifleman] = new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        selfBattleDic[(int)TroopID.Plane] = new int[9];

        otherBattleDic[(int)TroopID.Wall] = new int[9];
        otherBattleDic[(int)TroopID.Wolf] = new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        otherBattleDic[(int)TroopID.Ninja] = new int[9];
        otherBattleDic[(int)TroopID.Horse] = new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        otherBattleDic[(int)TroopID.Horse2] = new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        otherBattleDic[(int)TroopID.Snake] = new int[9];
        otherBattleDic[(int)TroopID.Plane] = new[] { 1, 1, 1, 1, 1, 1, 1, 1, 1 };
        otherBattleDic[(int)TroopID.Thunder] = new int[9];

        playerId = 110;
        playerName = "haha";
        country = "cn";
        guildId = 0;
        guildName = string.Empty;
        title = string.Empty;
        heroId = (int)HeroID.Lisa;
        heroLv = 1;
        activeSkillLv = 1;
    }

    public void PrepareGame()
    {
        // Sync data is cleared first so entries from an earlier match do not remain in
        // playerSyncDataDic, which is keyed by user id.
        DFE.instance.ClearSyncData();

        if (DFE.instance.embattleActivity) // 活动关卡
        {
            // 本关配置
            LevelData levelData = Singleton<EmbattleConfig>.Instance.GetLevelData(DFE.instance.LevelID);

            // 玩家数据
            PlayerSyncData playerData = Singleton<PlayerData>.Instance.CreateSelfSyncData();
            // Population and money come from the level config, and income is also set to the
            // level's money value.
            playerData.population = (int)levelData.population;
            playerData.money = (int)levelData.money;
            playerData.income = (int)levelData.money;
            playerData.SetPos((int)BattleTeam.Left, true, 1);
            DFE.instance.playerSyncDataDic[playerData.playerUserId] = playerData;

            // 主角数据
            HeroInfo hero = levelData.heroInfo;

            // The level's own troop list becomes the enemy layout, and the fields below give the
            // opponent the level's hero with the room type as its id.
            List<TroopData> list = levelData.levelData;
            SaveToCrtList(list);

            // 敌方数据
            playerId = (int)DFE.instance.roomType;
            playerName = Localization.Get("mode5", true);
            guildId = 0;
            guildName = String.Empty;
            title = String.Empty;
            heroId = hero.id;
            heroLv = hero.level;
            activeSkillLv = hero.skillLV;
        }
        // 观摩榜
        else if (DFE.instance.viewMode)
        {
            // 玩家数据
            PlayerSyncData playerData = PlayerSyncData.Obtain();
            // In view mode the left player is the viewed manor's owner rather than the local
            // player, yet the guild fields come from the local GuildData.
            playerData.playerUserId = DFE.instance.LevelManor.playerID;
            playerData.playerNickName = DFE.instance.LevelManor.nickname;
            playerData.guildId = Singleton<GuildData>.Instance.id;
            playerData.guildName = Singleton<GuildData>.Instance.name;
            playerData.currentHero = DFE.instance.LevelManor.heroInfo.id;
            playerData.heroLv = DFE.instance.LevelManor.heroInfo.level;
            playerData.activeSkillLv = DFE.instance.LevelManor.heroInfo.skillLV;
            playerData.gold = 0;
            playerData.crystal = 0;
            playerData.skillTimes = 0;
            playerData.population = 200;
            playerData.money = 20000;
            playerData.SetPos((int)BattleTeam.Left, true, 1);
            playerData.InitTroopSkillSwitch();
            DFE.instance.playerSyncDataDic[playerData.playerUserId] = playerData;

            // 主角数据
            string  compressString = DFE.instance.LevelManor.formation;
            // The stored formation is a base64 compressed string; once decompressed it is parsed
            // like config level data.
            string levelDataString = MyUtils.DecompressStringFromBase64String(compressString);
            LevelData levelData = EmbattleConfig.ParseLevelData(levelDataString);
            
            // 敌方数据
            List<TroopData> list = levelData.levelData;
            SaveToCrtList(list);
            // This early return means view mode registers no right-side opponent.
            return;
        }
        // 阵型挑战关卡
        else if (DFE.instance.embattleFormation || DFE.instance.embattleGVG) // 玩家数据 
        {
            // 玩家数据
            PlayerSyncData playerData = Singleton<PlayerData>.Instance.CreateSelfSyncData();
            playerData.population = 200;
            playerData.money = 20000;
            playerData.income = playerData.money;
            playerData.SetPos((int)BattleTeam.Left, true, 1);
            DFE.instance.playerSyncDataDic[playerData.playerUserId] = playerData;

            // Formation challenges return here with no opponent or enemy layout; GVG loads the
            // defender's formation and then falls through to register the opponent.
            if (DFE.instance.embattleFormation)
            {
                // 敌人配置将在FormationBattle中生成
                return;
            }
            else if (DFE.instance.embattleGVG)
            {               
                string compressStr = DFE.instance.LevelManor.formation;
                // 为保证新战场支持第一次调整阵型的format不要求为null
                if ( string.IsNullOrEmpty(compressStr) ) {
                    // An empty stored formation falls back to the default formation, so GVG always
                    // has a layout to decompress and parse.
                    compressStr = FormationInfo.Default.data;
                }
                string formationString = MyUtils.DecompressStringFromBase64String(compressStr);
                LevelData levelData = EmbattleConfig.ParseLevelData(formationString);
                SaveToCrtList(levelData.levelData);
            }
        }
        // 自由战斗模式
        else
        {
            // 玩家数据
            PlayerSyncData playerData = Singleton<PlayerData>.Instance.CreateSelfSyncData();

            // Free battle sets no enemy layout, so dataList keeps whatever was last saved, and the
            // opponent below takes its values from the identity fields.
            playerData.population = 200;
            playerData.money = 20000;
            playerData.income = playerData.money;
            playerData.SetPos((int)BattleTeam.Left, true, 1);
            DFE.instance.playerSyncDataDic[playerData.playerUserId] = playerData;
        }

        // 敌方数据
        {    
            // Reached by activity, GVG and free battle. GVG takes the opponent from the manor and
            // the defender guild; the other modes use the identity fields.
            PlayerSyncData playerData = PlayerSyncData.Obtain();
            if (DFE.instance.embattleGVG)
            {
                playerData.playerUserId = DFE.instance.LevelManor.playerID;
                playerData.playerNickName = DFE.instance.LevelManor.nickname;
                playerData.country = Singleton<PlayerData>.Instance.country;
                // Guild fields are set only when a current battle with a defender exists;
                // otherwise they keep whatever Obtain returned.
                if (Singleton<GuildData>.Instance.crtBattleData != null && Singleton<GuildData>.Instance.crtBattleData.defender != null)
                {
                    playerData.guildId = Singleton<GuildData>.Instance.crtBattleData.defender.id;
                    playerData.guildName = Singleton<GuildData>.Instance.crtBattleData.defender.name;
                }
                playerData.currentHero = DFE.instance.LevelManor.heroInfo.id;
                playerData.heroLv = DFE.instance.LevelManor.heroInfo.level;
                playerData.activeSkillLv = DFE.instance.LevelManor.heroInfo.skillLV;
            }
            else
            {
                playerData.playerUserId = playerId;
                // The display name is always the localized mode5 label, whatever playerName holds.
                playerData.playerNickName = Localization.Get("mode5", true);
                playerData.country = Singleton<PlayerData>.Instance.country;
                playerData.guildId = guildId;
                playerData.guildName = guildName;
                playerData.currentHero = heroId;
                playerData.heroLv = heroLv;
                playerData.activeSkillLv = activeSkillLv;
            }               
            playerData.gold = 0;
            playerData.crystal = 0;
            playerData.skillTimes = 0;
            playerData.title = title;
            // The opponent is marked non-AI and placed on the right; title comes from the field in
            // every mode, GVG included.
            playerData.ai = false;
            playerData.SetPos((int)BattleTeam.Right, true, 1);
            playerData.InitTroopSkillSwitch();
            DFE.instance.playerSyncDataDic[playerData.playerUserId] = playerData;                         
        }  
    }

    public void SaveToList()
    {
        // Team A's non-boss troops are grouped by troop id, so each id's positions are written
        // together.
        List<Troop> list = DFE.instance.teamA;
        Dictionary<int, List<TroopData>> troopDic = new Dictionary<int, List<TroopData>>();
        for (int i = 0; i < list.Count; ++i)
        {
            var troop = list[i];
            if (troop.isBoss)
            {
                continue;
            }
            TroopData troopData = new TroopData();
            troopData.id = (byte)troop.troopId;
            troopData.x = (float)troop._x;
            troopData.y = (float)troop._y;
            if (!troopDic.ContainsKey(troopData.id))
            {
                troopDic[troopData.id] = new List<TroopData>();
            }
            troopDic[troopData.id].Add(troopData);
        }
        _saveToFile(troopDic);
    }

    private void _saveToFile(Dictionary<int, List<TroopData>> troopDic)
    {
        // Writes one comma-separated line to embattle.txt under the data path: a fixed four-value
        // header, then for each troop id the id, its count and that many x,y pairs; e.g. two
        // troops of id 3 add ",3,2,x1,y1,x2,y2".
        string path = Path.Combine(Application.dataPath, "embattle.txt");
        FileStream stream = new FileStream(path, FileMode.Create);
        stream.SetLength(0);
        var writer = new StreamWriter(stream, Encoding.Default);
        string str = "1001,1,30,18";
        writer.Write(str);
        foreach (var pair in troopDic)
        {
            int key = (int)pair.Key;
            List<TroopData> list = pair.Value;
            string dataStr = string.Format(",{0},{1}", key, list.Count);
            writer.Write(dataStr);
            for (int i = 0; i < list.Count; ++i)
            {
                TroopData data = list[i];
                string t = string.Format(",{0},{1}", data.x, data.y);
                writer.Write(t);
            }
        }

        writer.Flush();
        writer.Close();
        stream.Close();
    } 

    public void SaveToOldList(bool isLeft)
    {
        // The target snapshot is cleared first and bosses are skipped; team B's x is negated, so a
        // troop at x=4 is stored as -4.
        List<TroopData> tlist = isLeft ? lDataList : rDataList;
        tlist.Clear();

        List<Troop> list = (isLeft) ? DFE.instance.teamA : DFE.instance.teamB;
        for (int i = 0; i < list.Count; ++i)
        {
            Troop troop = list[i];
            if (troop.isBoss)
            {
                continue;
            }
            TroopData troopData = new TroopData();
            troopData.id = (byte)troop.troopId;
            troopData.x = (float)troop._x;
            troopData.y = (float)troop._y;
            if (!isLeft)
            {
                troopData.x *= -1;
            }
            tlist.Add(troopData);
        }
    }

    public void SaveToCrtList(List<TroopData> fromList)
    {
        // A null list returns before the clear, so dataList keeps its previous contents.
        if (fromList == null)
        {
            return;
        }

        dataList.Clear();
        for (int i = 0; i < fromList.Count; ++i)
        {
            TroopData troopData = new TroopData();
            troopData.id = fromList[i].id;
            troopData.x = fromList[i].x;
            troopData.y = fromList[i].y;
            // Positive x is mirrored, so 5 becomes -5 while -3 and 0 stay; entries are new
            // TroopData objects, so dataList does not hold references to the source list's
            // entries.
            if ((float)troopData.x > 0)
            {
                troopData.x = (float)-troopData.x;
            }
            dataList.Add(troopData);
        }
    }

    /// <summary>
    /// Restores the left or right snapshot as the current layout, with SaveToCrtList's mirroring
    /// applied.
    /// </summary>
    public void CopyFrom(bool isLeft)
    {
        List<TroopData> fromList = isLeft ? lDataList : rDataList;
        SaveToCrtList(fromList);
    }
}

/// <summary>
/// The id is a byte, so the (byte) casts in SaveToList and SaveToOldList wrap troop ids above 255.
/// </summary>
[Serializable]
public class TroopData
{
    public ObscuredByte id;
    public ObscuredFloat x;
    public ObscuredFloat y;
}
