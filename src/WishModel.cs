/*
 * Client-side view of one wish task: the server fields plus derived properties that look up the
 * configured task and check progress. Parse fills the fields through RawData and turns completeAt
 * from Unix seconds into a DateTime. The properties find the task in WishConfig by id and the
 * subtask by index. isCurFinish checks live PlayerData, GuildData and config values against that
 * subtask's target, and the cooldown properties compare completeAt with server local time by
 * calendar date.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class WishModel
{
    /// <summary>
    /// Wire shape read by Parse; completeAt arrives as a long and is converted to DateTime there.
    /// </summary>
    public class RawData
    {
        public int id;
        public int score;
        public int task;
        public List<string> bonus;
        public int hero;
        public int troop;
        public int cond; // 当前进度
        public long completeAt;
    }

    public int id;
    public int score; // 当前进度对应等级
    public int task; // subTask 序列指标

    public List<string> bonus; // 预览数据

    public int hero;
    public int troop;
    public int cond;

    public DateTime completeAt; // 跳转到下一个ID任务的时间

    /// <summary>
    /// Cooldown date
    /// </summary>
    public TimeSpan cooldown
    {
        // Runs from now to the midnight that starts completeAt's local date, plus one day, so it
        // ends at the close of that day; e.g. completeAt at 10:00 and now 20:00 the same day gives
        // 4 hours.
        get
        {
            // 以服务器时间为第一刷新时间(UTC+0)
            DateTime t = ServerData.LocalTime(completeAt);
            DateTime now = Singleton<ServerData>.Instance.LocalNow;
            TimeSpan ts = t.Date - now;
            // 当天也显示为剩余1天
            ts = ts.Add(new TimeSpan(1, 0, 0, 0));
            return ts;
        }
    }

    /// <summary>
    /// Whether it is still in cooldown
    /// </summary>
    public bool inCooldown
    {
        get
        {
            DateTime t = ServerData.LocalTime(completeAt);
            DateTime now = Singleton<ServerData>.Instance.LocalNow;
            // True through the whole local calendar day of completeAt and before it; it turns
            // false at the next midnight, when cooldown reaches zero.
            return now.Date <= t.Date;
        }
    }

    /// <summary>
    /// Whether current subtask has been finished
    /// </summary>
    public bool isCurFinish
    {
        get
        {
            SubWishTask st = curSubtask;
            // Returns false when the task or subtask is missing and, after the switch, for any
            // task type not listed.
            if (st == null) return false;

            switch (st.task)
            {
                case "score":
                    // The target is relative to the score stored with this wish: stored 1000 and
                    // value 200 need a player score of 1200.
                    return Singleton<PlayerData>.Instance.score >= this.score + st.value;
                case "glyphsvalue":
                    {
                        int glyphsValue = 0;
                        int factor = (int)Grid.GetGameConfig("glyphs_compose_factor");
                        int[] troops = Singleton<PlayerData>.Instance.troopSelected;
                        List<ObscuredInt> ilist = Singleton<PlayerData>.Instance.glyphsList[Singleton<PlayerData>.Instance.glyphsPage];
                        for (int i = 0; i < ilist.Count; ++i)
                        {
                            int glyph = (int)ilist[i];
                            if (glyph <= 0) continue;

                            GlyphsConfigExpand gcfg = Grid.GetGlyphsConfig(glyph);
                            if (gcfg == null) continue;

                            // A glyph on the active page counts only if its troop is among the
                            // selected troops, and it adds factor to the power lv; with factor 3 a
                            // level-2 glyph adds 9.
                            int troopIdx = Array.FindIndex(troops, obj => obj == (int)gcfg.troop);
                            if (troopIdx < 0) continue;

                            glyphsValue += (int)Mathf.Pow(factor, (int)gcfg.lv);
                        }
                        return glyphsValue >= st.value;
                    }
                case "herovalue":
                    {
                        HeroInfo hi = Singleton<PlayerData>.Instance.heroList[Singleton<PlayerData>.Instance.currentHero];
                        int heroValue = 0;
                        int goldAccu = 0;
                        int crystalAccu = 0;
                        // Sums upgrade gold for levels 1 to level-1 and skill chips for 1 to
                        // skillLV-1, weighted by 0.2 and the chip rate (6 by default), then
                        // rounded; 1000 gold and 10 chips give 200 + 60 = 260.
                        for (int i = 1; i < hi.level; ++i)
                            goldAccu += Grid.GetHeroUpgradeGold(i);
                        for (int i = 1; i < hi.skillLV; ++i)
                            crystalAccu += Singleton<HeroSkillProperty>.Instance.GetActiveSkillLevelInfo(i).chip;
                        float ex_chip_rate = Grid.GetGameConfig<float>("herochip_crystal_rate", 6f);
                        float ex_gold_rate = 0.2f;
                        heroValue = Mathf.RoundToInt(goldAccu * ex_gold_rate + crystalAccu * ex_chip_rate);
                        return heroValue >= st.value;
                    }
                case "equipvalue":
                    {
                        int equipValue = 0;
                        int factor = Grid.GetGameConfig<int>("equip_compose_factor", 3);
                        HeroInfo hi = Singleton<PlayerData>.Instance.heroList[Singleton<PlayerData>.Instance.currentHero];
                        foreach (KeyValuePair<string, string> pair in hi.equip)
                        {
                            if (string.IsNullOrEmpty(pair.Value)) continue;
                            // Each equipped slot is matched to a package item by id; empty slots,
                            // unknown items and items without equipment config add nothing, and
                            // the others add essence times factor^level, e.g. essence 5 at level 2
                            // with factor 3 adds 45.
                            ItemInfo item = Singleton<PlayerData>.Instance.package.Find(obj => obj.id.Equals(pair.Value));
                            if (item == null) continue;

                            EquipmentEffectData equipCfg = Singleton<EquipmentConfig>.Instance.GetConfig(item.item);
                            if (equipCfg == null) continue;

                            equipValue += (int)((int)equipCfg.essence * Mathf.Pow(factor, item.level));
                        }
                        return equipValue >= st.value;
                    }
                case "like":
                case "livegift":
                case "friend":
                    // These types compare the server-reported cond counter rather than local data.
                    return this.cond >= st.value;
                case "embattle":
                    {
                        return Singleton<PlayerData>.Instance.IsLevelFinished(st.value);
                    }
                case "guild":
                    return Singleton<GuildData>.Instance.InGuild;
            }
            return false;
        }
    }

    /// <summary>
    /// Whether the current subtask is the last
    /// </summary>
    public bool isLastSubtask
    {
        get
        {
            if (!Singleton<WishConfig>.Instance.dataDic.ContainsKey(this.id)) return false;
            WishTask task = Singleton<WishConfig>.Instance.dataDic[this.id];
            // True when the task index is at or past the last subtask; an unknown id gives false.
            return (task.subTasks.Count - 1 <= this.task);
        }
    }

    public WishTask curTask
    {
        get
        {
            if (!Singleton<WishConfig>.Instance.dataDic.ContainsKey(this.id)) return null;
            return Singleton<WishConfig>.Instance.dataDic[this.id];
        }
    }

    /// <summary>
    /// Get the current subtask
    /// </summary>
    public SubWishTask curSubtask
    {
        get
        {
            if (!Singleton<WishConfig>.Instance.dataDic.ContainsKey(this.id)) return null;
            WishTask task = Singleton<WishConfig>.Instance.dataDic[this.id];

            // An index outside the configured subtask list yields null instead of throwing.
            if (this.task < 0 || this.task >= task.subTasks.Count) return null;

            return task.subTasks[this.task];
        }
    }

    /// <summary>
    /// Whether is last wish (can choose reward in advance)
    /// </summary>
    public bool isMainTask
    {
        get
        {
            return (this.id == 3 || this.id == 7);
        }
    }

    /// <summary>
    /// 主线任务奖励
    /// </summary>
    public int mainReward
    {
        get
        {
            return GetMainReward(this.id);
        }
    }

    private int GetMainReward(int _id)
    {
        int reward;
        // The id only selects which field is read; the value always comes from this instance, also
        // when isRewardSelect passes id + 1.
        if (_id <= 3) {
            reward = this.hero;
        } else {
            reward = this.troop;
        }
        return reward;
    }

    /// <summary>
    /// 能否已经进行奖励领取
    /// </summary>
    public bool isRewardSelect
    {
        get
        {
            int nextID;
            // During cooldown the check uses the next id, otherwise the current one; a reward
            // value of zero or more returns true at once.
            if (inCooldown) {
                nextID = id + 1;
            } else {
                nextID = id;
            }
            // 主线任务已经做选择
            if (GetMainReward(nextID) >= 0) {
                return true;
            }
            // 支线可以做选择
            bool hasAllHero = true;
            bool hasAllTroop = true;
            foreach (EnetityInfo entity in Grid.eneityInfos)
            {
                // Player, boss, tower and hidden entries are left out of the ownership check.
                if ((int)entity.id == (int)TroopID.Player ||
                    (int)entity.id == (int)TroopID.Boss ||
                    (int)entity.id == (int)TroopID.Tower) //不显示的兵种
                    continue;
                if (entity.hidden) // 隐藏兵种
                    continue;

                if (entity.IsHero())
                {
                    if (!Singleton<PlayerData>.Instance.HasHero(entity.id))
                        hasAllHero = false;
                }
                else
                {
                    if (!Singleton<PlayerData>.Instance.HasTroop(entity.id))
                        hasAllTroop = false;
                }
            }
            // Returns true only if the player owns every counted hero (ids up to 3) or every
            // counted troop (later ids).
            if (nextID <= 3) {
                return hasAllHero;
            } else {
                return hasAllTroop;
            }
        }
    }

    public void Parse(object dataSrc)
    {
        // A null input leaves every field unchanged.
        if (dataSrc == null) return;

        RawData data = DataParser.ToObject<RawData>(dataSrc);
        this.id = data.id;
        this.score = data.score;
        this.task = data.task;
        this.bonus = data.bonus;
        this.hero = data.hero;
        this.troop = data.troop;
        this.cond = data.cond;
        // ParseDateTime reads the long as seconds from the UTC epoch; cooldown and inCooldown
        // convert the result with ServerData.LocalTime.
        this.completeAt = DataParser.ParseDateTime(data.completeAt);
    }
}
