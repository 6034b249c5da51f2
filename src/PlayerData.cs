/*
 * Holds the signed-in player's profile as a singleton and keeps it in step with server messages.
 * Update takes a key/value dictionary and applies only the keys present, raising
 * NotificationCenter notifications or the onChange, onFriendsChange and onFriendsInfo events so
 * views can refresh; PreUpdate sets only the id. The first payload carrying "id" sets _has_loaded,
 * so later payloads can tell level-ups, a first battle and currency changes apart from the initial
 * load. The other members are queries over this state (items, heroes, glyph pages, titles, stages,
 * check-in and membership times), many reading through Singleton<PlayerData>.Instance rather than
 * this. Reset clears the account fields before another login.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;


[Serializable]
public class PlayerData : Singleton<PlayerData>
{
  public int id;
  public bool gm;
  public string nickname = string.Empty;
  /// <summary>
  /// Reset restores this same "unknow" default, so keep the two in step when changing it.
  /// </summary>
  public string country = "unknow";
	public int exp;
  public int score;
  public int gold;
  public int crystal;
  /// <summary>
  /// Cumulative paid amount: Grid turns it into the VIP level and VIP rights, title type "charge"
  /// reads it as progress, and any positive value makes isPaiedUser true and blocks CanNewhandPack.
  /// </summary>
  public int charge;
	public int good;

	public int charm;
  public int win;
  public int lose;
  public int escape;
  /// <summary>
  /// Default of 5 is restored by Reset; Update overwrites it from "friendsLimit" and fires
  /// onFriendsInfo.
  /// </summary>
  public int friendsLimit = 5;
  public Dictionary<int, FriendRequestInfo> friendRequest = new Dictionary<int, FriendRequestInfo>();
  public ShareRewards shareRewards;
  public string shareLink;
  public bool isNew;
  /// <summary>
  /// These expiry times are compared against ServerData.Now; a default DateTime lies in the past,
  /// so the related day counts come out zero or negative.
  /// </summary>
  public DateTime createAt;
  public DateTime memberAt;
  public DateTime doubleGoldTimeAt;
  public DateTime doubleExpTimeAt;
  public int checkInLevel;
  /// <summary>
  /// A default DateTime here means the player has never checked in, which CanCheckIn and
  /// NextCheckInTime test for explicitly.
  /// </summary>
  public DateTime checkInAt;
  public int totalCheckIn;
  public Dictionary<int, ServerPlayer> friendsInfo;
  public Dictionary<int, HeroInfo> heroList;
  /// <summary>
  /// Keyed by activity id as a string; Update mirrors the "19" entry into wishActivity whenever
  /// this dictionary or that entry is replaced.
  /// </summary>
  public Dictionary<string, object> activity = new Dictionary<string, object>();
  public Dictionary<int, TroopInfo> troopsInfo;
  /// <summary>
  /// Update also writes the raw server text of this array to PlayerPrefs under
  /// "offline_troop_array"; CreateSelfSyncData iterates it, so it must be set before syncing.
  /// </summary>
  public int[] troopSelected;
  public int currentHero;
  public int win1v1;
  public int lose1v1;
  public int win2v2;
  public int lose2v2;
  public int curAllWin;
  public int maxAllWin;
  public int maxScore;
  public bool needRename;
  public string playingRoom;

  /// <summary>
  /// Excluded from serialization; Update fills it from either "chestList" or the nested
  /// "updatechest" payload.
  /// </summary>
  [NonSerialized]
  public List<ChestInfo> chestList;
  public string id_str {
    get {
      return id.ToString();
    }
  }

  public int guildId;

  public int crystalStone {
    get {
      return GetItemNum(ItemID.CrystalStone);
    }
  }

  public int essence {
    get {
      return GetItemNum(ItemID.Essence);
    }
  }

  /// <summary>
  /// Counts only non-null entries, so a list that holds null slots reports just the filled ones,
  /// e.g. [chest, null, chest] gives 2.
  /// </summary>
  public int chestNum {
    get {
      if (null == chestList) return 0;
      int total = 0;
      foreach (var info in chestList) {
        if (info != null) total += 1;
      }
      return total;
    }
  }

  /// <summary>
  /// Five chest slots when the charge total grants the chest_5 VIP right, otherwise four.
  /// </summary>
  public int chestNumLimit {
    get {
      if (Grid.HasVIPRights(charge, VIPRights.chest_5))
        return 5;
      return 4;
    }
  }

  public int blackCard {
    get {
      return GetItemNum(ItemID.BlackCard);
    }
  }

  public int guildSignet {
    get {
      return GetItemNum(ItemID.GuildSignet);
    }
  }

  public int glyphsDust {
    get {
      return GetItemNum(ItemID.GlyphsDust);
    }
  }

  public WishModel wishActivity;
  public List<int> glyphsSeat;
  /// <summary>
  /// One list of glyph ids per page, indexed by glyphsPage; a glyph id appears once per copy placed
  /// on that page. Update rebuilds it from plain ints.
  /// </summary>
  public List<List<ObscuredInt>> glyphsList = new List<List<ObscuredInt>>();
  /// <summary>
  /// Owned glyph counts keyed by the glyph id as a string; the glyph helpers parse keys back with
  /// int.Parse, so every key must be numeric.
  /// </summary>
  public Dictionary<string, int> glyphsBag;
  public int glyphsPage;
  public int exploreNum;
  public DateTime exploreRefresh;
  public DateTime exploreFreeAt;
  public int title;
  public Dictionary<int, Dictionary<string,object>> titleList;
  public Dictionary<string, object> achievement;
  public DailyTask dailyTask;
  public List<int> dailyChip;
  public Dictionary<string, object> challenge;
  public Dictionary<string, object> effect;
  public List<HaloInfo> haloList;

  /// <summary>
  /// Returns true when effect has no "live" entry, so the feature is on unless the server sends an
  /// explicit value.
  /// </summary>
  public bool isLiveOpen
  {
    get
    {
      if (effect.ContainsKey("live"))
      {
        return Convert.ToBoolean(effect["live"]);
      }
      return true;
    }
  }

  /// <summary>
  /// Reads the follows map, which Update fills from "follows"/"follow" and trims on "follow-".
  /// </summary>
  public bool IsFollow(int playerID)
  {
    return follows.ContainsKey(playerID);
  }

  public int vipLv
  {
    get
    {
      return Grid.GetVIPLevel(charge);
    }
  }

  /// <summary>
  /// Returns the first halo whose select flag is set, or null when none is marked or the list is
  /// not loaded yet.
  /// </summary>
  public HaloInfo selectHaloInfo
  {
    get
    {
      if (null != Singleton<PlayerData>.Instance.haloList)
        return Singleton<PlayerData>.Instance.haloList.Find(e => e.select);
      return null;
    }
  }
  public HeroInfo trialHero;
  public int trialId;
  public Dictionary<int, object> trialItems = new Dictionary<int, object>();
  /// <summary>
  /// Whole hours added on top of the fixed -8 shift in ToLocalTime.
  /// </summary>
  public int tzOffset;
  public Dictionary<int, Dictionary<string, object>> levelData;
  public List<ItemInfo> package;
  public List<Formation> formation;
  
  public ServerPlayer GetFriendInfo(int playerID)
  {
    if (null == friendsInfo) return null;
    if (friendsInfo.ContainsKey(playerID)) return friendsInfo[playerID];
    return null;
  }

  public ServerPlayer GetFollowerInfo(int playerID)
  {
    if (follows == null) return null;
    if (follows.ContainsKey(playerID)) return follows[playerID];
    return null;
  }

  /// <summary>
  /// True only when a trial hero was built from the "trial" effect, its id is positive, and the
  /// trialItems entry for that id parses to a time later than the server clock.
  /// </summary>
  public bool hasTrailHero() {
    if (trialHero != null && trialId > 0 && Singleton<PlayerData>.Instance.trialItems.ContainsKey(trialId)) {
      DateTime dt = DataParser.ParseDateTime(Singleton<PlayerData>.Instance.trialItems[trialId]);
      if (dt > Singleton<ServerData>.Instance.Now) return true;
    }
    return false;
  }

  /// <summary>
  /// Returns true when a safety-code prompt was opened and the callback is deferred until the
  /// server accepts the code; returns false after running the callback right away when no code is
  /// required or it was already passed.
  /// </summary>
  public bool CheckSafetyCode(Action callback)
  {
    if (Singleton<PlayerData>.Instance.safetyCode && !Singleton<PlayerData>.Instance.safetyPass) {
      InputWin.Init(Localization.Get("safety-code"), string.Empty, UIInput.InputType.Password, (InputWin w) => {

        string code = w.content_txt.value;

        // An empty entry shows an alert and leaves the input handler without contacting the
        // server.
        if (string.IsNullOrEmpty(code)) {
          Alert.Init(Localization.Get("password-error"));
          return;
        }

        // The callback runs only on success, after the sound plays and the root popup is closed.
        WebSocketClient.instance.PassSafetyCode(code, (bool b) => {
          if (b) {
            SoundManager.PlaySFX("Sounds/sfx/cancel");
            MyPage.RootPopDown();

            if (callback != null) {
              callback();
            }

            return true;
          }

          return false;
        });
      });
      
      return true;
    }
    else {
      if (callback != null) {
        callback();
      }

      return false;
    }
  }

  /// <summary>
  /// A newhand pack is offered only to players with no charge whose activity map has no record for
  /// the type-2 activity.
  /// </summary>
  public bool CanNewhandPack() {
    if (charge > 0) return false;
    ActivityInfo ai = Grid.GetActivityByType(2);
    if (ai != null && Singleton<PlayerData>.Instance.activity != null && Singleton<PlayerData>.Instance.activity.ContainsKey(ai.id)) {
      return false;
    }
    return true;
  }

  /// <summary>
  /// True when the type-15 activity has no record yet or any configured level task id is missing
  /// from that record; false only when every config id is present.
  /// </summary>
  public bool HasLevelTask() {
    ActivityInfo ai = Grid.GetActivityByType(15);
    if (!Singleton<PlayerData>.Instance.activity.ContainsKey(ai.id)) return true;
    LevelTaskConfig[] confs = Grid.GetAllLevelTaskConfig();
    Dictionary<string, object> data = DataParser.ToObject<Dictionary<string, object>>(Singleton<PlayerData>.Instance.activity[ai.id]);
    for (int i = 0; i < confs.Length; i++) {
      var conf = confs[i];
      if (!data.ContainsKey(conf.id)) return true;
    }
    return false;
  }

  /// <summary>
  /// Same check as HasLevelTask, applied to the check-in task activity and its configs.
  /// </summary>
  public bool HasCheckinTask() {
    ActivityInfo ai = Grid.GetActivityByType(ActivityType.CHECK_IN_TASK);
    if (!Singleton<PlayerData>.Instance.activity.ContainsKey(ai.id)) return true;
    CheckInTaskConfig[] confs = Grid.GetAllCheckInTask();
    Dictionary<string, object> data = DataParser.ToObject<Dictionary<string, object>>(Singleton<PlayerData>.Instance.activity[ai.id]);
    for (int i = 0; i < confs.Length; i++) {
      var conf = confs[i];
      if (!data.ContainsKey(conf.id)) return true;
    }
    return false;
  }

  /// <summary>
  /// Looks up the first package entry whose item number matches and returns its count; 0 when the
  /// item is absent. Requires package to be loaded.
  /// </summary>
  public int GetItemNum(ItemID itemId)
  {
    ItemInfo item = package.Find((ItemInfo m) => { return m.item == (int)itemId; });

    if (item != null) return item.num;
    return 0;
  }

  public ItemInfo FindItemByUid(string uid) {
    ItemInfo item = package.Find((ItemInfo m) => { return m.id == uid; });
    return item;
  }

  /// <summary>
  /// Capacity comes from the "package_size_limit" game config, falling back to 50.
  /// </summary>
  public int packageSize {
    get {
      return Grid.GetGameConfig<int>("package_size_limit", 50);
    }
  }

  /// <summary>
  /// Counts unequipped package items plus one slot per hero that has any chips, whatever the chip
  /// amount; e.g. 10 unequipped items and 3 heroes with chips give 13.
  /// </summary>
  public int packageCount {
    get {
      int count = 0;
      foreach (var item in package) {
        if (item.equipped == 0) {
          count++;
        }
      }

      foreach (var pair in heroList) {
        var hero = pair.Value;

        if (hero.chip > 0) {
          count++;
        }
      }

      return count;
    }
  }

  public int TitleNum
  {
    get
    {
      // Counts titles whose "lv" is above zero; each titleList entry must carry an "lv" value.
      if (null == titleList) return 0;
      int total = 0;
      foreach (var kvp in titleList)
      {
        int lv = Convert.ToInt32(kvp.Value["lv"]);
        if (lv > 0) total++;
      }
      return total;
    }
  }

  /// <summary>
  /// Returns null when effect lacks the key, and also for any key other than "chatpaint", since
  /// only that type is turned into a PlayerBuffStatus.
  /// </summary>
  public PlayerBuffStatus GetBuffer(string type) {
    if (null == effect || !effect.ContainsKey(type)) return null;
    PlayerBuffStatus buff = null;
    if (type.Equals("chatpaint")) {
      Dictionary<string,object> d = DataParser.ToObject<Dictionary<string,object>>(effect[type]);
      buff = new PlayerBuffStatus();
      // The double cast requires the parsed "item" value to be a boxed long, as JSON integers come
      // out of the parser; any other boxed type throws here.
      buff.id = (int)(long)d["item"];
      buff.expireTime = DataParser.ParseDateTime(d["expire"]);
    }
    return buff;
  }

  /// <summary>
  /// Requires the equip_explore VIP right; the free explore is then available when no
  /// "EquipExploreFree" record exists or its date differs from today's server date.
  /// </summary>
  public bool HasFreeExplore() {
    bool hasFree = false;
    if (Grid.HasVIPRights(charge, VIPRights.equip_explore)) {
      if (!effect.ContainsKey("EquipExploreFree")) {
        hasFree = true;
      }
      else {
        Dictionary<string,object> data = DataParser.ToObject<Dictionary<string,object>>(effect["EquipExploreFree"]);
        DateTime dt = DataParser.ParseDateTime(data["date"]).Date;
        if (!dt.Equals(Singleton<ServerData>.Instance.Now.Date)) {
          hasFree = true;
        }
      }
    }
    return hasFree;
  }

  /// <summary>
  /// Fills display values for one title: current title level, the player's progress, the target for
  /// the next level, the level the button claims and whether it is clickable. Every out value gets
  /// a default first so a title missing from titleList reads as level 0.
  /// </summary>
  public void GetTitleValue(TitleConfig conf, out int titleLv, out int playerValue, out int condValue, out int btnValue, out bool btnActive)
  {
    btnActive = false;
    btnValue = 1;
    titleLv = 0;
    condValue = 0;
    playerValue = 0;

    if (titleList.ContainsKey(conf.id)) {
      Dictionary<string, object> info = titleList[conf.id];
      titleLv = Convert.ToInt32(info["lv"]);
      if (info.ContainsKey("cond")) {
        playerValue = Convert.ToInt32(info["cond"]);
      }
    }

    // Season titles store the max level in condition. Example: lv 2, cond 1, condition "5" raises
    // progress to 2, then condValue and btnValue become 3 with the button active; at lv 5 both
    // stay 5 and the button is inactive.
    if (conf.type == "season") {
      if (playerValue < titleLv)
        playerValue = titleLv;

      int maxLv = Convert.ToInt32(conf.condition);
      if (playerValue > maxLv)
        playerValue = maxLv;

      if (titleLv < maxLv) {
        btnActive = true;
        condValue = titleLv + 1;
        btnValue = titleLv + 1;
      }
      else {
        condValue = titleLv;
        btnValue = titleLv;
      }
    }
    else {
      // Known types take progress from live fields; any other type keeps the "cond" value stored
      // with the title.
      switch (conf.type) {
      case "charge":
        playerValue = charge;
        break;

      case "checkin":
        playerValue = totalCheckIn;
        break;

      // Counts heroes at both the hero level cap and the skill level cap from GlobalConfig.
      case "glodhero":
        playerValue = 0;
        foreach (var pair in heroList) {
          var hero = pair.Value;
          if (hero.level >= GlobalConfig.HERO_LEVEL_MAX && hero.skillLV >= GlobalConfig.SKILL_LEVEL_MAX) {
            playerValue = playerValue + 1;
          }
        }
        break;
      }

      // Condition lists one target per level separated by '|'. Example: "10|50|100" at lv 1
      // targets 50 with btnValue 2; at lv 3 it shows the last target 100, btnValue 3, inactive.
      string[] conds = conf.condition.Split('|');
      if (titleLv < conds.Length) {
        btnActive = true;
        condValue = Convert.ToInt32(conds[titleLv]);
        btnValue = titleLv + 1;
      }
      else {
        condValue = Convert.ToInt32(conds[conds.Length - 1]);
        btnValue = titleLv;
      }
    }
  }

  public event Action onChange;
  public event Action onFriendsChange;
  public event Action onFriendsInfo;

  /// <summary>
  /// Formats as "title_level", e.g. title 7 at lv 2 gives "7_2"; the selected title must exist in
  /// titleList with an "lv" entry.
  /// </summary>
  public string showTitle
  {
    get
    {
      if (title > 0)
        return string.Format("{0}_{1}", title , Convert.ToInt32(titleList[title]["lv"]));
      return string.Empty;
    }
  }

  /// <summary>
  /// JsonIgnore keeps these computed values out of Newtonsoft output, so only the underlying fields
  /// are written.
  /// </summary>
  [JsonIgnore]
  public int lv
  {
    get
    {
      return GetLv(exp);
    }
  }

  /// <summary>
  /// Escapes are not counted; Update compares this before and after win/lose to detect the first
  /// battle.
  /// </summary>
  [JsonIgnore]
  public int battleNum
  {
    get
    {
      return win + lose;
    }
  }

  /// <summary>
  /// Sums owned copies of every glyph belonging to the troop, then subtracts each copy placed on
  /// the current page. Example: glyph 12 owned 3 times and placed twice gives 1.
  /// </summary>
  public int UnusedGlyphsCountByTroop(int troopId) {
    int ret = 0;
    foreach (var pair in glyphsBag) {
      if (pair.Value > 0) {
        GlyphsConfigExpand conf = Grid.GetGlyphsConfig(int.Parse(pair.Key));
        if ((int)conf.troop == troopId) {
          ret += pair.Value;
          for (int i = 0; i < glyphsList[glyphsPage].Count; i++) {
            if (int.Parse(pair.Key) == glyphsList[glyphsPage][i]) {
              ret--;
            }
          }
        }
      }
    }
    return ret;
  }

  /// <summary>
  /// With a page index, subtracts copies placed on that page; with the default -1, subtracts the
  /// largest count used on any single page, since pages share the same bag. Example: 4 owned, page
  /// 0 uses 1, page 1 uses 3, gives 1.
  /// </summary>
  public int UnusedGlyphsCount(int glyphsId, int index = -1) {
    int ret = 0;
    if (glyphsBag.ContainsKey(glyphsId.ToString())) {
      ret = glyphsBag[glyphsId.ToString()];
    }
    // A missing or zero bag entry returns the count as is without scanning pages.
    if (ret > 0) {
      if (index >= 0) {
        for (int i = 0; i < glyphsList[index].Count; i++) {
          if (glyphsId == glyphsList[index][i]) {
            ret--;
          }
        }
      }
      else {
        int max = 0;
        int count = 0;
        for (int k = 0; k < glyphsList.Count; k++) {
          count = 0;
          for (int i = 0; i < glyphsList[k].Count; i++) {
            if (glyphsId == glyphsList[k][i]) {
              count++;
            }
          }
          if (count > max) {
            max = count;
          }
        }
        ret -= max;
      }
    }
    return ret;
  }

  /// <summary>
  /// True as soon as any glyph type has a spare copy with respect to the current page.
  /// </summary>
  public bool HasUnusedGlyphs() {
    foreach (var pair in glyphsBag) {
      if (UnusedGlyphsCount(int.Parse(pair.Key), glyphsPage) > 0) {
        return true;
      }
    }
    return false;
  }

  /// <summary>
  /// Inverse of GetLvExp: level n starts at n(n-1)/2 exp, so sqrt(2*exp + 0.25) - 0.5 gives n - 1
  /// there. Example: exp 0 gives 1, exp 1 gives 2, exp 3 gives 3, exp 4 stays 3; the result is
  /// capped at 30.
  /// </summary>
  public int GetLv(int exp)
  {
    int lv = (int)(Mathf.Sqrt(2 * exp + 0.25f) - 0.5f) + 1;
    lv = Mathf.Min(lv, 30);
    return lv;
  }

  /// <summary>
  /// Total exp needed to reach a level: lv 1 needs 0, lv 3 needs 3, lv 30 needs 435.
  /// </summary>
  public int GetLvExp(int lv)
  {
    return lv * (lv - 1) / 2;
  }

  /// <summary>
  /// Fraction of the way through the current level, e.g. exp 4 is level 3 (3..6), giving (4 - 3) /
  /// 3 ≈ 0.33; 0 at the cap of 30.
  /// </summary>
  public float GetLvUpPercent(int exp)
  {
    int level = GetLv(exp);
    if (level >= 30)
      return 0;

    int lvExp = Singleton<PlayerData>.Instance.GetLvExp(level);
    int nextLvExp = Singleton<PlayerData>.Instance.GetLvExp(level + 1);

    return (exp - lvExp) / (float)(nextLvExp - lvExp);
  }

  public int GetHeroCount()
  {
    int count = 0;
    foreach (var hero in heroList)
    {
      if (hero.Value.level > 0)
        count++;
    }
    return count;
  }

  /// <summary>
  /// Unowned heroes report skill level 1, and owned ones are clamped to at least 1.
  /// </summary>
  public int GetHeroSkillLevel(int heroID)
  {
    int level = 1;

    if (HasHero(heroID))
    {
      level = Singleton<PlayerData>.Instance.heroList[heroID].skillLevel;

      level = level < 1 ? 1 : level;
    }

    return level;
  }

  /// <summary>
  /// Defaults to 1 when the hero is not owned, while GetHeroHrLevel defaults to 0.
  /// </summary>
  public int GetHeroLevel(int heroID)
  {
    int level = 1;

    if (HasHero(heroID))
    {
      level = Singleton<PlayerData>.Instance.heroList[heroID].level;
    }

    return level;
  }

  public int GetHeroHrLevel(int heroID)
  {
    int level = 0;

    if (HasHero(heroID))
    {
      level = Singleton<PlayerData>.Instance.heroList[heroID].hrLevel;
    }

    return level;
  }

  public int HeroCount
  {
    get
    {
      if ( null == heroList) return 0;
      // Heroes with level 0 may sit in heroList but are not owned; only level above 0 counts here
      // and in HasHero.
      int total = 0;
      foreach (var kvp in heroList)
      {
        if (kvp.Value.level > 0) ++total;
      }
      return total;
    }
  }

  /// <summary>
  /// An entry counts as finished when its "rank" is above zero, and as rewarded when "rwd" is; a
  /// present entry must carry the key being read.
  /// </summary>
  public bool IsLevelFinished(int levelID)
  {
    if (null == levelData) return false;

    if (levelData.ContainsKey(levelID) && Convert.ToInt32(levelData[levelID]["rank"]) > 0)
      return true;
    else
      return false;
  }

  public bool IsLevelRewarded(int levelID)
  {
    if (null == levelData) return false;

    if (levelData.ContainsKey(levelID) && Convert.ToInt32(levelData[levelID]["rwd"]) > 0)
      return true;
    else
      return false;
  }

  /// <summary>
  /// Maps stage id to the highest finished level id in it; rebuilt by Update from "levelData" and
  /// extended by "levelData+".
  /// </summary>
  public Dictionary<int, int> lastFinishedLevelInStage = new Dictionary<int, int>();

  /// <summary>
  /// Falls back to stageID * 100, e.g. stage 3 gives 300, for a stage with no finished level.
  /// </summary>
  public int GetLastFinishedLevelInStage(int stageID)
  {
    if (lastFinishedLevelInStage.ContainsKey(stageID))
      return lastFinishedLevelInStage[stageID];
    else
      return stageID * 100;
  }

  /// <summary>
  /// Returns the highest stage whose stored level value reaches that stage's num in EmbattleConfig,
  /// or 0 when none does; stages without config data are skipped.
  /// </summary>
  public int GetLastFinishedStage()
  {
    Dictionary<int, int>.Enumerator iter = lastFinishedLevelInStage.GetEnumerator();

    int lastFinishedStage = 0;

    while (iter.MoveNext())
    {
      if (iter.Current.Key > lastFinishedStage)
      {
        var stageData = Singleton<EmbattleConfig>.Instance.GetStageData(iter.Current.Key);
        if (stageData == null)
          continue;

        if (iter.Current.Value >= stageData.num)
          lastFinishedStage = iter.Current.Key;
      }
    }

    return lastFinishedStage;
  }

  [JsonIgnore]
  public bool isMember
  {
    get
    {
      return memberDays > 0;
    }
  }

  [JsonIgnore]
  public bool isPaiedUser
  {
    get
    {
      return charge > 0;
    }
  }

  /// <summary>
  /// Rounds remaining time up to whole days: 1.2 days left gives 2, 0.5 days past gives 0, so
  /// isMember turns false once expired.
  /// </summary>
  [JsonIgnore]
  public int memberDays
  {
    get
    {
      return Mathf.CeilToInt((float)(memberAt - Singleton<ServerData>.Instance.Now).TotalDays);
    }
  }

  [JsonIgnore]
  public int doubleGoldDays
  {
    get
    {
      return Mathf.CeilToInt((float)(doubleGoldTimeAt - Singleton<ServerData>.Instance.Now).TotalDays);
    }
  }

  [JsonIgnore]
  public int doubleExpDays
  {
    get
    {
      return Mathf.CeilToInt((float)(doubleExpTimeAt - Singleton<ServerData>.Instance.Now).TotalDays);
    }
  }

  /// <summary>
  /// Static and stored in PlayerPrefs under "nickname", so it survives restarts; Update writes it
  /// whenever a nickname arrives, and it reads empty when nothing was saved.
  /// </summary>
  [JsonIgnore]
  public static string nickname2
  {
    get
    {
      if (PlayerPrefs.HasKey("nickname"))
      {
        return PlayerPrefs.GetString("nickname");
      }
      return string.Empty;
    }

    set
    {
      PlayerPrefs.SetString("nickname", value);
    }
  }

  public static bool IsGm
  {
    get
    {
      return Singleton<PlayerData>.Instance.gm;
    }
  }


  /// <summary>
  /// Shifts by (tzOffset - 8) hours: tzOffset 8 leaves the time unchanged, tzOffset 0 moves it back
  /// 8 hours.
  /// </summary>
  public static DateTime ToLocalTime(DateTime dt)
  {
    dt = dt.AddHours(-8 + Singleton<PlayerData>.Instance.tzOffset);

    return dt;
  }

  /// <summary>
  /// Never checked in allows check-in; otherwise allowed once the shifted check-in date falls
  /// before today's local date.
  /// </summary>
  public static bool CanCheckIn
  {
    get
    {
      if (Singleton<PlayerData>.Instance.checkInAt == new DateTime())
        return true;

      DateTime now = ToLocalTime(Singleton<PlayerData>.Instance.checkInAt);

      return now.Date < Singleton<ServerData>.Instance.LocalNow.Date;
    }
  }

  /// <summary>
  /// Counts down to the next local midnight, e.g. at 22:30 it formats 1 hour 30 minutes and under
  /// an hour only minutes; with no check-in yet, an empty time goes into the message.
  /// </summary>
  public static string NextCheckInTime
  {
    get
    {
      string time = string.Empty;

      if (Singleton<PlayerData>.Instance.checkInAt != new DateTime())
      {
        TimeSpan remaining = Singleton<ServerData>.Instance.LocalNow.Date.AddDays(1) - Singleton<ServerData>.Instance.LocalNow;

        if (remaining.Hours > 0)
          time = Localization.Format("hour-minute", remaining.Hours, remaining.Minutes);
        else
          time = Localization.Format("minutes", remaining.Minutes);
      }

      return Localization.Format("next-checkin-time", time);
    }
  }

  /// <summary>
  /// Wraps text in bracket color markup that turns it red, where "[-]" closes the color.
  /// </summary>
  public static string DisplayColorText(string text)
  {
    text = "[ff0000]" + text + "[-]";

    return text;
  }

  public int ChipNum(int heroID)
  {
    if (heroList.ContainsKey(heroID))
      return heroList[heroID].chip;

    return 0;
  }

  public bool IsTroopSelected(int troopId)
  {
    if (troopSelected == null) return false;
    return System.Array.IndexOf(troopSelected, troopId) >= 0;
  }

  public bool HasTroop(int troopId)
  {
    if (null == troopsInfo) return false;
    return troopsInfo.ContainsKey(troopId);
  }

  /// <summary>
  /// Ownership means an entry exists with level above zero, not merely a key in heroList.
  /// </summary>
  public bool HasHero(int id)
  {
    return heroList != null && heroList.ContainsKey(id) && heroList[id].level > 0;
  }

  /// <summary>
  /// Maps an achievement type to the player's current stat; unknown types return 0. "troop" reads
  /// troopsInfo.Count, so troops must be loaded.
  /// </summary>
  public int AchieveValue(string type)
  {
    int     current = 0;

    switch(type)
    {
    case "lv": 
      current    = Singleton<PlayerData>.Instance.lv;
      break;

    case "1v1":
      current    = Singleton<PlayerData>.Instance.win1v1;
      break;

    case "2v2":
      current    = Singleton<PlayerData>.Instance.win2v2;
      break;

    case "like":
      current    = Singleton<PlayerData>.Instance.good;
      break;

    case "checkin":
      current    = Singleton<PlayerData>.Instance.totalCheckIn;
      break;

    case "hero":
      current    = Singleton<PlayerData>.Instance.HeroCount;
      break;

    case "troop":
      current    = Singleton<PlayerData>.Instance.troopsInfo.Count;
      break;

    case "phone":
      current    = string.IsNullOrEmpty(Singleton<AccountData>.Instance.phone) ? 0 : 1;
      break;
    }
    return current;
  }

  /// <summary>
  /// Unlike FindItemByUid, returns null when package is not loaded.
  /// </summary>
  public ItemInfo FindItemInPackage(string uid)
  {
    if (null == package) return null;

    ItemInfo item = package.Find((ItemInfo obj) => { return obj.id.Equals(uid); });

    return item;
  }

  public int tempInt;
  public int fanNum;
  public int followNum;
  public MentorShip mentorShip;

  public int shareNum;
  public int allShareNum;

  public int glyphsLimit;

  /// <summary>
  /// Clears account fields before another login; heroList, package, glyph data, levelData and
  /// record keep their values until the next payload replaces them.
  /// </summary>
  public void Reset()
  {
    id = 0;
    gm = false;
    nickname = string.Empty;
		country = "unknow";
		exp = 0;
    score = 0;
    gold = 0;
    crystal = 0;
    charge = 0;
		good = 0;
		charm = 0;
    win = 0;
    lose = 0;
    escape = 0;
    guildId = 0;
    friendsLimit = 5;
    isNew = false;
    memberAt = new DateTime();
    doubleGoldTimeAt = new DateTime();
    doubleExpTimeAt = new DateTime();
    checkInLevel = 0;
    troopsInfo = null;
    // With this false, the next Update that carries "id" is treated as the initial load, so no
    // level-up popup or first-battle notification fires for it.
    _has_loaded = false;
    rewardList = null;

    _has_checkin_shown = false;

    _levelUpRecorder.Clear();

    this.recordUpdate = true;

    trialHero = null;
    wishActivity = null;
    trialId = 0;
    trialItems.Clear();
    fans.Clear();
    follows.Clear();
    friendRequest.Clear();

    haloList = null;
  }

  /// <summary>
  /// Set at the end of any Update that carries "id", so everything in that payload is still handled
  /// as initial load.
  /// </summary>
  [NonSerialized]
  private bool _has_loaded = false;

  [NonSerialized]
  public bool _has_checkin_shown = false;

  [NonSerialized]
  public bool _has_newbie_shown = false;

  /// <summary>
  /// Sets only the id, skipping the A/B test source, PlayerPrefs and chat resets that Update
  /// performs for "id".
  /// </summary>
  public void PreUpdate(IDictionary<string, object> data)
  {
    if (null == data)
      return;

    if (data.ContainsKey("id"))
    {
      id = Convert.ToInt32(data["id"]);
    }
  }

  public void Update(IDictionary<string, object> data)
  {
    if (null == data)
      return;

    if (data.ContainsKey("id"))
    {
      // A different id than the last one stored in PlayerPrefs means another account on this
      // device, so the newbie flag, chat caches and live fetcher are reset before the new id is
      // stored.
      id = Convert.ToInt32(data["id"]); Singleton<MyABTest>.Instance.SetDataSrc(id);

      int last_player_id = PlayerPrefs.GetInt("_last_login_player_id", -1);
      if (last_player_id != id) {
        _has_newbie_shown = false;
        channelChat.Clear();
        privateChat.Clear();
        Singleton<LiveFetcher>.Instance.Reset();
      }
      PlayerPrefs.SetInt("_last_login_player_id", id); 
    }
    if (data.ContainsKey("gm"))
      gm = (bool)data["gm"];

    if (data.ContainsKey("country")) {
      this.country = System.Convert.ToString(data["country"]);
    }

    if (data.ContainsKey("exp"))
    {
      // After the initial load, exp changes are checked for level-ups: e.g. exp 2 to 3 moves level
      // 2 to 3. During an online game the from/to pair is queued for ShowLevelUp; otherwise the
      // popup opens at once.
      if (_has_loaded)
      {
        int origExp = exp;
        exp = Convert.ToInt32(data["exp"]);
        int origLv = this.GetLv(origExp);
        int nowLv = this.GetLv(exp);
        if (nowLv > origLv) {
          if (RoomData.isOnlineGame) {
            _levelUpRecorder.Add(origLv);
            _levelUpRecorder.Add(nowLv);
          }
          else {
            showLevelUpWin(origLv, nowLv);
          }
        }
      }
      else
      {
        exp = Convert.ToInt32(data["exp"]);
      }
    }

    if (data.ContainsKey("score"))
      score = Convert.ToInt32(data["score"]);

    if (data.ContainsKey("charge"))
    {
      charge = Convert.ToInt32(data["charge"]);
      Singleton<NotificationCenter>.Instance.Notify(NotificationID.CHARGE_VALUE_CHANGED);
    }

    if (data.ContainsKey("good"))
      good = Convert.ToInt32(data["good"]);

    if (data.ContainsKey("charm"))
      charm = Convert.ToInt32(data["charm"]);

    // Taken before win and lose are applied so that a change from 0 to 1 battles after load raises
    // FIRST_BATTLE_OVER.
    var last_battle_num = battleNum;
    if (data.ContainsKey("win"))
      win = Convert.ToInt32(data["win"]);

    if (data.ContainsKey("lose"))
      lose = Convert.ToInt32(data["lose"]);

    if (_has_loaded) {
      var curr_battle_num = battleNum;
      if (last_battle_num == 0 && curr_battle_num == 1) {
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.FIRST_BATTLE_OVER);
      }
    }

    if (data.ContainsKey("escape"))
      escape = Convert.ToInt32(data["escape"]);

    if (data.ContainsKey("isNew"))
      isNew = Convert.ToBoolean(data["isNew"]);

    if (data.ContainsKey("createAt"))
      createAt = DataParser.ParseDateTime(data["createAt"]);

    if (data.ContainsKey("doubleGoldTimeAt"))
      doubleGoldTimeAt = DataParser.ParseDateTime(data["doubleGoldTimeAt"]);

    if (data.ContainsKey("doubleExpTimeAt"))
      doubleExpTimeAt = DataParser.ParseDateTime(data["doubleExpTimeAt"]);

    if (data.ContainsKey("checkInLevel"))
      checkInLevel = Convert.ToInt32(data["checkInLevel"]);

    if (data.ContainsKey("checkInAt"))
      checkInAt = DataParser.ParseDateTime(data["checkInAt"]);

    if (data.ContainsKey("totalCheckIn"))
      totalCheckIn = Convert.ToInt32(data["totalCheckIn"]);

    if (data.ContainsKey("currentHero"))
    {
      currentHero = Convert.ToInt32(data["currentHero"]);

      Singleton<NotificationCenter>.Instance.Notify(NotificationID.CURRENT_HERO_CHANGED);
    }

    if (data.ContainsKey("win1v1"))
      win1v1 = Convert.ToInt32(data["win1v1"]);

    if (data.ContainsKey("lose1v1"))
      lose1v1 = Convert.ToInt32(data["lose1v1"]);

    if (data.ContainsKey("win2v2"))
      win2v2 = Convert.ToInt32(data["win2v2"]);

    if (data.ContainsKey("lose2v2"))
      lose2v2 = Convert.ToInt32(data["lose2v2"]);

    if (data.ContainsKey("curAllWin"))
      curAllWin = Convert.ToInt32(data["curAllWin"]);

    if (data.ContainsKey("maxAllWin"))
      maxAllWin = Convert.ToInt32(data["maxAllWin"]);

    if (data.ContainsKey("maxScore"))
      maxScore = Convert.ToInt32(data["maxScore"]);

    if (data.ContainsKey("needRename"))
      needRename = Convert.ToBoolean(data["needRename"]);

    if (data.ContainsKey("heroList"))
      heroList = DataParser.ToObject<Dictionary<int, HeroInfo>>(data["heroList"]);

    if (data.ContainsKey("troopSelected")) {
      troopSelected = DataParser.ToObject<int[]>(data["troopSelected"]);

      PlayerPrefs.SetString("offline_troop_array", data["troopSelected"].ToString());

      Singleton<NotificationCenter>.Instance.Notify(NotificationID.TROOP_SELECT_CHANGED);
    }

    if (data.ContainsKey("shareRewards")) {
      shareRewards = DataParser.ToObject<ShareRewards>(data["shareRewards"]);
    }

    if (data.ContainsKey("shareLink")) {
      shareLink = System.Convert.ToString(data["shareLink"]);
    }

    if (data.ContainsKey("chestList")) {
      this.chestList = DataParser.ToObject<List<ChestInfo>>(data["chestList"]);
    }

    if (data.ContainsKey("activity")) {
      this.activity = DataParser.ToObject<Dictionary<string, object>>(data["activity"]);

      Singleton<NotificationCenter>.Instance.Notify(NotificationID.ACTIVITY);

      // The "19" activity entry drives wishActivity: an existing model is re-parsed, a new one
      // created if needed, and it is dropped when the entry is gone.
      if(activity.ContainsKey("19")) {
        if(wishActivity==null) wishActivity = new WishModel();
        wishActivity.Parse(activity["19"]);
      }
      else {
        wishActivity = null;
      }
    }

    // Replaces just the "19" entry inside the existing activity map, then refreshes wishActivity
    // the same way as a full activity update.
    if (data.ContainsKey("activity_wish")) {
      this.activity["19"] = data["activity_wish"];

      Singleton<NotificationCenter>.Instance.Notify(NotificationID.ACTIVITY);

      if(activity.ContainsKey("19")) {
        if(wishActivity==null) wishActivity = new WishModel();
        wishActivity.Parse(activity["19"]);
      }
      else {
        wishActivity = null;
      }
    }

    if (data.ContainsKey("achievement")) {
      this.achievement = DataParser.ToObject<Dictionary<string,object>>(data["achievement"]);
    }

    if (data.ContainsKey("playingRoom")) {
      this.playingRoom = System.Convert.ToString(data["playingRoom"]);
    }

    if (data.ContainsKey("dailyTask")) {
      this.dailyTask = DataParser.ToObject<DailyTask>(data["dailyTask"]);
    }

    if (data.ContainsKey("dailyChip")) {
      this.dailyChip = DataParser.ToObject<List<int>>(data["dailyChip"]);
    }

    // A "refreshAt" key starts a fresh DailyTask, and its value must already be a DateTime for the
    // cast; every other key is written into dailyTask.data as an int array, so a DailyTask must
    // exist beforehand.
    if (data.ContainsKey("dailyupdate")) {
      Dictionary<string, object> update = DataParser.ToObject<Dictionary<string,object>>(data["dailyupdate"]);
      if (update.ContainsKey("refreshAt")) {
        this.dailyTask = new DailyTask();
        this.dailyTask.refreshAt = (DateTime)update["refreshAt"];
      }
      foreach (var pair in update) {
        if (pair.Key == "refreshAt") {
          continue;
        }
        this.dailyTask.data[pair.Key] = DataParser.ToObject<int[]>(pair.Value);
      }
    }

    if (data.ContainsKey("glyphsSeat"))
    {
      glyphsSeat = DataParser.ToObject<List<int>>(data["glyphsSeat"]);
      Singleton<NotificationCenter>.Instance.Notify(NotificationID.GLYPHS_CHANGE);
    }

    if (data.ContainsKey("glyphsList"))
    {
      // Rebuilds every page as ObscuredInt values and sets a new random crypto key after each
      // page; TroopArrayTab is flagged so it reloads glyphs.
      glyphsList.Clear();
      List<List<int>> levels = DataParser.ToObject<List<List<int>>>(data["glyphsList"]);
      for (int i = 0; i < levels.Count; i++) {
        List<int> group = levels[i];
        List<ObscuredInt> cool_list = new List<ObscuredInt>();
        for (int j = 0; j < group.Count; j++) {
          cool_list.Add((ObscuredInt)group[j]);
        }
        glyphsList.Add(cool_list);
        ObscuredInt.SetNewCryptoKey(UnityEngine.Random.Range(int.MinValue, int.MaxValue));
      }

      TroopArrayTab.glyphs_changed = true;
      Singleton<NotificationCenter>.Instance.Notify(NotificationID.GLYPHS_CHANGE);
    }

    if (data.ContainsKey("glyphsBag"))
    {
      glyphsBag = DataParser.ToObject<Dictionary<string, int>>(data["glyphsBag"]);
    }

    if (data.ContainsKey("glyphsPage"))
    {
      glyphsPage = Convert.ToInt32(data["glyphsPage"]);
      TroopArrayTab.glyphs_changed = true;
      Singleton<NotificationCenter>.Instance.Notify(NotificationID.GLYPHS_CHANGE);
    }

    if (data.ContainsKey("exploreNum"))
    {
      this.exploreNum = Convert.ToInt32(data["exploreNum"]);
    }

    if (data.ContainsKey("exploreRefresh"))
    {
      this.exploreRefresh = DataParser.ParseDateTime(data["exploreRefresh"]);
    }

    if (data.ContainsKey("exploreFreeAt"))
    {
      this.exploreFreeAt = DataParser.ParseDateTime(data["exploreFreeAt"]);
    }

    // Merges count changes into the existing glyphsBag, which must already have been loaded.
    if (data.ContainsKey("glyphsupdate"))
    {
      Dictionary<string, int> d = DataParser.ToObject<Dictionary<string, int>>(data["glyphsupdate"]);
      Dictionary<string, int>.Enumerator iter = d.GetEnumerator();
      while (iter.MoveNext())
      {
        glyphsBag[iter.Current.Key] = iter.Current.Value;
      }
    }

    // Newly gained glyphs are shuffled and announced as reward pairs, e.g. [5, 9] becomes
    // ["glyphs5", 1, "glyphs9", 1] in random order, between RewardWin.BeginListen and StopListen.
    if (data.ContainsKey("glyphs"))
    {
      List<int> glyphs = DataParser.ToObject<List<int>>(data["glyphs"]);
      glyphs.ListRandom();
      RewardWin.BeginListen();
      List<object> rewards = new List<object>();
      for (int i = 0; i < glyphs.Count; i++) {
        rewards.Add("glyphs" + glyphs[i]);
        rewards.Add(1);
      }
      Singleton<NotificationCenter>.Instance.Notify(NotificationID.GET_REWARD, rewards.ToArray());
      RewardWin.StopListen();
    }

    if (data.ContainsKey("troopsInfo"))
    {
      var old_data = this.troopsInfo;
      this.troopsInfo = DataParser.ToObject<Dictionary<int, TroopInfo>>(data["troopsInfo"]);

      if (null != old_data)
      {
        if (this.troopsInfo.Count != old_data.Count)
        {
          foreach (var newTroop in this.troopsInfo.Values)
          {
            foreach (var oldTroop in old_data.Values)
            {
              if (newTroop.id == oldTroop.id)
              {
                continue;
              }
            }
          }
        }
      }
    }

    if (data.ContainsKey("levelData"))
    {
      Dictionary<string, Dictionary<string, object>> d
      = DataParser.ToObject<Dictionary<string, Dictionary<string, object>>>(data["levelData"]);

      Dictionary<string, Dictionary<string, object>>.Enumerator iter = d.GetEnumerator();

      if (null == levelData)
        levelData = new Dictionary<int, Dictionary<string, object>>();

      // A full levelData replaces both maps, so stage progress is recomputed only from this
      // payload.
      levelData.Clear();
      lastFinishedLevelInStage.Clear();

      while (iter.MoveNext())
      {
        int levelId = int.Parse(iter.Current.Key);

        levelData[levelId] = iter.Current.Value;

        if (iter.Current.Value.ContainsKey("rank"))
        {
          if (Convert.ToInt32(iter.Current.Value["rank"]) > 0)
          {
            // The stage id comes from rounding levelId / 100, e.g. level 312 gives 3.12 and stage
            // 3.
            int stage = Mathf.RoundToInt(levelId / 100f);

            if (lastFinishedLevelInStage.ContainsKey(stage))
            {
              if (lastFinishedLevelInStage[stage] < levelId)
                lastFinishedLevelInStage[stage] = levelId;
            }
            else
              lastFinishedLevelInStage[stage] = levelId;
          }
        }
      }
    }

    // Incremental level results are merged into the existing levelData, so a full "levelData" must
    // have arrived earlier; only the highest finished level per stage is kept.
    if (data.ContainsKey("levelData+")) {
      Dictionary<string, Dictionary<string, object>> d
      = DataParser.ToObject<Dictionary<string, Dictionary<string, object>>>(data["levelData+"]);

      Dictionary<string, Dictionary<string, object>>.Enumerator iter = d.GetEnumerator();

      while (iter.MoveNext())
      {
        int levelId = int.Parse(iter.Current.Key);

        levelData[levelId] = iter.Current.Value;

        if (iter.Current.Value.ContainsKey("rank"))
        {
          if (Convert.ToInt32(iter.Current.Value["rank"]) > 0)
          {
            int stage = Mathf.RoundToInt(levelId / 100f);

            if (lastFinishedLevelInStage.ContainsKey(stage))
            {
              if (lastFinishedLevelInStage[stage] < levelId)
                lastFinishedLevelInStage[stage] = levelId;
            }
            else
              lastFinishedLevelInStage[stage] = levelId;
          }
        }
      }
    }

    if (data.ContainsKey("nickname"))
    {
      // Line breaks are stripped before the name is stored and mirrored into the PlayerPrefs copy.
      nickname = System.Convert.ToString(data["nickname"]).Replace("\n", string.Empty).Replace("\r", string.Empty);
      nickname2 = nickname;
    }

    if (data.ContainsKey("memberAt"))
      memberAt = DataParser.ParseDateTime(data["memberAt"]);

    if (data.ContainsKey("gold"))
    {
      gold = Convert.ToInt32(data["gold"]);
      // The _has_loaded flag rides along so listeners can tell the initial value from a later
      // change; crystal and several item notifications do the same.
      Singleton<NotificationCenter>.Instance.Notify(NotificationID.GOLD_CHANGED, new object[] { _has_loaded });

    }

    if (data.ContainsKey("crystal"))
    {
      crystal = Convert.ToInt32(data["crystal"]);
      Singleton<NotificationCenter>.Instance.Notify(NotificationID.CRYSTAL_CHANGED, new object[] { _has_loaded });
    }

    if (data.ContainsKey("friendsLimit"))
    {
      friendsLimit = Convert.ToInt32(data["friendsLimit"]);

      if (onFriendsInfo != null)
        onFriendsInfo();
    }

    if (data.ContainsKey("friend"))
    {
      if (null == friendsInfo)
        friendsInfo = new Dictionary<int, ServerPlayer>();

      ServerPlayer ply = DataParser.ToObject<ServerPlayer>(data["friend"]);
      // An existing friend is replaced but keeps its local hasMsg flag and fires onFriendsInfo; a
      // new friend is added and fires onFriendsChange instead.
      if (friendsInfo.ContainsKey(ply.id))
      {
        ply.hasMsg = friendsInfo[ply.id].hasMsg;
        friendsInfo[ply.id] = ply;

        if (onFriendsInfo != null)
          onFriendsInfo();
      }
      else
      {
        friendsInfo.Add(ply.id, ply);

        if (onFriendsChange != null)
          onFriendsChange();
      }
    }

    if (data.ContainsKey("friendRequest") ) {
      friendRequest = DataParser.ToObject<Dictionary<int,FriendRequestInfo>>(data["friendRequest"]);

      if(onFriendsChange != null)
        onFriendsChange();
    }

    if (data.ContainsKey("friend-"))
    {
      // onFriendsChange fires even when the id was not in the friend list.
      int friendID = Convert.ToInt32(data["friend-"]);
      if (null != friendsInfo && friendsInfo.ContainsKey(friendID))
      {
        friendsInfo.Remove(friendID);
      }
      if (null != onFriendsChange)
        onFriendsChange();
    }

    if (data.ContainsKey("hero"))
    {
      if (null == heroList)
        heroList = new Dictionary<int, HeroInfo>();

      HeroInfo heroInfo = DataParser.ToObject<HeroInfo>(data["hero"]);

      if (!HasHero(heroInfo.id)) {
      }
      else if (currentHero == heroInfo.id) {
        // For the current hero, skill data is rebuilt when the level changes or the set of
        // equipped items differs.
        if (heroInfo.level != heroList[heroInfo.id].level) {
          heroList[heroInfo.id] = heroInfo;
          HeroSkillController.CreateCurrentSkillData();
        }
        else {
          // Equipment is compared as a multiset: old non-empty values are collected and each new
          // one removed. Old {a,b} and new {b,a} match; new {a,c} fails on c; a leftover old value
          // also counts as a difference.
          bool sameEquip = true;
          List<string> equips = new List<string>();
          if (heroList[heroInfo.id].equip != null) {
            foreach (var pair in heroList[heroInfo.id].equip) {
              if (!string.IsNullOrEmpty(pair.Value)) {
                equips.Add(pair.Value);
              }
            }
          }
          if (heroInfo.equip != null) {
            foreach (var pair in heroInfo.equip) {
              if (!string.IsNullOrEmpty(pair.Value)) {
                if (equips.Contains(pair.Value)) {
                  equips.Remove(pair.Value);
                }
                else {
                  sameEquip = false;
                  break;
                }
              }
            }
          }
          if (sameEquip) {
            sameEquip = equips.Count == 0;
          }
          if (!sameEquip) {
            heroList[heroInfo.id] = heroInfo;
            HeroSkillController.CreateCurrentSkillData();
          }
        }
      }
      // The incoming hero always replaces the stored entry, whatever the checks above decided.
      heroList[heroInfo.id] = heroInfo;

      Singleton<NotificationCenter>.Instance.Notify(NotificationID.HERO_INFO_CHANGED);
    }

    // Merges heroes by id without removing ones absent from the list.
    if (data.ContainsKey("heros"))
    {
      if (null == heroList)
        heroList = new Dictionary<int, HeroInfo>();

      List<HeroInfo> ls = DataParser.ToObject<List<HeroInfo>>(data["heros"]);
      for (int i = 0; i < ls.Count; i++) {
        HeroInfo heroInfo = ls[i];
        heroList[heroInfo.id] = heroInfo;
      }

      Singleton<NotificationCenter>.Instance.Notify(NotificationID.HERO_INFO_CHANGED);
    }

    if (data.ContainsKey("troop"))
    {
      if (null == troopsInfo)
        troopsInfo = new Dictionary<int, TroopInfo>();

      TroopInfo troopInfo = DataParser.ToObject<TroopInfo>(data["troop"]);
      troopsInfo[troopInfo.id] = troopInfo;
    }

    if (data.ContainsKey("troops"))
    {
      if (null == troopsInfo)
        troopsInfo = new Dictionary<int, TroopInfo>();

      var troops = DataParser.ToObject<List<TroopInfo>>(data["troops"]);
      foreach (var ti in troops) {
        troopsInfo[ti.id] = ti;
      }
    }

    if (data.ContainsKey("friendsInfo"))
    {
      friendsInfo = DataParser.ToObject<Dictionary<int, ServerPlayer>>(data["friendsInfo"]);

      // Only on the initial load and with no chat cached, each friend's stored chat history is
      // loaded into privateChat.
      if (!_has_loaded && this.privateChat.Count == 0) {
        foreach (var pair in friendsInfo) {
          var chatInfos = Singleton<ChatRecorder>.Instance.GetChatRecord(this.id, pair.Value.id);
          if (null != chatInfos)
            this.privateChat[pair.Value.id] = chatInfos;
        }
      }

      if (onFriendsChange != null)
        onFriendsChange();
    }

    if (data.ContainsKey("updatechest")) {
      var dic = DataParser.ToObject<Dictionary<string,object>>(data["updatechest"]);
      this.chestList = DataParser.ToObject<List<ChestInfo>>(dic["chestList"]);
    }

    // Both reward keys are parsed and pushed to the reward window for display.
    if (data.ContainsKey("showreward")) {
      List<object> rewards = DataParser.ParseReward(data["showreward"]);
      RewardWin.instance.PushReward(rewards);
    }

    if (data.ContainsKey("attachreward")) {
      List<object> att_rewards = DataParser.ParseReward(data["attachreward"]);
      RewardWin.instance.PushReward(att_rewards);
    }

    if (data.ContainsKey("index")) {
      this.tempInt = Convert.ToInt32(data["index"]);
    }

      if (data.ContainsKey("guildId"))
      {
      this.guildId = Convert.ToInt32(data["guildId"]);

      // A guild id of zero or less means no guild: guild data is reset and GUILD_LEAVE fires; a
      // positive id fires GUILD_UPDATE_ID.
      if (this.guildId <= 0)
      {
        Singleton<GuildData>.Instance.Reset();
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_LEAVE);
      }
      else
      {
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.GUILD_UPDATE_ID);
      }
    }

    // Each tracking entry is passed to Tracking according to its type string.
    if (data.ContainsKey("tracking")) {
      var tracking = DataParser.ToObject<List<TrackingBonusItem>>(data["tracking"]);
      for (int i = 0; i < tracking.Count; i++) {
        if (tracking[i].type == "buy") {
          Tracking.Buy(tracking[i].item,
            tracking[i].amount,
            tracking[i].price);
        }
        if (tracking[i].type == "use") {
          Tracking.Use(tracking[i].item,
            tracking[i].amount,
            tracking[i].price);
        }
        else if (tracking[i].type == "bonuscrystal") {
          Tracking.Bonus(tracking[i].amount, tracking[i].source);
        }
        else if (tracking[i].type == "bonusitem") {
          Tracking.Bonus(tracking[i].item, tracking[i].amount, tracking[i].price, tracking[i].source);
        }
      }
    }

    if (data.ContainsKey("rewardList")) {
      rewardList = DataParser.ToObject<List<SystemReward>>(data["rewardList"]);
    }

    if (data.ContainsKey("title")) {
      this.title = Convert.ToInt32(data["title"]);
    }

    if (data.ContainsKey("titleList")) {
      this.titleList = DataParser.ToObject<Dictionary<int,Dictionary<string, object>>>(data["titleList"]);
    }

    if (data.ContainsKey("challenge")) {
      this.challenge = DataParser.ToObject<Dictionary<string,object>>(data["challenge"]);
    }

    if (data.ContainsKey("effect")) {
      this.effect = DataParser.ToObject<Dictionary<string,object>>(data["effect"]);

      if (effect.ContainsKey("trial")) {
        Dictionary<string, object> items_dic = DataParser.ToObject<Dictionary<string,object>>(effect["trial"]);
        trialId = Convert.ToInt32(items_dic["hero"]);
        trialItems = DataParser.ToObject<Dictionary<int,object>>(items_dic["items"]);
        // The trial hero is deserialized from the item property's value for the trial id, and only
        // when that id also has an entry in trialItems.
        if(trialId > 0 && trialItems.ContainsKey(trialId))
        {
          ItemProperty prop = Singleton<ItemConfig>.Instance.GetItemProperty(trialId);
          trialHero = DataParser.DeserializeObject<HeroInfo>(prop.value);
        }
        else
          trialHero = null;
      }

      if (effect.ContainsKey("halo")) {
        this.haloList = DataParser.ToObject<List<HaloInfo>>(effect["halo"]);
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.HALO_INFO_CHANGED);
      }
    }

    if(data.ContainsKey("haloList"))
    {
      this.haloList = DataParser.ToObject<List<HaloInfo>>(data["haloList"]);
      Singleton<NotificationCenter>.Instance.Notify(NotificationID.HALO_INFO_CHANGED);
    }

    if (data.ContainsKey("tzOffset")) {
      this.tzOffset = Convert.ToInt32(data["tzOffset"]);
    }

    if (data.ContainsKey("package"))
    {
      this.package = DataParser.ToObject<List<ItemInfo>>(data["package"]);
    }

    // Merges changed items by uid: a new uid with a positive count is added, a zero or negative
    // count removes an existing entry, and any other count replaces it.
    if (data.ContainsKey("items"))
    {
      List<ItemInfo> items = DataParser.ToObject<List<ItemInfo>>(data["items"]);

      for (int i = 0; i < items.Count; i++)
      {
        int index = package.FindIndex((ItemInfo m) => { return m.id == items[i].id; });
        if (index < 0)
        {
          if (items[i].num > 0) //不存在该物品 && 物品数量 > 0
            package.Add(items[i]);
        }
        else
        {
          if (items[i].num <= 0) //存在该物品 && 物品数量<=0
            package.RemoveAt(index);
          else
            package[index] = items[i];
        }

        // Each changed item then raises the notification that matches its type or item number.
        if (items[i].type == "redpacket")
        {
          Singleton<NotificationCenter>.Instance.Notify(NotificationID.REDPACKAGE_UPDATE);
        }
        else if (items[i].item == 3) //公会印记
        {
          Singleton<NotificationCenter>.Instance.Notify(NotificationID.SIGNET_CHANGED, new object[] { _has_loaded });
        }
        else if (items[i].item == 4) //友情密码
        {
          if (null != onFriendsChange)
            onFriendsChange();
        }
        else if (items[i].item == 2)  //符文粉尘
        {
          Singleton<NotificationCenter>.Instance.Notify(NotificationID.DUST_CHANGED, new object[] { _has_loaded });
        }
        else if (items[i].item == 51) //活力
        {
          Singleton<NotificationCenter>.Instance.Notify(NotificationID.ENERGY_CHANGED, new object[] { _has_loaded });
        }
        else if (items[i].item == 31) //印魂
        {
          Singleton<NotificationCenter>.Instance.Notify(NotificationID.ESSENCE_CHANGED, new object[] { _has_loaded });
        }
      }
    }

    if (data.ContainsKey("formation"))
    {
      this.formation = DataParser.ToObject<List<Formation>>(data["formation"]);
      Singleton<NotificationCenter>.Instance.Notify(NotificationID.FORMATION_CHANGED);
    }

    if (data.ContainsKey("recordUpdate")) {
      this.recordUpdate = Convert.ToBoolean(data["recordUpdate"]);
    }

    // A full record replaces the stored battle records and clears recordUpdate.
    if (data.ContainsKey("record")) {
      this.record = DataParser.ToObject<Dictionary<int,Dictionary<string,object>>>(data["record"]);
      Singleton<PlayerData>.Instance.recordUpdate = false;
    }

    // Appended records are trimmed to "num_battle_record" (default 20) by dropping the smallest
    // key after each insert, e.g. keys 1..20 plus 21 drops 1.
    if (data.ContainsKey("record+")) {
      Dictionary<int,Dictionary<string,object>> append_record = DataParser.ToObject<Dictionary<int,Dictionary<string,object>>>(data["record+"]);
      int num_record = Grid.GetGameConfig<int>("num_battle_record", 20);
      Dictionary<int,Dictionary<string,object>>.Enumerator iter = append_record.GetEnumerator();
      while (iter.MoveNext()) {
        this.record[iter.Current.Key] = iter.Current.Value;
        if (this.record.Count > num_record) {
          int min_key = int.MaxValue;
          foreach (int key in this.record.Keys) {
            if (key < min_key) {
              min_key = key;
            }
          }
          this.record.Remove(min_key);
        }
      }
    }

    // Placed after the hero and glyph sections so rebuilt skill data sees the new current hero and
    // glyph page.
    if (data.ContainsKey("currentHero") || data.ContainsKey("glyphsPage")) {
      HeroSkillController.CreateCurrentSkillData();
    }

    if (data.ContainsKey("mentorShip")) {
      mentorShip = DataParser.ToObject<MentorShip>(data["mentorShip"]);
    }

    // Requires mentorShip to exist, either from an earlier payload or from "mentorShip" in this
    // one.
    if (data.ContainsKey("mentorTask")) {
      mentorShip.task = DataParser.ToObject<Dictionary<string,Dictionary<string,int>>>(data["mentorTask"]);
    }

    if (data.ContainsKey("shareNum")) {
      this.shareNum = Convert.ToInt32(data["shareNum"]);
    }

    if (data.ContainsKey("allShareNum")) {
      this.allShareNum = Convert.ToInt32(data["allShareNum"]);
    }

    if (data.ContainsKey("glyphsLimit")) {
      this.glyphsLimit = Convert.ToInt32(data["glyphsLimit"]);
    }

    if (data.ContainsKey("safetyCode")) {
      this.safetyCode = Convert.ToBoolean(data["safetyCode"]);
    }

    if (data.ContainsKey("safetyPass")) {
      this.safetyPass = Convert.ToBoolean(data["safetyPass"]);
    }

    if (data.ContainsKey("fanNum")) {
      this.fanNum = Convert.ToInt32(data["fanNum"]);
    }

    if (data.ContainsKey("followNum")) {
      this.followNum = Convert.ToInt32(data["followNum"]);
    }

    // Fans and follows are merged by player id; only follow changes raise FOLLOW_INFO_CHANGED.
    if (data.ContainsKey("fans")) {
      List<ServerPlayer> datas = DataParser.ToObject<List<ServerPlayer>>(data["fans"]);

      for (int i = 0; i < datas.Count; i++)
      {
        fans[datas[i].id] = datas[i];
      }
    }

    if (data.ContainsKey("follows")) {
      List<ServerPlayer> datas = DataParser.ToObject<List<ServerPlayer>>(data["follows"]);

      for (int i = 0; i < datas.Count; i++)
      {
        follows[datas[i].id] = datas[i];
      }
    }

    if (data.ContainsKey("fan")) {
      ServerPlayer ply = DataParser.ToObject<ServerPlayer>(data["fan"]);

      fans[ply.id] = ply;
    }

    if (data.ContainsKey("follow")) {
      ServerPlayer ply = DataParser.ToObject<ServerPlayer>(data["follow"]);

      follows[ply.id] = ply;

      Singleton<NotificationCenter>.Instance.Notify(NotificationID.FOLLOW_INFO_CHANGED);
    }

    if (data.ContainsKey("fan-")) {
      int playerID = System.Convert.ToInt32(data["fan-"]);

      fans.Remove(playerID);
    }

    if (data.ContainsKey("follow-")) {
      int playerID = System.Convert.ToInt32(data["follow-"]);

      follows.Remove(playerID);

      Singleton<NotificationCenter>.Instance.Notify(NotificationID.FOLLOW_INFO_CHANGED);
    }

    // Marks the initial load done only after every other key in the payload has been applied.
    if (data.ContainsKey("id"))
    {
      _has_loaded = true;
    }

    // Fires once per Update call, after all sections, whichever keys were present.
    if (onChange != null)
      onChange();
  }

  /// <summary>
  /// Ignores non-increasing pairs and opens the level-up popup from the root page.
  /// </summary>
  private void showLevelUpWin(int fromLV, int toLV) {

    if (fromLV >= toLV) return;

    var win = MyPage.RootPopUp("UserLevelUpWin").GetComponent<UserLevelUpWin>();
    if (win != null) {
      win.Init(fromLV, toLV);
    }
  }

  /// <summary>
  /// Holds from/to level pairs queued during online games; ShowLevelUp uses the first from and last
  /// to, so [3,4,4,6] shows one popup from 3 to 6, then clears.
  /// </summary>
  private List<int> _levelUpRecorder = new List<int>();
  public void ShowLevelUp() {
    if (_levelUpRecorder.Count == 0) return;
    showLevelUpWin(_levelUpRecorder[0], _levelUpRecorder[_levelUpRecorder.Count - 1]);
    _levelUpRecorder.Clear();
  }

  public Dictionary<int, ServerPlayer> fans = new Dictionary<int, ServerPlayer>();
  public Dictionary<int, ServerPlayer> follows = new Dictionary<int, ServerPlayer>();

  /// <summary>
  /// privateChat is keyed by friend id and channelChat by channel name; both are cleared when a
  /// different player id logs in.
  /// </summary>
  public Dictionary<int, List<ChatInfo>> privateChat = new Dictionary<int, List<ChatInfo>>();
  public Dictionary<string, List<ChatInfo>> channelChat = new Dictionary<string, List<ChatInfo>> ();

  /// <summary>
  /// Returns null when the socket is not connected; otherwise fills a pooled PlayerSyncData with
  /// this player's identity, currency, current hero levels, title, selected troops and selected
  /// halo.
  /// </summary>
  public PlayerSyncData CreateSelfSyncData() {
    if (!WebSocketClient.instance.IsConnected) return null;
    var data = PlayerSyncData.Obtain();

    data.playerUserId     = this.id;
    data.playerNickName   = this.nickname;
    data.gold             = this.gold;
    data.crystal          = this.crystal;

    data.country          = this.country;
    data.guildId          = this.guildId;
    data.guildName        = Singleton<GuildData>.Instance.InGuild ? Singleton<GuildData>.Instance.name : string.Empty;
    data.currentHero      = this.currentHero;
    data.heroLv           = this.GetHeroLevel(this.currentHero);
    data.activeSkillLv    = this.GetHeroSkillLevel(this.currentHero);

    data.skillTimes = 0;
    data.title = this.showTitle;
    data.ai = false;
    data.heroHr = this.GetHeroHrLevel(this.currentHero);
    // troopSelected must be loaded here, since it is iterated without a null check.
    foreach (var val in this.troopSelected) {
      data.troops.Add(val);
    }

    var halo = this.selectHaloInfo;
    if (null != halo) {
      data.SetHalo(halo);
    }

    data.InitTroopSkillSwitch();

    return data;
  }

  /// <summary>
  /// Set true initially and by Reset or the "recordUpdate" key, and cleared when a full "record"
  /// payload arrives.
  /// </summary>
  public bool recordUpdate = true;
  public Dictionary<int, Dictionary<string,object>> record = new Dictionary<int, Dictionary<string, object>>();

  public List<SystemReward> rewardList;

  /// <summary>
  /// CheckSafetyCode prompts for the code only while safetyCode is set and safetyPass is not.
  /// </summary>
  public bool safetyCode;
  public bool safetyPass;
}
