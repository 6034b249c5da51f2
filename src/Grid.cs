/*
 * Lazily loads and caches game configuration tables as static arrays, and answers lookups against
 * them. Most getters check whether their cached field is null and, if so, call OnConfigUpdated
 * with a table key; that method parses the named table from ConfigManager through CSV.ToClassArray
 * and stores the result. The troop table also builds an id dictionary and hero, troop and
 * anti-type id lists. The game settings table fills a key-to-value dictionary and pushes derived
 * ad cooldowns and limits, a critical factor and gravity into other components. A separate
 * dictionary keyed by "player_entity" holds per-battle entity copies, which are released when they
 * are replaced or cleared.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class Grid {

    public const int TROOP_SOLDIER_START_ID = 0;
    /// <summary>
    /// The troop reload registers hero skills only for ids strictly greater than this value, so an
    /// entity with id 1000 itself gets no skills registered there.
    /// </summary>
    public const int TROOP_HERO_START_ID = 1000;
    public const int TROOP_HERO_END_ID = 10000;

    /// <summary>
    /// Filled from the troop table by OnConfigUpdated. A reload passes each old entry to Release
    /// before the array is replaced, so callers should not hold on to entries across a reload.
    /// </summary>
    public static EnetityInfo[] eneityInfos;
    /// <summary>
    /// Maps an entity id to its entry and is rebuilt on every troop reload. If two rows share an
    /// id, the later row wins.
    /// </summary>
    public static Dictionary<int, EnetityInfo> enetityDic;
    public static ShopProductInfo[] shopProductInfos;
    private static GuildLevelConfig[] guildLevelConfig;
    private static GameConf[] gameConfigs;
    /// <summary>
    /// Built from gameConfigs on every game settings reload. Values stay as strings and are parsed
    /// on each GetGameConfig call.
    /// </summary>
    private static Dictionary<string, ObscuredString> gameConfigDic;
    private static ChestConfig[] chestConfigs;
    private static ChestBonusConfig[] chestBonusConfigs;
    private static ActivityInfo[] activityInfos;
    private static GlyphsConfig[] glyphsConfigs;
    /// <summary>
    /// Holds one entry per glyph row per level, so it has row count × glyphs_level_limit entries.
    /// It is set back to null whenever the glyph table reloads.
    /// </summary>
    private static List<GlyphsConfigExpand> glyphsConfigExpands;
    private static GlyphsSeatConfig[] glyphsSeatConfigs;
    private static GuildSkillConfig[] guildSkillConfigs;
    private static ArenaConfig[] arenaConfigs;
    private static AchievementConfig[] achievementConfig;
    private static DailyTaskConfig[] dailyTaskConfig;
    private static CheckInTaskConfig[] checkinTaskConfig;
    private static LevelTaskConfig[] levelTaskConfig;
    private static GlyphsPageConfig[] glyphsPageConfig;
    private static SeasonBonusConfig[] seasonBonusConfig;
    private static ChallengeConfig[] challengeConfig;
    private static HeroUpgradeCost[] heroUpgradeCosts;
    private static TitleConfig[] titleConfig;
    private static GlyphsExploreConfig[] glyphsExploreConfig;
    private static WheelConfig[] wheelConfig;
    private static EquipPosConfig[] equipPosConfig;
    private static BlackMarketConfig[] blackMarketConfig;
    private static HrPointConfig[] hrPointConfig;
    private static MentorLevelConfig[] mentorLevelConfig;
    private static ApprenticeTaskConfig[] apprenticeTaskConfig;
    private static GuildPermissionConfig[] guildPermissionConfig;
    private static GoodyBagConfig[] goodyBagConfig;
    private static ExploreConfig[] exploreConfig;
    private static ChargeConfig[] chargeConfiig;
    private static VIPConfig[] vipConfig;
    /// <summary>
    /// Maps an entity id to its cost for SortTroopList. It is built on first use from the entities
    /// loaded at that time, and OnConfigUpdated does not clear it.
    /// </summary>
    private static Dictionary<int, int> costDic;

    public static VIPConfig[] GetVIPConfigs() {
        // The first access parses the table. Later calls reuse the cached array until
        // OnConfigUpdated("vipconfig") runs again.
        if (vipConfig == null) {
            OnConfigUpdated("vipconfig");
        }
        return vipConfig;
    }

    public static VIPConfig GetVIPConfig(int id) {
        if (vipConfig == null) {
            OnConfigUpdated("vipconfig");
        }
        // Linear search that returns the first row with this id, or null if there is none.
        foreach (VIPConfig item in vipConfig) {
            if (item.id == id) {
                return item;
            }
        }
        return null;
    }

    public static int GetVIPLevel(int charge) {
        if (vipConfig == null) {
            OnConfigUpdated("vipconfig");
        }
        int ret = 0;
        // Returns the highest id among rows whose charge threshold is met, whatever the row order.
        // With rows (1, 0), (2, 100), (3, 500) and charge 300, the result is 2. It is 0 when no
        // threshold is met.
        foreach (VIPConfig item in vipConfig) {
            if (charge >= item.charge) {
                ret = ret > item.id ? ret : item.id;
            }
        }
        return ret;
    }

    /// <summary>
    /// Any row of that type whose threshold is met grants the right. GetVIPRightsValue returns
    /// the value of the highest threshold met, whatever the row order.
    /// </summary>
    public static bool HasVIPRights(int charge, string type) {
        if (vipConfig == null) {
            OnConfigUpdated("vipconfig");
        }
        foreach (VIPConfig item in vipConfig) {
            if (item.type == type && charge >= item.charge) {
                return true;
            }
        }
        return false;
    }

    public static string GetVIPRightsValue(int charge, string type) {
        if (vipConfig == null) {
            OnConfigUpdated("vipconfig");
        }
        VIPConfig best = null;
        foreach (VIPConfig item in vipConfig) {
            // Strict > keeps the first row when two rows have equal thresholds. With rows of this
            // type at charge 100 ("a") and 300 ("b"), charge 350 gives "b" and charge 50 gives
            // null.
            if (item.type == type && charge >= item.charge && (best == null || item.charge > best.charge)) {
                best = item;
            }
        }
        return best == null ? null : best.value;
    }

    public static bool hasResultPageForceAds {
        get {
            PlayerData pd = Singleton<PlayerData>.Instance;
            // A missing PlayerData counts as forced ads. The boundary is inclusive, so charge 60
            // returns true and charge 61 returns false.
            if (pd == null || pd.charge <= 60) {
                return true;
            }
            return false;

        }
    }

    //interface for table 'ChargeConfig'
    public static ChargeConfig[] GetChargeConfig(){
        if(null == chargeConfiig){
            OnConfigUpdated("chargeconfig");
        }
        return chargeConfiig;
    }

    //interface for table 'exploreConfii'
    public static ExploreConfig[] GetExploreConfig(){
        if(null == exploreConfig){
            OnConfigUpdated("exploreconfig");
        }
        return exploreConfig;
    }

    //interface for table 'GoodyBagConfig'
    public static GoodyBagConfig[] GetGoodyBagConfig(){
        if(null == goodyBagConfig){
            OnConfigUpdated("goodybagconfig");
        }
        return goodyBagConfig;
    }

    //interface for table 'GuildPermissionConfig'
    public static bool CheckGuildPermission(GuildMember.Permission permission, string operation){
        if(null == guildPermissionConfig){
            OnConfigUpdated("guildpermissionconfig");
        }
        // Only the first row whose id equals the permission's integer value is checked. The method
        // returns from inside that match whatever the operation is.
        for(int i = 0; i < guildPermissionConfig.Length; i ++){
            if(guildPermissionConfig[i].id == (int)permission){
                int tmp = 0;
                // An operation string that is not listed leaves tmp at 0, so it is denied. A
                // column grants the operation only when it holds exactly 1.
                switch(operation){
                    case "rename":
                        tmp = guildPermissionConfig[i].rename;
                        break;
                    case "notice":
                        tmp = guildPermissionConfig[i].notice;
                        break;
                    case "upgrade":
                        tmp = guildPermissionConfig[i].upgrade;
                        break;
                    case "joinlimit":
                        tmp = guildPermissionConfig[i].joinlimit;
                        break;
                    case "allow":
                        tmp = guildPermissionConfig[i].allow;
                        break;
                    case "kick":
                        tmp = guildPermissionConfig[i].kick;
                        break;
                    case "skill":
                        tmp = guildPermissionConfig[i].skill;
                        break;
                }
                return tmp == 1;
            }
        }
        // A permission with no matching row is denied.
        return false;
    }

    //interface for table 'ApprenticeTask'
    public static ApprenticeTaskConfig GetApprenticeTaskConfig(int id){
        if(null == apprenticeTaskConfig){
            OnConfigUpdated("apprenticetaskconfig");
        }
        for(int i = 0; i < apprenticeTaskConfig.Length; i ++){
            if(apprenticeTaskConfig[i].id == id){
                return apprenticeTaskConfig[i];
            }
        }
        return null;
    }

    //interface for table 'MentorLevel'
    public static MentorLevelConfig GetMentorConfig(int point){
        if(null == mentorLevelConfig){
            OnConfigUpdated("mentorlevelconfig");
        }
        // Scans from the last row back and returns the first row whose point is at or below the
        // given value, so rows must be in ascending point order. With points 0, 100, 300, a point
        // of 150 gives the 100 row. Below every threshold the result is null.
        for(int i = mentorLevelConfig.Length - 1; i >= 0; i --){
            if(point >= mentorLevelConfig[i].point){
                return mentorLevelConfig[i];
            }
        }
        return null;
    }

    //interface for table 'HrPoint'
    public static int GetHrLevel(int point){
        if(null == hrPointConfig){
            OnConfigUpdated("hrpointconfig");
        }
        int maxLevel = 0;
        for(int i = 0; i < hrPointConfig.Length; i ++){
            // Takes the largest hr among rows whose point threshold is met, so row order does not
            // matter. It returns 0 when none is met.
            if(point >= hrPointConfig[i].point && hrPointConfig[i].hr > maxLevel){
                maxLevel = hrPointConfig[i].hr;
            }
        }
        return maxLevel;
    }

    //interface for table 'HrPoint'
    public static int GetHrPoint(int hr){
        if(null == hrPointConfig){
            OnConfigUpdated("hrpointconfig");
        }
        for(int i = 0; i < hrPointConfig.Length; i ++){
            // Returns the point of the first row with this hr. A missing hr returns 0, which looks
            // the same as a row whose point is 0.
            if(hr == hrPointConfig[i].hr){
                return hrPointConfig[i].point;
            }
        }
        return 0;
    }

    public static int GetHrMaxLevel() {
        if(null == hrPointConfig){
            OnConfigUpdated("hrpointconfig");
        }
        int hrMax = 0;
        // Maximum hr over all rows. An empty table gives 0.
        for(int i = 0; i < hrPointConfig.Length; i ++){
            if(hrMax < hrPointConfig[i].hr){
                hrMax = hrPointConfig[i].hr;
            }
        }
        return hrMax;
    }

    //interface for table 'BlackMarketConfig'
    public static BlackMarketConfig GetBlackMarketByID(int id){
        if(null == blackMarketConfig){
            OnConfigUpdated("blackmarketconfig");
        }
        for(int i = 0; i < blackMarketConfig.Length; i ++){
            if(blackMarketConfig[i].id == id){
                return blackMarketConfig[i];
            }
        }
        return null;
    }

    public static EquipPosConfig GetEquipPosConfig(string pos){
        if(null == equipPosConfig){
            OnConfigUpdated("equipposconfig");
        }
        for(int i = 0; i < equipPosConfig.Length; i ++){
            // Slot ids are strings here and are compared by value.
            if(equipPosConfig[i].id == pos){
                return equipPosConfig[i];
            }
        }
        return null;
    }

    public static WheelConfig[] GetWheelConfig(){
        if(null == wheelConfig){
            OnConfigUpdated("wheelconfig");
        }
        return wheelConfig;
    }

    //interface for table 'GlyphsExploreConfig'.
    public static GlyphsExploreConfig GetGlyphsExploreConfig(int id){
        // Calls the array overload only to make sure the table is loaded. Its return value is
        // ignored and the field is read directly.
        GetGlyphsExploreConfig();
        for(int i = 0; i < glyphsExploreConfig.Length; i ++){
            if(glyphsExploreConfig[i].id == id){
                return glyphsExploreConfig[i];
            }
        }
        return null;
    }

    public static GlyphsExploreConfig[] GetGlyphsExploreConfig(){
        if(null == glyphsExploreConfig){
            OnConfigUpdated("glyphsexploreconfig");
        }
        return glyphsExploreConfig;
    }

    //interface for table 'TitleConfig'
    public static TitleConfig[] GetTitleConfig() {
        if (null == titleConfig) {
            OnConfigUpdated("titleconfig");
        }
        return titleConfig;
    }

    //interface for table 'ChallengeConfig'
    public static ChallengeConfig[] GetChallengeConfigs() {
        if (null == challengeConfig) {
            OnConfigUpdated("challengeconfig");
        }
        return challengeConfig;
    }

    //interface for table 'SeasonBonusConfig'
    public static SeasonBonusConfig[] GetSeasonBonus() {
        if (null == seasonBonusConfig) {
            OnConfigUpdated("seasonbonusconfig");
        }
        return seasonBonusConfig;
    }

    //interface for table 'GlyphsPage'
    public static GlyphsPageConfig[] GetGlyphsPage() {
        if (null == glyphsPageConfig) {
            OnConfigUpdated("glyphspageconfig");
        }
        return glyphsPageConfig;
    }

    //interface for table 'DailyTask'.
    public static DailyTaskConfig[] GetAllDailyTask(){
        if(null == dailyTaskConfig){
            OnConfigUpdated("dailytaskconfig");
        }
        return dailyTaskConfig;
    }

    public static DailyTaskConfig GetDailyTask(string id) {
        // Triggers the lazy load through the array getter before the field is read.
        GetAllDailyTask();
        foreach (DailyTaskConfig item in dailyTaskConfig) {
            // Every row must have a non-null id, or Equals throws before a later match is reached.
            if (item.id.Equals(id)) {
                return item;
            }
        }
        return null;
    }

    //interface for table 'CheckInTask'.
    public static CheckInTaskConfig[] GetAllCheckInTask(){
        if(null == checkinTaskConfig){
            // The cache is keyed as "signintaskconfig", not by the method's own wording, and
            // OnConfigUpdated must use the same key.
            OnConfigUpdated("signintaskconfig");
        }
        return checkinTaskConfig;
    }

    //如果有签到任务可以获取士兵奖励，那么可以将奖励士兵id出，并输出完成该奖励的需要的天数
    //否则返回-1
    public static int GetCheckInRewardTroop(out int days) {
        int ret = -1;
        days = 0;
        CheckInTaskConfig[] configs = GetAllCheckInTask();
        foreach (CheckInTaskConfig item in configs) {
            // Only the first row whose bonus mentions "troop" is used. For example, bonus
            // "gold|100#troop|5" with value 7 gives 5 and days 7.
            if (item.bonus.Contains("troop")) {
                string[] args = item.bonus.Split('#');
                foreach (string itemB in args) {
                    if (itemB.Contains("troop")) {
                        // The segment must contain a '|', or indexing [1] throws. If the number
                        // after it does not parse, TryParse sets ret to 0.
                        int.TryParse(itemB.Split('|')[1], out ret);
                        break;
                    }
                }
                days = item.value;
                break;
            }
        }
        return ret;
    }

    public static LevelTaskConfig[] GetAllLevelTaskConfig() {
        if (null == levelTaskConfig) {
            OnConfigUpdated("leveltaskconfig");
        }
        return levelTaskConfig;
    }

    //interface for table 'AchievementConfig'.
    public static AchievementConfig[] GetAllAchievement(){
        if(null == achievementConfig){
            OnConfigUpdated("achievementconfig");
        }
        return achievementConfig;
    }

    //interface for table 'Arena'
    public static ArenaConfig[] GetArenaConfigs() {
        if (null == arenaConfigs) {
            OnConfigUpdated("arenaconfig");
        }
        return arenaConfigs;
    }
    public static ArenaConfig GetArenaConfig(int id) {
        if (null == arenaConfigs) {
            OnConfigUpdated("arenaconfig");
        }
        ArenaConfig ret = null;
        // Returns the first row with this id, or null.
        for (int i = 0; i < arenaConfigs.Length; i ++) {
            if (id == arenaConfigs[i].id) {
                ret = arenaConfigs[i];
                break;
            }
        }
        return ret;
    }
    //根据天梯分值获取应该分配的段位
    public static ArenaConfig GetArenaByScore(int score) {
        if (null == arenaConfigs) {
            OnConfigUpdated("arenaconfig");
        }
        ArenaConfig ret = null;
        // Picks the row with the highest score threshold not above the given score, in any row
        // order. With thresholds 0, 1000 and 2000, a score of 1500 gives the 1000 row. A score
        // below every threshold gives null, and on equal thresholds the earlier row is kept.
        for (int i = 0; i < arenaConfigs.Length; i ++) {
            if (score >= arenaConfigs[i].score) {
                if (ret == null) {
                    ret = arenaConfigs[i];
                }
                else {
                    if (arenaConfigs[i].score > ret.score) {
                        ret = arenaConfigs[i];
                    }
                }
            }
        }
        return ret;
    }

    
    //hero升级消耗金币
    public static int GetHeroUpgradeGold(int lv){
        if(null == heroUpgradeCosts){
            OnConfigUpdated("hero_upgrade_cost");
        }
        // A level with no row costs 0 gold.
        for(int i = 0; i < heroUpgradeCosts.Length; i ++){
            if(heroUpgradeCosts[i].lv == lv){
                return heroUpgradeCosts[i].gold;
            }
        }
        return 0;
    }

    //hero升级消耗晶石
    public static int GetHeroUpgradeCrystal(int lv){
        if(null == heroUpgradeCosts){
            OnConfigUpdated("hero_upgrade_cost");
        }
        // A level with no row costs 0 crystal, just like the gold lookup above.
        for(int i = 0; i < heroUpgradeCosts.Length; i ++){
            if(heroUpgradeCosts[i].lv == lv){
                return heroUpgradeCosts[i].crystal;
            }
        }
        return 0;
    }
    
    //interface for table 'GuildSkillConfig'.
    public static GuildSkillConfig[] GetAllGuildSkill(){
        if(null == guildSkillConfigs){
            OnConfigUpdated("guildskillconfig");
        }
        return guildSkillConfigs;
    }

    public static GuildSkillConfig GetGuildSkillConfig(int id) {
        if(null == guildSkillConfigs){
            OnConfigUpdated("guildskillconfig");
        }
        for (int i = 0; i < guildSkillConfigs.Length; i ++) {
            if (guildSkillConfigs[i].id == id) {
                return guildSkillConfigs[i];
            }
        }
        return null;
    }

    //interface for table 'GlyphsConfig'.
    private static void LoadGlyphsConfig(){
        if(null == glyphsConfigs){
            OnConfigUpdated("glyphsconfig");
        }
        // The expansion is built only once per load of the glyph table. With 3 rows and
        // glyphs_level_limit 5, it holds 15 entries, and k runs from 0 to 4 for each row.
        if(null == glyphsConfigExpands){
            glyphsConfigExpands = new List<GlyphsConfigExpand>();
            for(int i = 0; i < glyphsConfigs.Length; i ++){
                // The limit is read again for each row. If the setting is missing, GetGameConfig
                // returns 0 and no entries are produced.
                for(int j = (int)GetGameConfig("glyphs_level_limit"), k = 0; k < j; k ++){
                    GlyphsConfigExpand glyphsConfigExpand = new GlyphsConfigExpand(glyphsConfigs[i], k);
                    glyphsConfigExpands.Add(glyphsConfigExpand);
                }
            }
        }
    }

    public static GlyphsConfigExpand GetGlyphsConfig(int id){
        LoadGlyphsConfig();
        for(int i = 0; i < glyphsConfigExpands.Count; i ++){
            if(glyphsConfigExpands[i].id == id){
                return glyphsConfigExpands[i];
            }
        }
        return null;
    }

    //获取对应城灵信息
    public static GlyphsConfigExpand GetGlyphsConfigByTroopID(int troopID, int level){
        LoadGlyphsConfig();
        for(int i = 0; i < glyphsConfigExpands.Count; i ++){
            // Both the troop and the level must match, and the first such entry is returned.
            if(glyphsConfigExpands[i].troop == troopID && glyphsConfigExpands[i].lv == level){
                return glyphsConfigExpands[i];
            }
        }
        return null;
    }

    public static List<GlyphsConfigExpand> GetAllGlyphs(){
        LoadGlyphsConfig();
        // Returns the cached list itself, so a caller that changes it also changes every later
        // glyph lookup.
        return glyphsConfigExpands;
    }

    public static GlyphsSeatConfig GetGlyphsSeat(int index){
        if(null == glyphsSeatConfigs){
            OnConfigUpdated("glyphsseatconfig");
        }
        for(int i = 0; i < glyphsSeatConfigs.Length; i ++){
            // The caller's index is zero-based while seat ids start at 1, so index 0 finds id 1.
            if(glyphsSeatConfigs[i].id == index + 1){
                return glyphsSeatConfigs[i];
            }
        }
        return null;
    }

    //interface for table 'GuildLevelConfig'.
    public static int GetGuildDonateCD(int level){
        if(null == guildLevelConfig){
            OnConfigUpdated("guildlevelconfig");
        }
        // Levels are 1-based and index rows directly, so level 1 reads element 0. Rows must be in
        // consecutive level order. Level 0 or a level above the row count throws
        // IndexOutOfRangeException.
        return guildLevelConfig[level -1].donatecd;
    }

    public static int GetGuildUpgradeSignet(int level){
        if(null == guildLevelConfig){
            OnConfigUpdated("guildlevelconfig");
        }
        // Uses the same 1-based level-to-index mapping and range rule as GetGuildDonateCD.
        return guildLevelConfig[level -1].signet;
    }

    public static int GetGuildMemberLimit(int level){
        if(null == guildLevelConfig){
            OnConfigUpdated("guildlevelconfig");
        }
        // Same level-to-index mapping. This method and the two above depend on rows being in level
        // order.
        return guildLevelConfig[level -1].memberlimit;
    }

    public static int GuildLevelMax{
        get{
            if(null == guildLevelConfig){
                OnConfigUpdated("guildlevelconfig");
            }
            // Takes the last row as the highest level, which again needs rows in level order. An
            // empty table throws.
            return guildLevelConfig[guildLevelConfig.Length - 1].level;
        }
    }


    //interface for table 'ChestConfig'.
    public static ChestConfig GetChestConfig(int level){
        if(null == chestConfigs){
            OnConfigUpdated("chestconfig");
        }
        for(int i = 0; i < chestConfigs.Length; i ++){
            // The parameter is matched against the row id.
            if(chestConfigs[i].id == level)
            {
                return chestConfigs[i];
            }
        }
        return null;
    }

    public static ChestBonusConfig[] GetChestBonusConfig(){
        if(null == chestBonusConfigs){
            OnConfigUpdated("chestbonusconfig");
        }
        return chestBonusConfigs;
    }

    public static ChestBonusConfig GetChestBonusConfigByName(string name) {
        if(null == chestBonusConfigs){
            OnConfigUpdated("chestbonusconfig");
        }
        for (int i = 0; i < chestBonusConfigs.Length; i ++) {
            // A row whose name is null throws here, before later rows are checked.
            if(chestBonusConfigs[i].name.Equals(name))
            {
                return chestBonusConfigs[i];
            }
        }
        return null;
    }
    

    public static ActivityInfo GetActivityByType(int type){
        if(null == activityInfos){
            OnConfigUpdated("activityconfig");
        }
        for(int i = 0; i < activityInfos.Length; i ++){
            // An activity counts only while the server time lies inside its begin and end, with
            // both ends inclusive. The first active row of the type wins.
            if(activityInfos[i].type == type
               && activityInfos[i].getBegin() <= Singleton<ServerData>.Instance.Now
                  && activityInfos[i].getEnd() >= Singleton<ServerData>.Instance.Now)
            {
                return activityInfos[i];
            }
        }
        return null;
    }

    public static ActivityInfo [] GetActivity(){
        if(null == activityInfos){
            OnConfigUpdated("activityconfig");
        }
        return activityInfos;
    }

    public static EnetityInfo GetEnetityInfoByID(int id) {

        LoadEnetityInfo();
        // The troop reload already fills this dictionary, so this branch builds it only if it is
        // still null after loading.
        if (enetityDic == null) {
            enetityDic = new Dictionary<int, EnetityInfo>();
            for (int i = 0; i < eneityInfos.Length; i ++) {
                EnetityInfo item = eneityInfos[i];
                enetityDic[item.id] = item;
            }
        }
        if (enetityDic.ContainsKey(id)) {
            return enetityDic[id];
        } 
        else {
            return null;
        }
    }

    public static float GetGameConfig(string key){

        LoadGameConfig();

        // Missing keys and values that do not parse both return 0. Invariant culture makes "1.5"
        // parse the same in every locale, and "300" gives 300f.
        if(gameConfigDic.ContainsKey(key)){
            float value = 0;
            if(float.TryParse(gameConfigDic[key], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value)){
                return value;
            }
        }
            
        return 0;
    }
    public static T GetGameConfig<T>(string key, T defaultValue = default(T)){
        LoadGameConfig();
        // Supports string, int, float and RangeInt. Any other type, a missing key or a parse
        // failure returns defaultValue.
        if(gameConfigDic.ContainsKey(key)){
            string s = gameConfigDic[key].ToString ();
            System.Type type = typeof(T);
            if( type == typeof(string))
            {
                // Converting through object lets the already-typed value pass the generic cast.
                return (T)(object)(s);
            }
            else if( type == typeof(int))
            {
                int value = 0;
                if (int.TryParse (s, out value)) {
                    return (T)(object)(value);
                }
            }
            else if( type == typeof(float))
            {
                float value = 0;
                if (float.TryParse (s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value)) {
                    return (T)(object)(value);
                }
            }
            else if(typeof(T) == typeof(UnityEngine.RangeInt))
            {
                // Expects the form "a|b" and builds a range that starts at a with length b - a.
                // For example, "3|8" gives start 3 and length 5, so the end is 8. Any other shape
                // returns the default.
                string [] sp =  s.Split('|');
                int a , b;
                if (sp.Length == 2 && int.TryParse(sp[0], out a) && int.TryParse(sp[1], out b)) {
                    
                    return (T)(object)(new UnityEngine.RangeInt(a, b - a));
                }
                else
                {
                    return defaultValue;
                }
            }
        }
        return defaultValue;
    }

    private static void LoadGameConfig(){
        // The check is on gameConfigs, but the same reload also sets gameConfigDic, so both are
        // ready afterwards.
        if(null == gameConfigs){
            OnConfigUpdated("gameconfig");
        }
    }

    private static void LoadEnetityInfo(){
        if(null == eneityInfos){
            OnConfigUpdated("troopconfig");
        }
    }
        
    private static void LoadShopConfig(){
        if(null == shopProductInfos){
            OnConfigUpdated("shopconfig");
        }
    }

    public static ShopProductInfo GetProduct(int id){
        LoadShopConfig();
        // Returns the first product with this id, or null.
        foreach(ShopProductInfo p in shopProductInfos){
            if(p.id == id){
                return p;
            }
        }
        return null;
    }

    public static ShopProductInfo GetProductWithValueID(string type, int id) {
        LoadShopConfig();
        foreach(ShopProductInfo p in shopProductInfos){
            // A product matches only when both its type and its value equal the arguments.
            if(p.type == type && id == p.value){
                return p;
            }
        }
        return null;
    }

    public static List<ShopProductInfo> ShopExchangeInfo(){
        LoadShopConfig();
        List<ShopProductInfo> list = new List<ShopProductInfo>();
        // Builds a new list on each call, so callers may change it freely.
        foreach(ShopProductInfo p in shopProductInfos){
            if(p.type == "exchange"){
                list.Add(p);
            }
        }
        return list;
    }

    public static List<ShopProductInfo> GetShopProduct(int display){
        LoadShopConfig();
        List<ShopProductInfo> list = new List<ShopProductInfo>();
        foreach(ShopProductInfo p in shopProductInfos){
            // Collects every product whose display group equals the argument, keeping table order.
            if(p.display == display){
                list.Add(p);
            }
        }
        return list;
    }

    public static int GetAFriendPrice(){
        int price = 0;
        // Reads the price from product id 2. It returns 0 when that product is absent.
        ShopProductInfo info = GetProduct(2);
        if(null != info){
            price = info.GetAFriendPrice();
        }
        return price;
    }

    /// <summary>
    /// Both lists are cleared and refilled on each troop reload: heroAll with hero ids, troopAll
    /// with the rest.
    /// </summary>
    public static List<ObscuredInt> troopAll = new List<ObscuredInt>();
    public static List<ObscuredInt> heroAll = new List<ObscuredInt>();
    /// <summary>
    /// Has six buckets indexed by antiType - 1, so every non-hero antiType must be between 1 and 6,
    /// or the reload throws.
    /// </summary>
    public static List<ObscuredInt>[] antiTypeAll = new List<ObscuredInt>[6];

    public static void SortTroopList(List<int> troopList) {

        // Costs are captured once. A later troop reload does not refresh this dictionary.
        if (costDic == null) {
            costDic = new Dictionary<int, int>();
            LoadEnetityInfo();
            for (int i = 0; i < eneityInfos.Length; i ++) {
                EnetityInfo item = eneityInfos[i];
                costDic[item.id] = item.cost;
            }
        }
        // Sorts in place by ascending cost. List.Sort is not stable, so ids with equal cost may
        // change order.
        troopList.Sort(CompareCost);

    }

    private static int CompareCost(int left, int right) {
        // Every id in the list must be in costDic, or the indexer throws KeyNotFoundException.
        int l = costDic[left];
        int r = costDic[right];
        if (l < r) {
            return -1;
        }
        else if (l > r) {
            return 1;
        }
        else {
            return 0; 
        }
    }

    /// <summary>
    /// Dispatches on the table key and replaces the matching cache. The getters call it on first
    /// use, and it can be called again to reload a table. An unknown key does nothing.
    /// </summary>
    public static void OnConfigUpdated(string key){
        
        if(key.Equals("shopconfig")){
            shopProductInfos = CSV.ToClassArray<ShopProductInfo>(Singleton<ConfigManager>.Instance.GetConfig("shopconfig"));
        }else if(key.Equals("troopconfig")){

            // The new rows are parsed before the old entries are released, so a parse exception
            // leaves the old array in place.
            EnetityRawInfo [] rawInfos = CSV.ToClassArray<EnetityRawInfo>(Singleton<ConfigManager>.Instance.GetConfig("troopconfig"));

            // Each old entry goes to Release here because the array reference is dropped right
            // after and the entries would no longer be reachable from this class.
            if(eneityInfos != null){
                for(int i = 0; i < eneityInfos.Length; i ++){
                    eneityInfos[i].Release();
                    eneityInfos[i] = null;
                }
                eneityInfos = null;
            }

            eneityInfos = new EnetityInfo[rawInfos.Length];

            for(int i = 0; i < rawInfos.Length; i ++){
                eneityInfos[i] = EnetityInfo.Obtain(rawInfos[i]);
            }
            if (enetityDic == null) {
                enetityDic = new Dictionary<int, EnetityInfo>();
            }
            // Clearing rather than replacing keeps the same dictionary instance for anyone holding
            // a reference to it.
            enetityDic.Clear();
            for (int i = 0; i < eneityInfos.Length; i ++) {
                EnetityInfo item = eneityInfos[i];
                if (item.id > TROOP_HERO_START_ID) {
                    Singleton<HeroSkillProperty>.Instance.SetHeroSkills(item.id, item.skill1);
                }
                enetityDic[item.id] = item;
            }

            // The lists are refilled from the dictionary values, so an id that appears twice in
            // the table is listed once.
            heroAll.Clear();
            troopAll.Clear();

            for (int i = 0; i < antiTypeAll.Length; i ++) {
                if (antiTypeAll[i] == null) {
                    antiTypeAll[i] = new List<ObscuredInt>();
                }
                else {
                    antiTypeAll[i].Clear();
                }
            }

            foreach (List<ObscuredInt> item in antiTypeAll) {
                item.Clear();
            }

            foreach (EnetityInfo item in enetityDic.Values) {
                if (item.IsHero()) {
                    heroAll.Add(item.id);
                }
                else {
                    troopAll.Add(item.id);
                    // Non-hero entries are bucketed by antiType. A value of 0 or above 6 makes
                    // this index throw.
                    if (antiTypeAll[item.antiType - 1] == null) {
                        antiTypeAll[item.antiType - 1] = new List<ObscuredInt>();
                    }
                    antiTypeAll[item.antiType - 1].Add(item.id);
                }
            }
        }else if(key.Equals("gameconfig")){
            // After the dictionary is rebuilt, the values that other components depend on are
            // pushed out. Each reload resets them.
            gameConfigs = CSV.ToClassArray<GameConf>(Singleton<ConfigManager>.Instance.GetConfig("gameconfig"));
            if(null == gameConfigDic){
                gameConfigDic = new Dictionary<string, ObscuredString>();
            }
            gameConfigDic.Clear();
            for( int i = 0; i < gameConfigs.Length; i ++){
                GameConf info = gameConfigs[i];
                gameConfigDic[info.id] = info.value;
            }
            // A missing ads_cooldown falls back to 300 seconds, which is converted to ticks before
            // it is stored as the "Ads" cooldown.
            float adsCD = GetGameConfig<float>("ads_cooldown", 300);
            Singleton<CooldownHelper>.Instance.SetCooldown("Ads", MyUtils.Sec2Tick(adsCD));
            float adsForceCD = GetGameConfig<float>("ads_continue_cooldown", 300);
            Singleton<CooldownHelper>.Instance.SetCooldown("AdsForce", MyUtils.Sec2Tick(adsForceCD));
            // Uses the non-generic overload, so a missing ads_bonus_time_max yields 0 instead of a
            // default.
            int adsBonusMax = Mathf.RoundToInt(GetGameConfig("ads_bonus_time_max"));
            Singleton<TimesLimitHelper>.Instance.SetMax("Ads", adsBonusMax);
            int resultPageMax = Mathf.RoundToInt(GetGameConfig<int>("ads_result_page_max", 3));
            Singleton<TimesLimitHelper>.Instance.SetMax("AdsForce", resultPageMax);
            // A missing key sets the critical factor to 1.75 and gravity to -9.8.
            Troop.criticalFactor = GetGameConfig<float>("entity_critical_factor", 1.75f);
            FreeFallCom.globalG = GetGameConfig<float>("global_gravity", -9.8f);
        }else if(key.Equals("guildlevelconfig")){
            guildLevelConfig = CSV.ToClassArray<GuildLevelConfig>(Singleton<ConfigManager>.Instance.GetConfig("guildlevelconfig"));
        }else if(key.Equals("glyphsconfig")){
            GlyphsRawConfig[] glyphsRawConfigs = CSV.ToClassArray<GlyphsRawConfig>(Singleton<ConfigManager>.Instance.GetConfig("glyphsconfig"));
            glyphsConfigs = new GlyphsConfig[glyphsRawConfigs.Length];
            for(int i = 0; i < glyphsRawConfigs.Length; i ++){
                glyphsConfigs[i] = new GlyphsConfig(glyphsRawConfigs[i]);
            }
            // Clearing the expansion makes LoadGlyphsConfig rebuild it from the new rows. That
            // rebuild reads glyphs_level_limit and loads game settings first if they are not
            // loaded yet.
            glyphsConfigExpands = null;
            LoadGlyphsConfig();
        }else if(key.Equals("glyphsseatconfig")){
            glyphsSeatConfigs = CSV.ToClassArray<GlyphsSeatConfig>(Singleton<ConfigManager>.Instance.GetConfig("glyphsseatconfig"));
        }else if(key.Equals("guildskillconfig")){
            guildSkillConfigs = CSV.ToClassArray<GuildSkillConfig>(Singleton<ConfigManager>.Instance.GetConfig("guildskillconfig"));
        }else if(key.Equals("activeskillconfig")){
            // These skill tables are parsed by HeroSkillProperty and cache nothing in this class.
            HeroSkillProperty.ParseActiveSkillProperty ();
        }else if(key.Equals("activeskilllevelconfig")){
            HeroSkillProperty.ParseActiveSkillLevelProperty ();
        }else if(key.Equals("arenaconfig")){
            arenaConfigs = CSV.ToClassArray<ArenaConfig>(Singleton<ConfigManager>.Instance.GetConfig("arenaconfig"));
        }else if(key.Equals("activityconfig")){
            activityInfos = CSV.ToClassArray<ActivityInfo>(Singleton<ConfigManager>.Instance.GetConfig("activityconfig"));
        }else if(key.Equals("chestconfig")){
            chestConfigs = CSV.ToClassArray<ChestConfig>(Singleton<ConfigManager>.Instance.GetConfig("chestconfig"));
        }else if(key.Equals("achievementconfig")){
            achievementConfig = CSV.ToClassArray<AchievementConfig>(Singleton<ConfigManager>.Instance.GetConfig("achievementconfig"));
        }else if(key.Equals("dailytaskconfig")){
            dailyTaskConfig = CSV.ToClassArray<DailyTaskConfig>(Singleton<ConfigManager>.Instance.GetConfig("dailytaskconfig"));
        }else if(key.Equals("glyphspageconfig")){
            glyphsPageConfig = CSV.ToClassArray<GlyphsPageConfig>(Singleton<ConfigManager>.Instance.GetConfig("glyphspageconfig"));
        }else if (key.Equals("seasonbonusconfig")) {
            seasonBonusConfig = CSV.ToClassArray<SeasonBonusConfig>(Singleton<ConfigManager>.Instance.GetConfig("seasonbonusconfig"));
        }else if (key.Equals("challengeconfig")) {
            challengeConfig = CSV.ToClassArray<ChallengeConfig>(Singleton<ConfigManager>.Instance.GetConfig("challengeconfig"));
        }else if(key.Equals("glyphsexploreconfig")){
            glyphsExploreConfig = CSV.ToClassArray<GlyphsExploreConfig>(Singleton<ConfigManager>.Instance.GetConfig("glyphsexploreconfig"));
        }else if(key.Equals("hero_upgrade_cost")){
            heroUpgradeCosts = CSV.ToClassArray<HeroUpgradeCost>(Singleton<ConfigManager>.Instance.GetConfig("hero_upgrade_cost"));
        }else if(key.Equals("titleconfig")){
            titleConfig = CSV.ToClassArray<TitleConfig>(Singleton<ConfigManager>.Instance.GetConfig("titleconfig"));
        }else if (key.Equals("wheelconfig")) {
            wheelConfig = CSV.ToClassArray<WheelConfig>(Singleton<ConfigManager>.Instance.GetConfig("wheelconfig"));
        }else if (key.Equals("equipposconfig")) {
            equipPosConfig = CSV.ToClassArray<EquipPosConfig>(Singleton<ConfigManager>.Instance.GetConfig("equipposconfig"));
        }else if(key.Equals("blackmarketconfig")){
            blackMarketConfig = CSV.ToClassArray<BlackMarketConfig>(Singleton<ConfigManager>.Instance.GetConfig("blackmarketconfig"));
        }else if(key.Equals("chestbonusconfig")) {
            chestBonusConfigs = CSV.ToClassArray<ChestBonusConfig>(Singleton<ConfigManager>.Instance.GetConfig("chestbonusconfig"));
        }else if(key.Equals("leveltaskconfig")) {
            levelTaskConfig = CSV.ToClassArray<LevelTaskConfig>(Singleton<ConfigManager>.Instance.GetConfig("leveltaskconfig"));
        }else if (key.Equals("signintaskconfig")) {
            // Stored in checkinTaskConfig under the "signintaskconfig" key used by
            // GetAllCheckInTask.
            checkinTaskConfig = CSV.ToClassArray<CheckInTaskConfig>(Singleton<ConfigManager>.Instance.GetConfig("signintaskconfig"));
        }else if(key.Equals("hrpointconfig")){
            hrPointConfig = CSV.ToClassArray<HrPointConfig>(Singleton<ConfigManager>.Instance.GetConfig("hrpointconfig"));
        }else if(key.Equals("mentorlevelconfig")){
            mentorLevelConfig = CSV.ToClassArray<MentorLevelConfig>(Singleton<ConfigManager>.Instance.GetConfig("mentorlevelconfig"));
        }else if(key.Equals("apprenticetaskconfig")){
            apprenticeTaskConfig = CSV.ToClassArray<ApprenticeTaskConfig>(Singleton<ConfigManager>.Instance.GetConfig("apprenticetaskconfig"));
        }else if(key.Equals("guildpermissionconfig")){
            guildPermissionConfig = CSV.ToClassArray<GuildPermissionConfig>(Singleton<ConfigManager>.Instance.GetConfig("guildpermissionconfig"));
        }else if(key.Equals("goodybagconfig")){
            goodyBagConfig = CSV.ToClassArray<GoodyBagConfig>(Singleton<ConfigManager>.Instance.GetConfig("goodybagconfig"));
        }else if(key.Equals("exploreconfig")){
            exploreConfig = CSV.ToClassArray<ExploreConfig>(Singleton<ConfigManager>.Instance.GetConfig("exploreconfig"));
        }else if (key.Equals("chargeconfig")){
            chargeConfiig = CSV.ToClassArray<ChargeConfig> (Singleton<ConfigManager>.Instance.GetConfig ("chargeconfig"));
        }else if (key.Equals("vipconfig")){
            vipConfig = CSV.ToClassArray<VIPConfig>(Singleton<ConfigManager>.Instance.GetConfig("vipconfig"));
        }
    }

    public static Dictionary<string, int> GetDic(string value){//value generally comes from csv, map the string structure of value to a dic
        Dictionary<string ,int> troopInfoDic = new Dictionary<string, int>();
        // Parses "a|1#b|2" into {a: 1, b: 2}, and a repeated key keeps its last value. A segment
        // without '|' or with a non-numeric count throws. Nothing catches the exception here.
        string [] tmp= value.Split('#');
        for (int i = 0; i < tmp.Length; i++)
        {
            string [] info = tmp[i].Split('|');
            troopInfoDic[info[0]] = Int32.Parse (info[1]);
        }
        return troopInfoDic;
    }
    //保存战斗中每个英雄的属性
    //考虑到可能存在英雄升级，所以每个英雄可能会有1~n个实例
    public static Dictionary<string, EnetityInfo> battleEnetityInfoDic = new Dictionary<string, EnetityInfo>();
    public static EnetityInfo GetBattleEnetityInfo(int playerUserId, int enetityId, int enetityLv = 1) {
        // The key joins the player and entity ids, so player 42 and entity 1005 give "42_1005". A
        // stored battle copy wins. If none is stored, a hero is built at enetityLv and any other
        // entity falls back to its base entry.
        string tkey = string.Format("{0}_{1}", playerUserId, enetityId);
        if (battleEnetityInfoDic.ContainsKey(tkey)) {
            return battleEnetityInfoDic[tkey];
        }
        if (EnetityInfo.IsHero(enetityId)) {
            return Singleton<HeroUpgradeProperty>.Instance.GetHeroEnetityWithLV(enetityId, enetityLv);
        }
        return GetEnetityInfoByID(enetityId);
    }

    public static void PushBattleEnetityInfo(int playerID, int heroID, int heroLv) {
        // Replaces the player's copy of every loaded entity. When connected, every hero gets the
        // same heroLv, and heroID is not read here.
        for (int i = 0; i < eneityInfos.Length; i ++) {
            EnetityInfo rawInfo = eneityInfos[i];
            if(rawInfo == null) {
                continue;
            }
            string tKey = string.Format("{0}_{1}", playerID, rawInfo.id);
            if (battleEnetityInfoDic.ContainsKey(tKey)) {
                // The old copy is released before the replacement is stored, so no released object
                // is left in the dictionary.
                battleEnetityInfoDic[tKey].Release();
                battleEnetityInfoDic.Remove(tKey);
            }
            if (rawInfo.IsHero()) {
                if (WebSocketClient.instance.IsConnected) {
                    // Heroes are built at the requested level only while connected. Otherwise they
                    // get a plain clone at their base values.
                    battleEnetityInfoDic[tKey] = Singleton<HeroUpgradeProperty>.Instance.GetHeroEnetityWithLV(rawInfo.id, heroLv);
                }
                else {
                    battleEnetityInfoDic[tKey] = rawInfo.Clone();
                }
            }
            else {
                battleEnetityInfoDic[tKey] = rawInfo.Clone();
            }
        }
    }

    public static void PushCurrentEntityInfo() {
        // Runs only while connected and refreshes only non-hero entities for the local player.
        // Hero copies stay as they are.
        if(!WebSocketClient.instance.IsConnected){
            return;
        }
        for(int i = 0; i < eneityInfos.Length; i ++){
            EnetityInfo rawInfo = eneityInfos[i];
            if(rawInfo == null || rawInfo.IsHero()){
                continue;
            }
            string tKey = string.Format("{0}_{1}", Singleton<PlayerData>.Instance.id, rawInfo.id);
            if(battleEnetityInfoDic.ContainsKey(tKey)){
                // Releases the old copy, which the assignment below then overwrites with a fresh
                // clone.
                battleEnetityInfoDic[tKey].Release();
            }
            battleEnetityInfoDic[tKey] = rawInfo.Clone();
        }
    }

    public static void ClearBattleEnetityInfos() {
        // Every stored copy is released before the dictionary is emptied. After this,
        // GetBattleEnetityInfo falls back to the base entries.
        foreach (EnetityInfo item in battleEnetityInfoDic.Values) {
            item.Release();
        }
        battleEnetityInfoDic.Clear();
    }

    public static List<ItemStruct> ParseItems(string data) {
        List<ItemStruct> result = new List<ItemStruct>();
        // Parses "id|num" pairs separated by '#'. Any exception, including null input, ends
        // parsing and returns the items read so far, so "a|2#b|x" gives only a with 2.
        try {
            string[] split = data.Split('#');
            foreach (string i in split) {
                string[] item = i.Split('|');
                ItemStruct itemInfo;
                itemInfo.id = item[0];
                itemInfo.num = int.Parse(item[1]);
                result.Add(itemInfo);
            }
        }
        catch {
        }
        return result;
    }

}
