/*
 * Loads hero skill, active skill and glyph data from configuration and applies their bonuses to
 * troops and unit stats. HeroSkillProperty parses each hero's passive skills from a serialized
 * string, and lazily parses the active-skill and active-level CSV tables into static caches that
 * every caller shares. PlayerSkillData and PlayerGlyphsData are pooled per-player containers:
 * Obtain one, fill it with Initial, then DoEffect walks the stored skills or glyphs and filters
 * them by type and target troop. Each matching entry then applies its change to the object passed
 * by reference. ActiveSkillInfo builds localized, colored descriptions from level-indexed values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class HeroSkillHeal : HeroSkillBase
{
    /// <summary>
    /// Acts only on a Troop that passes the inherited HasEffect check. It returns true once that
    /// check passes, even when the skill type adds nothing, and false for any other kind of target.
    /// </summary>
    public override bool SkillEffect(ref object target)
    {
        if (target is Troop)
        {
            
            var troopRuntime = (Troop) target;
            if (!HasEffect((int) troopRuntime.troopId))
            {
                return false;
            }

            // Only the Increase_HP_Heal type attaches healing: an AutoHeal component built from
            // the skill's second parameter (GetValue(1)) and 5.0, then registered on the troop
            // through PushTroopComponent.
            if (skillInfo.type == (int) SkillType.Increase_HP_Heal)
            {
                var ahComp = troopRuntime.gameObject.AddComponent<AutoHeal>();
                ahComp.Init(troopRuntime, GetValue(1), 5.0f);
                troopRuntime.PushTroopComponent(ahComp);
            }

            return true;
        }
        else
        {
            return false;
        }
    }
}

public class HeroSkillProperty : Singleton<HeroSkillProperty>
{
    /// <summary>
    /// Passive skills per hero id. The field is static, so every instance shares it; SetHeroSkills
    /// fills it.
    /// </summary>
    private static Dictionary<int, List<SkillInfo>> s_heroSkillDic = new Dictionary<int, List<SkillInfo>>();

    /// <summary>
    /// Active skills keyed by skill id, filled lazily from the activeskillconfig table on the first
    /// lookup.
    /// </summary>
    private static Dictionary<int, ActiveSkillInfo> s_heroActiveSkillDic = new Dictionary<int, ActiveSkillInfo>();

    /// <summary>
    /// Level rows of the active-skill table. It stays null until first requested, then element i
    /// holds level i + 1.
    /// </summary>
    private static ActiveSkillLevelInfo[] s_activeLevelInfoArray;

    /// <summary>
    /// Replaces the stored skill list for a hero. The list is created if missing and emptied first,
    /// so a null or empty dataSource leaves the hero with no skills rather than keeping the old
    /// ones.
    /// </summary>
    public void SetHeroSkills(int heroID, string dataSource)
    {
        if (!s_heroSkillDic.ContainsKey(heroID))
        {
            s_heroSkillDic[heroID] = new List<SkillInfo>();
        }

        if (s_heroSkillDic[heroID].Count > 0)
        {
            s_heroSkillDic[heroID].Clear();
        }

        if (string.IsNullOrEmpty(dataSource))
        {
            return;
        }

        // Each entry is a string map with id (the skill type), lockLv, troop (the single target
        // id) and numbered parameters.
        List<Dictionary<string, string>> skillList =
            DataParser.DeserializeObject<List<Dictionary<string, string>>>(dataSource);
        foreach (var data in skillList)
        {
            var keyValueDic = KeyValueDic.CreateFromDic(data);
            var info = new SkillInfo();
            int skillType = keyValueDic.GetValue<int>("id");
            int skillLockLv = keyValueDic.GetValue<int>("lockLv");
            int target = keyValueDic.GetValue<int>("troop");
            info.targetList.Add((ObscuredInt) target);
            // Parameters are read from p1 upward and stop at the first missing key, so keys p1, p2
            // and p4 yield only two parameters.
            int paramIndex = 1;
            while (true)
            {
                string key = string.Format("p{0}", paramIndex);
                if (keyValueDic.ContainsKey(key))
                {
                    info.paramList.Add(keyValueDic.GetValue<float>(key));
                }
                else
                {
                    break;
                }

                ++paramIndex;
            }

            info.heroID = heroID;
            info.type = skillType;
            info.lockLevel = skillLockLv;
            s_heroSkillDic[heroID].Add(info);
        }
    }

    /// <summary>
    /// Uses the second argument as a position in the hero's list, not as a lookup by skill type. An
    /// unknown hero, or a position past the end, throws.
    /// </summary>
    public SkillInfo GetInfo(int heroID, int type)
    {
        return s_heroSkillDic[heroID][type];
    }

    /// <summary>
    /// For an unknown hero, creates and stores an empty list. It returns the stored list itself, so
    /// changes made by the caller alter the shared table.
    /// </summary>
    public List<SkillInfo> GetHeroSkills(int heroID)
    {
        if (!s_heroSkillDic.ContainsKey(heroID))
        {
            s_heroSkillDic[heroID] = new List<SkillInfo>();
        }

        return s_heroSkillDic[heroID];
    }

    /// <summary>
    /// A negative first target is all troops and a positive one names a troop in the description;
    /// with none (0) only the parameter is passed to the format.
    /// </summary>
    public string GetDescription(SkillInfo info, string colorCode = "")
    {
        // Reads only the first target and the first parameter, so a SkillInfo with an empty
        // targetList or paramList throws here.
        bool isTargetAll = info.targetList[0] != 0;
        string strDesc;
        // For percentage types the parameter is multiplied by 100, so 0.25 shows as 25%; other
        // types print the raw value.
        string strParam = IsUsePercentage(info.type)
            ? string.Format("{0}%", (float) info.paramList[0] * 100.0f)
            : info.paramList[0].ToString();
        if (isTargetAll)
        {
            if (info.targetList[0] < 0)
            {
                // A color code wraps only the troop label in [code]...[-] markup; the parameter is
                // never colored.
                if (!string.IsNullOrEmpty(colorCode))
                {
                    strDesc = Localization.Format(string.Format("skill_des_{0}", info.type),
                        string.Format("[{0}]{1}[-]", colorCode, Localization.Get("all_troops")), strParam);
                }
                else
                {
                    strDesc = Localization.Format(string.Format("skill_des_{0}", info.type),
                        Localization.Get("all_troops"), strParam);
                }
            }
            else
            {
                // The troop name is a localization key taken from the entity record for that id.
                var enetityInfo = Grid.GetEnetityInfoByID((int) info.targetList[0]);
                if (!string.IsNullOrEmpty(colorCode))
                {
                    strDesc = Localization.Format(string.Format("skill_des_{0}", info.type),
                        string.Format("[{0}]{1}[-]", colorCode, Localization.Get(enetityInfo.name)), strParam);
                }
                else
                {
                    strDesc = Localization.Format(string.Format("skill_des_{0}", info.type),
                        Localization.Get(enetityInfo.name), strParam);
                }
            }
        }
        else
        {
            strDesc = Localization.Format(string.Format("skill_des_{0}", info.type), strParam);
        }

        return strDesc;
    }

    /// <summary>
    /// Only skill types 111 and 112 are shown as percentages.
    /// </summary>
    private bool IsUsePercentage(int type)
    {
        return type == 112 || type == 111;
    }

    /// <summary>
    /// Parses the active-skill table on the first call, while the cache is empty, and returns null
    /// for an id not in it.
    /// </summary>
    public ActiveSkillInfo GetHeroActiveSkill(int skillID)
    {
        if (s_heroActiveSkillDic.Count == 0)
        {
            ParseActiveSkillProperty();
        }

        if (s_heroActiveSkillDic.ContainsKey(skillID))
        {
            return s_heroActiveSkillDic[skillID];
        }

        return null;
    }

    /// <summary>
    /// Levels are 1-based: lv 3 returns array element 2. Zero, negative values and values past the
    /// table length return null.
    /// </summary>
    public ActiveSkillLevelInfo GetActiveSkillLevelInfo(int lv)
    {
        if (s_activeLevelInfoArray == null)
        {
            ParseActiveSkillLevelProperty();
        }

        if (lv <= 0 || lv > s_activeLevelInfoArray.Length)
        {
            return null;
        }

        return s_activeLevelInfoArray[lv - 1];
    }

    /// <summary>
    /// The highest level is the row count of the level table, which is loaded first if needed.
    /// </summary>
    public int GetActiveSkillMaxLevel()
    {
        if (s_activeLevelInfoArray == null)
        {
            ParseActiveSkillLevelProperty();
        }

        return s_activeLevelInfoArray.Length;
    }


    /// <summary>
    /// Clears and rebuilds the active-skill cache from the activeskillconfig rows; a later row with
    /// the same id replaces an earlier one.
    /// </summary>
    public static void ParseActiveSkillProperty()
    {
        s_heroActiveSkillDic.Clear();
        var configDataArray =
            CSV.ToClassArray<ActiveSkillRawData>(Singleton<ConfigManager>.Instance.GetConfig("activeskillconfig"));
        for (int i = 0; i < configDataArray.Length; ++i)
        {
            var data = configDataArray[i];
            var skillData = new ActiveSkillInfo();
            skillData.skillID = data.id;
            skillData.icon = data.icon;
            skillData.damage = data.damage;
            skillData.damage_add = data.damage_add;
            skillData.speed = data.speed;
            skillData.area = data.area;
            skillData.range = data.range;
            // param1 holds extra named values as JSON, read later through paramDic (factor and
            // time in GetDesc).
            skillData.paramDic = KeyValueDic.CreateFromJson(data.param1);
            // The eighteen per-level columns become a level-indexed array: level n reads element n
            // - 1.
            skillData.evo_real_param = new ObscuredFloat[]
            {
                data.lv1
                , data.lv2
                , data.lv3
                , data.lv4
                , data.lv5
                , data.lv6
                , data.lv7
                , data.lv8
                , data.lv9
                , data.lv10
                , data.lv11
                , data.lv12
                , data.lv13
                , data.lv14
                , data.lv15
                , data.lv16
                , data.lv17
                , data.lv18
            };
            skillData.name = data.name;
            skillData.description = data.description;
            s_heroActiveSkillDic[data.id] = skillData;
        }
    }

    /// <summary>
    /// Row order fixes the level: the first row answers level 1, whatever its Level column holds.
    /// </summary>
    public static void ParseActiveSkillLevelProperty()
    {
        s_activeLevelInfoArray =
            CSV.ToClassArray<ActiveSkillLevelInfo>(
                Singleton<ConfigManager>.Instance.GetConfig("activeskilllevelconfig"));
    }
}

/// <summary>
/// One passive skill of a hero, as parsed by SetHeroSkills. Its values use the anti-cheat Obscured
/// types, which keep them encoded in memory.
/// </summary>
public class SkillInfo
{
    /// <summary>
    /// SetHeroSkills adds exactly one target. GetDescription and HeroSkillRuntimeValue.HasEffect
    /// read from this list.
    /// </summary>
    public List<ObscuredInt> targetList = new List<ObscuredInt>();

    public List<ObscuredFloat> paramList = new List<ObscuredFloat>();

    public ObscuredInt heroID;
    public ObscuredInt type;
    public ObscuredInt lockLevel;
}

/// <summary>
/// One raw row of the activeskillconfig table, copied field by field into ActiveSkillInfo by
/// ParseActiveSkillProperty.
/// </summary>
public class ActiveSkillRawData
{
    public int id;
    public string icon;
    public float damage;
    public float damage_add;
    public float speed;
    public float area;
    public float range;
    public string param1;
    public float lv1;
    public float lv2;
    public float lv3;
    public float lv4;
    public float lv5;
    public float lv6;
    public float lv7;
    public float lv8;
    public float lv9;
    public float lv10;
    public float lv11;
    public float lv12;
    public float lv13;
    public float lv14;
    public float lv15;
    public float lv16;
    public float lv17;
    public float lv18;
    public string name;
    public string description;
}

/// <summary>
/// One row of activeskilllevelconfig, returned by GetActiveSkillLevelInfo.
/// </summary>
public class ActiveSkillLevelInfo
{
    public int Level;
    public int chip;
}

public class ActiveSkillInfo
{
    /// <summary>
    /// Skill ids compared against skillID in GetDesc to choose how the description is built.
    /// </summary>
    public static int ACT_SKI_TIME_SLOW = 1001;
    public static int ACT_SKI_CHARGE_ATTACK = 1002;
    public static int ACT_SKI_SHURIKEN = 1003;
    public static int ACT_SKI_SWORD_SPIRIT = 1004;
    public static int ACT_SKI_DRAGON = 1005;
    public static int ACT_SKI_FALLING_STONE = 1006;
    public static int ACT_SKI_TORNADO = 1007;
    public static int ACT_SKI_THUNDER_CLAP = 1008;
    public static int ACT_SKI_GATE_OF_BABYLON = 1009;
    public static int ACT_SKI_1010 = 1010;
    public static int ACT_SKI_1011 = 1011;
    public static int ACT_SKI_1012 = 1012;


    public ObscuredInt skillID;
    public ObscuredString icon;
    public ObscuredFloat damage;
    public ObscuredFloat damage_add;
    public ObscuredFloat speed;
    public ObscuredFloat area;
    public ObscuredFloat range;
    public KeyValueDic paramDic;
    /// <summary>
    /// Per-level values from lv1 to lv18. GetDesc reads element level - 1 and, for the next level,
    /// element level.
    /// </summary>
    public ObscuredFloat[] evo_real_param;
    public ObscuredString name;
    public ObscuredString description;

    /// <summary>
    /// Linear growth from level 1: a base of 100 and an addition of 20 give 100 at level 1 and 140
    /// at level 3.
    /// </summary>
    public static float RealValue(float baseValue, float addition, int level = 2)
    {
        return baseValue + addition * (level - 1);
    }

    /// <summary>
    /// Fills the localized description template with values for the given 1-based level. With
    /// showIncrease, each value is paired with its next-level value.
    /// </summary>
    public string GetDesc(int level, bool showIncrease = false)
    {
        float value = _formatValue(evo_real_param[level - 1]);
        // At or above GlobalConfig.SKILL_LEVEL_MAX the next-level values are dropped, so
        // evo_real_param[level] is read only below that level.
        if (level >= GlobalConfig.SKILL_LEVEL_MAX)
        {
            showIncrease = false;
        }

        float valueNext = value;
        if (showIncrease)
        {
            valueNext = _formatValue(evo_real_param[level]);
        }

        // Charge attack fills three placeholders: the damage at this level, the per-level value,
        // and the damage times the paramDic factor rounded down. Damage 100, addition 20, level 2
        // and factor 1.5 give 120 and 180.
        if (skillID == ACT_SKI_CHARGE_ATTACK)
        {
            float _value = RealValue(damage, damage_add, level);
            float _damageFactor = paramDic.GetValue<float>("factor");
            float targetValue = Mathf.FloorToInt(_value * _damageFactor);
            if (showIncrease)
            {
                float _valueNext = RealValue(damage, damage_add, level + 1);
                float targetValueNext = Mathf.FloorToInt(_valueNext * _damageFactor);

                return Localization.Format(description
                    , _formatValueWithIncrease(_value, _valueNext)
                    , _formatValueWithIncrease(value, valueNext)
                    , _formatValueWithIncrease(targetValue, targetValueNext));
            }
            else
            {
                return Localization.Format(description, _formatValueColor(_value), _formatValueColor(value),
                    _formatValueColor(targetValue));
            }
        }
        else if (skillID == ACT_SKI_THUNDER_CLAP || skillID == ACT_SKI_1011)
        {
            var _value = paramDic.GetValue<float>("time");
            if (showIncrease)
            {
                float _valueNext = RealValue(damage, damage_add, level + 1);
                return Localization.Format(description
                    , _formatValueWithIncrease(RealValue(damage, damage_add, level), _valueNext)
                    , _formatValueWithIncrease(value, valueNext), _value);
            }
            else
            {
                return Localization.Format(description,
                    _formatValueColor(RealValue(damage, damage_add, level)), _formatValueColor(value), _value);
            }
        }
        else
        {
            // Every other skill fills two placeholders. Only the time-slow skill shows its damage
            // value as a percentage, and the per-level value is never shown as one.
            var isPercent = skillID == ACT_SKI_TIME_SLOW;
            if (showIncrease)
            {
                float _value = RealValue(damage, damage_add, level);
                float _valueNext = RealValue(damage, damage_add, level + 1);
                return Localization.Format(description, _formatValueWithIncrease(_value, _valueNext, isPercent),
                    _formatValueWithIncrease(value, valueNext));
            }
            else
            {
                return Localization.Format(description,
                    _formatValueColor(RealValue(damage, damage_add, level), isPercent), _formatValueColor(value));
            }
        }
    }

    private float _formatValue(float value)
    {
        return value;
    }

    /// <summary>
    /// Wraps the value in the fixed color tag; as a percentage, 0.3 prints as 30%.
    /// </summary>
    private string _formatValueColor(float value, bool isPrecent = false)
    {
        return isPrecent ? $"[24B8F8]{value * 100f}%[-]" : $"[24B8F8]{value}[-]";
    }

    /// <summary>
    /// Values closer than float.Epsilon show alone. Otherwise the next value follows in parentheses
    /// after the localized next-level label, as with 120 followed by 140.
    /// </summary>
    private string _formatValueWithIncrease(float baseValue, float nextValue, bool isPrecent = false)
    {
        if (Mathf.Abs(baseValue - nextValue) < float.Epsilon)
        {
            return isPrecent ? $"[24B8F8]{baseValue * 100f}%[-]" : $"[24B8F8]{baseValue}[-]";
        }

        return isPrecent
            ? $"[24B8F8]{baseValue * 100f}%[-]([24B8F8]{Localization.Get("next-level")} {nextValue * 100f}%[-])"
            : $"[24B8F8]{baseValue}[-]([24B8F8]{Localization.Get("next-level")} {nextValue}[-])";
    }
}


/// <summary>
/// Passive skill that adds its first parameter to a FloatVector, for the troops listed in its
/// targets.
/// </summary>
public class HeroSkillRuntimeValue : HeroSkillBase
{
    /// <summary>
    /// Only troops in the target list qualify; without skill info, none do.
    /// </summary>
    public override bool HasEffect(int troopId)
    {
        if (skillInfo == null)
        {
            return false;
        }

        if (skillInfo.targetList.Contains((ObscuredInt) troopId))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Does not check the target troop itself; PlayerSkillData._doEffect calls HasEffect before
    /// calling this.
    /// </summary>
    public override bool SkillEffect(ref object target)
    {
        if (target is FloatVector)
        {
            switch ((int) skillInfo.type)
            {
                // These two types store whole percentages, so a parameter of 15 adds 0.15. Every
                // other type adds the parameter unchanged.
                case (int) (SkillType.Adc_Decrease_Self_HP):
                case (int) (SkillType.Contract_Decrease_Self_HP):
                    var fltValue0 = (FloatVector) target;
                    fltValue0.value += GetValue(0) * 0.01f;
                    break;
                default:
                    var fltValue1 = (FloatVector) target;
                    fltValue1.value += GetValue(0);
                    break;
            }

            return true;
        }

        return false;
    }
}

/// <summary>
/// One equipped glyph wrapping its config row. Its type, troop, value and lv fields decide what it
/// changes and where.
/// </summary>
public class PlayerGlyphs
{
    private GlyphsConfigExpand glyphsInfo;

    public PlayerGlyphs(GlyphsConfigExpand info)
    {
        glyphsInfo = info;
    }

    /// <summary>
    /// Casts the config's integer type to the skill enum, so glyphs share the SkillType values with
    /// hero skills.
    /// </summary>
    public HeroSkillBase.SkillType glyphsType
    {
        get
        {
            int t = glyphsInfo.type;
            return (HeroSkillBase.SkillType) t;
        }
    }

    /// <summary>
    /// A glyph targets exactly one troop id, unlike skills, which hold a target list.
    /// </summary>
    public bool HasEffect(int troopId)
    {
        if (glyphsInfo == null)
        {
            return false;
        }

        int targetID = glyphsInfo.troop;
        return targetID == troopId;
    }

    /// <summary>
    /// No target check here; PlayerGlyphsData.DoEffect filters by troop first. A FloatVector gains
    /// the glyph value, while an EnetityInfo gains the value in antagonism and the glyph level in
    /// glyphsLv.
    /// </summary>
    public bool GlyphsEffect(ref object target)
    {
        if (target is FloatVector)
        {
            var fltValue = (FloatVector) target;
            fltValue.value += glyphsInfo.value;
            return true;
        }
        else if (target is EnetityInfo)
        {
            var enetityInfo = (EnetityInfo) target;
            enetityInfo.antagonism += glyphsInfo.value;
            enetityInfo.glyphsLv += glyphsInfo.lv;
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Works like HeroSkillHeal.SkillEffect but uses the glyph value as the heal amount.
    /// </summary>
    public bool GlyphsEffectHeal(ref object target)
    {
        if (target is Troop)
        {
            Troop troopRuntime = (Troop) target;
            if (!HasEffect((int) (troopRuntime.troopId)))
            {
                return false;
            }

            if (glyphsInfo.type == (int) (HeroSkillBase.SkillType.Increase_HP_Heal))
            {
                var ahComp = troopRuntime.gameObject.AddComponent<AutoHeal>();
                ahComp.Init(troopRuntime, glyphsInfo.value, 5.0f);
                troopRuntime.PushTroopComponent(ahComp);
            }

            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Checks the entity's own id, then adds the glyph value to the single field that its type
    /// names.
    /// </summary>
    public bool GlyphsEffectGridValue(ref object target)
    {
        if (target is EnetityInfo)
        {
            EnetityInfo enetityInfo = (EnetityInfo) target;
            if (!HasEffect((int) (enetityInfo.id)))
            {
                return false;
            }

            switch ((int) (glyphsInfo.type))
            {
                // Integer fields take the value rounded down, so 2.7 adds 2 and -1.5 adds -2.
                // Every case adds, so the Decrease_ types lower a field only when the configured
                // value is negative.
                case (int) (HeroSkillBase.SkillType.Increase_HP):
                    enetityInfo.hp += Mathf.FloorToInt(glyphsInfo.value);
                    break;
                case (int) (HeroSkillBase.SkillType.Increase_ATK_To_Lite):
                    enetityInfo.damage1 += glyphsInfo.value;
                    break;
                case (int) (HeroSkillBase.SkillType.Increase_ATK_To_Heavy):
                    enetityInfo.damage2 += glyphsInfo.value;
                    break;
                case (int) (HeroSkillBase.SkillType.Increase_ATK_Range):
                    enetityInfo.range += glyphsInfo.value;
                    break;
                case (int) (HeroSkillBase.SkillType.Increase_ATK_Speed):
                    enetityInfo.weaponSpeed += glyphsInfo.value;
                    break;
                case (int) (HeroSkillBase.SkillType.Increase_Move_Speed):
                    enetityInfo.moveSpeed += glyphsInfo.value;
                    break;
                case (int) (HeroSkillBase.SkillType.Increase_Income):
                    enetityInfo.income += Mathf.FloorToInt(glyphsInfo.value);
                    break;
                case (int) (HeroSkillBase.SkillType.Decrease_Cost):
                    enetityInfo.cost += Mathf.FloorToInt(glyphsInfo.value);
                    break;
                case (int) (HeroSkillBase.SkillType.Decrease_Population):
                    enetityInfo.population += Mathf.FloorToInt(glyphsInfo.value);
                    break;
                default:
                    break;
            }

            return true;
        }
        else
        {
            return false;
        }
    }
}

/// <summary>
/// Pooled list of a player's glyphs: get one with Obtain, fill it with Initial, apply it with
/// DoEffect and hand it back with Release.
/// </summary>
public class PlayerGlyphsData
{
    /// <summary>
    /// Shared by all instances. A released object must not be used again, since Obtain may hand it
    /// out and clear it.
    /// </summary>
    private static Stack<PlayerGlyphsData> pool = new Stack<PlayerGlyphsData>();

    private List<PlayerGlyphs> glyphsList;

    public static PlayerGlyphsData Obtain()
    {
        PlayerGlyphsData data = null;
        if (pool.Count > 0)
        {
            data = pool.Pop();
        }
        else
        {
            data = new PlayerGlyphsData();
        }

        // Reset runs for reused and new objects alike, so every object handed out starts with an
        // empty, non-null list.
        data.Reset();
        return data;
    }

    public void Release()
    {
        pool.Push(this);
    }

    private void Reset()
    {
        if (glyphsList == null)
        {
            glyphsList = new List<PlayerGlyphs>();
        }
        else
        {
            glyphsList.Clear();
        }
    }

    /// <summary>
    /// Appends glyphs for the given config ids, skipping ids of zero or below. A missing config
    /// logs an error and stops the loop, keeping the glyphs added before it.
    /// </summary>
    public void Initial(List<int> glyphsInfos)
    {
        for (int i = 0, count = glyphsInfos.Count; i < count; ++i)
        {
            int infoID = glyphsInfos[i];
            if (infoID <= 0)
            {
                continue;
            }

            GlyphsConfigExpand config = Grid.GetGlyphsConfig(infoID);
            if (config == null)
            {
                Debug.LogError(string.Format("Can not find glyphs config:{0}", infoID));
                return;
            }

            PlayerGlyphs pg = new PlayerGlyphs(config);
            glyphsList.Add(pg);
        }
    }

    /// <summary>
    /// SkillType.None applies every glyph; any other type applies only glyphs of that type. Stat
    /// glyphs change an EnetityInfo and damage-value glyphs change a FloatVector or EnetityInfo.
    /// Other types, heal included, are not applied here.
    /// </summary>
    public void DoEffect(int targetID, HeroSkillBase.SkillType type, ref object obj)
    {
        for (int i = 0, count = glyphsList.Count; i < count; ++i)
        {
            var glyphsData = glyphsList[i];
            if (type != HeroSkillBase.SkillType.None && glyphsData.glyphsType != type)
            {
                continue;
            }

            if (!glyphsData.HasEffect(targetID))
            {
                continue;
            }

            switch (glyphsData.glyphsType)
            {
                case HeroSkillBase.SkillType.Increase_HP:
                case HeroSkillBase.SkillType.Increase_ATK_To_Lite:
                case HeroSkillBase.SkillType.Increase_ATK_To_Heavy:
                case HeroSkillBase.SkillType.Increase_ATK_Range:
                case HeroSkillBase.SkillType.Increase_ATK_Speed:
                case HeroSkillBase.SkillType.Increase_Move_Speed:
                case HeroSkillBase.SkillType.Increase_Income:
                case HeroSkillBase.SkillType.Decrease_Cost:
                case HeroSkillBase.SkillType.Decrease_Population:
                    glyphsData.GlyphsEffectGridValue(ref obj);
                    break;
                case HeroSkillBase.SkillType.Increase_Damage_Value:
                case HeroSkillBase.SkillType.Decrease_Hurt_Value:
                case HeroSkillBase.SkillType.Increase_Damage_Lite_Value:
                case HeroSkillBase.SkillType.Increase_Damage_Heavy_Value:
                    glyphsData.GlyphsEffect(ref obj);
                    break;
                default:
                    break;
            }
        }
    }
}

/// <summary>
/// Pooled set of a player's passive skills from three sources: the hero's own, equipment and a
/// halo. Use Obtain, then the Initial overloads, then DoEffect or HasEffect, and finally Release.
/// </summary>
public class PlayerSkillData
{
    private static Stack<PlayerSkillData> pool = new Stack<PlayerSkillData>();

    // -- native
    private List<HeroSkillBase> skillList;

    // -- equipment
    private List<HeroSkillBase> equipSkillList;

    private List<HeroSkillBase> haloEffectList;

    public string playerUserId { get; protected set; }


    /// <summary>
    /// Reset clears all three lists, so a reused object carries nothing over from its previous
    /// player.
    /// </summary>
    public static PlayerSkillData Obtain()
    {
        PlayerSkillData data = null;
        if (pool.Count > 0)
        {
            data = pool.Pop();
        }
        else
        {
            data = new PlayerSkillData();
        }

        data.Reset();
        return data;
    }

    public void Release()
    {
        pool.Push(this);
    }

    private void Reset()
    {
        if (skillList == null)
        {
            skillList = new List<HeroSkillBase>();
        }
        else
        {
            skillList.Clear();
        }

        if (equipSkillList == null)
        {
            equipSkillList = new List<HeroSkillBase>();
        }
        else
        {
            equipSkillList.Clear();
        }

        if (haloEffectList == null)
        {
            haloEffectList = new List<HeroSkillBase>();
        }
        else
        {
            haloEffectList.Clear();
        }
    }

    /// <summary>
    /// Adds the hero skills unlocked at this level, so a skill with lockLevel 5 is skipped at level
    /// 4 and included at 5. An unknown hero logs an error and adds nothing.
    /// </summary>
    public void Initial(int heroID, int heroLevel)
    {
        EnetityInfo enetity = Grid.GetEnetityInfoByID(heroID);
        if (enetity == null)
        {
            Debug.LogError(string.Format("Can not find troop info:{0}", heroID));
            return;
        }

        List<SkillInfo> infoList = HeroSkillProperty.Instance.GetHeroSkills(heroID);
        for (var itr = 0; itr < infoList.Count; ++itr)
        {
            if (infoList[itr].lockLevel > heroLevel)
            {
                continue;
            }

            HeroSkillBase skill = HeroSkillBase.CreateHeroSkill(infoList[itr]);
            skillList.Add(skill);
        }
    }

    /// <summary>
    /// Appends the skills from each item. Items that produce no skill list are skipped, and a null
    /// item list is ignored.
    /// </summary>
    public void Initial(List<ItemInfo> equipIDs)
    {
        if (equipIDs == null)
        {
            return;
        }

        for (var itr = 0; itr < equipIDs.Count; ++itr)
        {
            var item = equipIDs[itr];
            var itemSkillList = HeroSkillBase.CreateEquipmentSkill(item);
            if (itemSkillList != null)
            {
                equipSkillList.AddRange(itemSkillList);
            }
        }
    }

    /// <summary>
    /// Replaces the halo list rather than appending to it, and only when the halo config reports an
    /// effect at the current energy.
    /// </summary>
    public void Initial(HaloInfo info)
    {
        if (info == null)
        {
            return;
        }

        HaloEffectData data = Singleton<HaloConfig>.Instance.GetConfig(info.id);
        if (!data.HasEffect(info.energy))
        {
            return;
        }

        haloEffectList = HeroSkillBase.CreateHaloSkill(data, info.energy, info.dur);
    }

    /// <summary>
    /// Passes the same object through the hero, equipment and halo skills in that order, so their
    /// changes accumulate on it.
    /// </summary>
    public void DoEffect(int targetID, Type handlerType, HeroSkillBase.SkillType type, ref object obj)
    {
        _doEffect(skillList, targetID, handlerType, type, ref obj);
        _doEffect(equipSkillList, targetID, handlerType, type, ref obj);
        _doEffect(haloEffectList, targetID, handlerType, type, ref obj);
    }

    /// <summary>
    /// True when any skill from any source affects the troop.
    /// </summary>
    public bool HasEffect(int troopId)
    {
        if (_hasEffect(skillList, troopId)
            || _hasEffect(equipSkillList, troopId)
            || _hasEffect(haloEffectList, troopId))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Here the type must match exactly; unlike in _doEffect, None does not mean every type.
    /// </summary>
    public bool HasEffect(int troopId, HeroSkillBase.SkillType type)
    {
        if (_hasEffect(skillList, troopId, type)
            || _hasEffect(equipSkillList, troopId, type)
            || _hasEffect(haloEffectList, troopId, type))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// A skill runs only when three conditions hold: its runtime type equals handlerType exactly
    /// (subclasses do not match), its type matches unless type is None, and it affects targetID. A
    /// null list is skipped.
    /// </summary>
    public void _doEffect(List<HeroSkillBase> fromList
        , int targetID
        , Type handlerType
        , HeroSkillBase.SkillType type
        , ref object obj)
    {
        if (fromList == null)
        {
            return;
        }

        for (int i = 0, count = fromList.Count; i < count; ++i)
        {
            var skill = fromList[i];
            if (type != HeroSkillBase.SkillType.None && skill.skillType != type)
            {
                continue;
            }

            if (skill.GetType() == handlerType)
            {
                if (skill.HasEffect(targetID))
                {
                    skill.SkillEffect(ref obj);
                }
            }
        }
    }

    private bool _hasEffect(List<HeroSkillBase> fromList, int troopID)
    {
        if (fromList == null)
        {
            return false;
        }

        for (int i = 0, count = fromList.Count; i < count; ++i)
        {
            var skill = fromList[i];
            if (skill.HasEffect(troopID))
            {
                return true;
            }
        }

        return false;
    }

    private bool _hasEffect(List<HeroSkillBase> fromList, int troopID, HeroSkillBase.SkillType type)
    {
        if (fromList == null)
        {
            return false;
        }

        for (int i = 0, count = fromList.Count; i < count; ++i)
        {
            var skill = fromList[i];
            if (skill.skillType != type)
            {
                continue;
            }

            if (skill.HasEffect(troopID))
            {
                return true;
            }
        }

        return false;
    }
}
