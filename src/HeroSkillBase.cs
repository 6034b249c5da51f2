using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// A passive skill of a hero, its equipment or its halo. The base class changes the stats of an
/// EnetityInfo; HeroSkillRuntimeValue adds to a FloatVector and HeroSkillHeal acts on a Troop.
/// </summary>
public class HeroSkillBase
{
    /// <summary>
    /// The type ids of the skill, equipment, halo and glyph tables. "skill_des_{id}" is each one's
    /// description; a Multiply_X type shares the text of its Increase_X.
    /// </summary>
    public enum SkillType
    {
        None = 0,
        Increase_HP = 101,
        Increase_ATK_To_Lite = 102,
        Increase_ATK_To_Heavy = 103,
        Increase_ATK_Range = 104,
        Increase_ATK_Speed = 105,
        Increase_Move_Speed = 106,
        Increase_Income = 107,
        Decrease_Cost = 108,
        Decrease_Population = 109,
        Increase_HP_Heal = 110,
        Heal = Increase_HP_Heal,
        Increase_Damage_Value = 111,
        Decrease_Hurt_Value = 112,
        Increase_Damage_Lite_Value = 113,
        Increase_Damage_Heavy_Value = 114,
        Increase_ATK = 115,
        Increase_Armor = 116,
        Increase_Critical = 117,
        Increase_Dodge = 118,
        Increase_Hit = 119,
        Increase_Anti_Cri = 120,
        Increase_Anti_Cri_Damage = 121,
        Multiply_HP = 201,
        Multiply_ATK_To_Lite = 202,
        Multiply_ATK_To_Heavy = 203,
        Multiply_ATK_Range = 204,
        Multiply_ATK_Speed = 205,
        Multiply_Move_Speed = 206,
        Increase_Damage_To_Hero = 207,
        Decrease_Damage_To_Hero = 208,
        Adc_Decrease_Self_HP = 301,
        Contract_Decrease_Self_HP = 302,
    }

    public SkillInfo skillInfo;

    public SkillType skillType
    {
        get { return (SkillType)(int)skillInfo.type; }
    }

    public float GetValue(int index)
    {
        return skillInfo.paramList[index];
    }

    /// <summary>
    /// A negative target stands for every troop, as the skill description reads it.
    /// </summary>
    public virtual bool HasEffect(int troopId)
    {
        foreach (int target in skillInfo.targetList)
        {
            if (target < 0 || target == troopId)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Changes the stats of an EnetityInfo. The Multiply types hold fractions (0.1 is +10%), except
    /// move speed, which holds a percentage as its description shows it.
    /// </summary>
    public virtual bool SkillEffect(ref object target)
    {
        var info = target as EnetityInfo;
        if (info == null)
        {
            return false;
        }

        float value = GetValue(0);
        switch (skillType)
        {
            case SkillType.Increase_HP:
                info.hp += Mathf.FloorToInt(value);
                break;
            case SkillType.Increase_ATK_To_Lite:
                info.damage1 += value;
                break;
            case SkillType.Increase_ATK_To_Heavy:
                info.damage2 += value;
                break;
            case SkillType.Increase_ATK:
                info.damage1 += value;
                info.damage2 += value;
                break;
            case SkillType.Increase_ATK_Range:
                info.range += value;
                break;
            case SkillType.Increase_ATK_Speed:
                info.weaponSpeed += value;
                break;
            case SkillType.Increase_Move_Speed:
                info.moveSpeed += value;
                break;
            case SkillType.Increase_Income:
                info.income += Mathf.FloorToInt(value);
                break;
            case SkillType.Decrease_Cost:
                info.cost += Mathf.FloorToInt(value);
                break;
            case SkillType.Decrease_Population:
                info.population += Mathf.FloorToInt(value);
                break;
            case SkillType.Increase_Armor:
                info.armor += value;
                break;
            case SkillType.Increase_Critical:
                info.critical += value;
                break;
            case SkillType.Increase_Dodge:
                info.dodge += value;
                break;
            case SkillType.Increase_Hit:
                info.anti_dodge += value;
                break;
            case SkillType.Increase_Anti_Cri:
                info.anti_cri += value;
                break;
            case SkillType.Increase_Anti_Cri_Damage:
                info.anti_cri_damage += value;
                break;
            case SkillType.Multiply_HP:
                info.hp = Mathf.FloorToInt(info.hp * (1f + value));
                break;
            case SkillType.Multiply_ATK_To_Lite:
                info.damage1 = info.damage1 * (1f + value);
                break;
            case SkillType.Multiply_ATK_To_Heavy:
                info.damage2 = info.damage2 * (1f + value);
                break;
            case SkillType.Multiply_ATK_Range:
                info.range = info.range * (1f + value);
                break;
            case SkillType.Multiply_ATK_Speed:
                info.weaponSpeed = info.weaponSpeed * (1f + value);
                break;
            case SkillType.Multiply_Move_Speed:
                info.moveSpeed = info.moveSpeed * (1f + value * 0.01f);
                break;
            default:
                return false;
        }

        return true;
    }

    public static HeroSkillBase CreateHeroSkill(SkillInfo info)
    {
        HeroSkillBase skill;
        switch ((SkillType)(int)info.type)
        {
            case SkillType.Increase_HP_Heal:
                skill = new HeroSkillHeal();
                break;
            case SkillType.Increase_Damage_Value:
            case SkillType.Decrease_Hurt_Value:
            case SkillType.Increase_Damage_Lite_Value:
            case SkillType.Increase_Damage_Heavy_Value:
            case SkillType.Increase_Damage_To_Hero:
            case SkillType.Decrease_Damage_To_Hero:
            case SkillType.Adc_Decrease_Self_HP:
            case SkillType.Contract_Decrease_Self_HP:
                skill = new HeroSkillRuntimeValue();
                break;
            default:
                skill = new HeroSkillBase();
                break;
        }

        skill.skillInfo = info;
        return skill;
    }

    /// <summary>
    /// One skill for each effect of the item's equipment row, at the item's level. Items that are
    /// not equipment give null.
    /// </summary>
    public static List<HeroSkillBase> CreateEquipmentSkill(ItemInfo item)
    {
        EquipmentEffectData config = Singleton<EquipmentConfig>.Instance.GetConfig(item.item);
        if (config == null)
        {
            return null;
        }

        var skills = new List<HeroSkillBase>();
        foreach (var effect in config.effectList)
        {
            skills.Add(_createEffectSkill((int)effect.type, (float)effect.valueList[item.level - 1], (string)effect.targetString));
        }

        return skills;
    }

    /// <summary>
    /// Halo values scale as the halo page shows them: energy 500 at durability 80 gives 0.4 times
    /// the base value.
    /// </summary>
    public static List<HeroSkillBase> CreateHaloSkill(HaloEffectData data, int energy, int dur)
    {
        float coefficient = energy * 0.001f * dur * 0.01f;
        var skills = new List<HeroSkillBase>();
        foreach (var effect in data.effectList)
        {
            skills.Add(_createEffectSkill((int)effect.type, (float)effect.baseValue * coefficient, (string)effect.targetString));
        }

        return skills;
    }

    /// <summary>
    /// The target is "all" (every troop), "hero", "antiN" (the troops of anti-type N) or a troop id.
    /// </summary>
    private static HeroSkillBase _createEffectSkill(int type, float value, string target)
    {
        var info = new SkillInfo();
        info.type = type;
        // The heal type reads its amount at index 1, every other type at index 0.
        info.paramList.Add(value);
        info.paramList.Add(value);
        if (target.Equals("all"))
        {
            info.targetList.AddRange(Grid.troopAll);
        }
        else if (target.Equals("hero"))
        {
            info.targetList.AddRange(Grid.heroAll);
        }
        else if (target.Contains("anti"))
        {
            info.targetList.AddRange(Grid.antiTypeAll[int.Parse(target.Replace("anti", string.Empty)) - 1]);
        }
        else
        {
            info.targetList.Add(int.Parse(target));
        }

        return CreateHeroSkill(info);
    }
}
