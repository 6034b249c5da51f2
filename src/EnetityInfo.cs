/*
 * Holds the battle stats of one troop or hero kind and recycles its instances through a static
 * stack. Obtain fills a pooled or new instance from a table row, Clone fills one from another
 * instance, and Release pushes an instance back for a later Take. Neither Release nor Take clears
 * fields, but Obtain and Clone each assign every field, so a recycled instance carries nothing
 * over from its last use.
 */
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// The stats of a troop or hero kind. Instances are pooled: get one with Obtain or Clone and give
/// it back with Release once nothing holds it.
/// </summary>
public class EnetityInfo
{
    /// <summary>
    /// Shared by all callers: Take pops from it and Release pushes onto it, so it grows only
    /// through Release.
    /// </summary>
    private static Stack<EnetityInfo> pool = new Stack<EnetityInfo>();

    public ObscuredInt id;
    public string name;
    public ObscuredInt antiType;
    public ObscuredInt cost;
    public ObscuredInt population;
    public ObscuredInt income;
    public ObscuredInt hp;
    public ObscuredFloat damage1;
    public ObscuredFloat damage2;
    public ObscuredFloat range;
    public ObscuredFloat moveSpeed;
    public ObscuredFloat weaponSpeed;
    public ObscuredFloat critical;
    public ObscuredFloat dodge;
    public ObscuredFloat anti_cri;
    public ObscuredFloat anti_dodge;
    public ObscuredFloat anti_cri_damage;
    public ObscuredFloat armor;
    public ObscuredInt armorTypeID;
    public ObscuredInt damageType;
    public ObscuredInt attackType;
    public ObscuredString wss;
    public ObscuredString hwss;
    public string dieSFX;
    public bool hidden;
    public string skill1;
    // Added by glyphs in battle; 0 in the table.
    public ObscuredFloat antagonism;
    public ObscuredInt glyphsLv;
    private KeyValueDic troopSkill;

    /// <summary>
    /// Both bounds are exclusive, so an id equal to Grid.TROOP_HERO_START_ID or
    /// Grid.TROOP_HERO_END_ID counts as a troop. EmbattleConfig.ParseLevelData uses this to decide
    /// whether a pair is a level and skill level or an x,y position.
    /// </summary>
    public static bool IsHero(int id)
    {
        return id > Grid.TROOP_HERO_START_ID && id < Grid.TROOP_HERO_END_ID;
    }

    public bool IsHero()
    {
        return IsHero(id);
    }

    public static EnetityInfo Obtain(EnetityRawInfo raw)
    {
        EnetityInfo info = Take();
        info.id = raw.id;
        info.name = raw.name;
        info.antiType = raw.antiType;
        info.cost = raw.cost;
        info.population = raw.population;
        info.income = raw.income;
        info.hp = raw.hp;
        info.damage1 = raw.damage1;
        info.damage2 = raw.damage2;
        info.range = raw.range;
        info.moveSpeed = raw.moveSpeed;
        info.weaponSpeed = raw.weaponSpeed;
        info.critical = raw.critical;
        info.dodge = raw.dodge;
        info.anti_cri = raw.anti_cri;
        info.anti_dodge = raw.anti_dodge;
        info.anti_cri_damage = raw.anti_cri_damage;
        info.armor = raw.armor;
        info.armorTypeID = raw.armorTypeID;
        info.damageType = raw.damageType;
        info.attackType = raw.attackType;
        info.wss = raw.wss;
        info.hwss = raw.hwss;
        info.dieSFX = raw.dieSFX;
        info.hidden = raw.hidden;
        info.skill1 = raw.skill1;
        // Set here because a recycled instance may still hold what glyphs added in an earlier
        // battle, and the table row has no such columns.
        info.antagonism = 0f;
        info.glyphsLv = 0;
        // Only skill2, the troop skill JSON, is parsed here; skill1 is kept as its raw text.
        info.troopSkill = KeyValueDic.CreateFromJson(raw.skill2);
        return info;
    }

    /// <summary>A pooled copy that may be changed (by skills, glyphs, levels) without touching this one.</summary>
    public EnetityInfo Clone()
    {
        EnetityInfo info = Take();
        info.id = id;
        info.name = name;
        info.antiType = antiType;
        info.cost = cost;
        info.population = population;
        info.income = income;
        info.hp = hp;
        info.damage1 = damage1;
        info.damage2 = damage2;
        info.range = range;
        info.moveSpeed = moveSpeed;
        info.weaponSpeed = weaponSpeed;
        info.critical = critical;
        info.dodge = dodge;
        info.anti_cri = anti_cri;
        info.anti_dodge = anti_dodge;
        info.anti_cri_damage = anti_cri_damage;
        info.armor = armor;
        info.armorTypeID = armorTypeID;
        info.damageType = damageType;
        info.attackType = attackType;
        info.wss = wss;
        info.hwss = hwss;
        info.dieSFX = dieSFX;
        info.hidden = hidden;
        info.skill1 = skill1;
        info.antagonism = antagonism;
        info.glyphsLv = glyphsLv;
        info.troopSkill = troopSkill;
        return info;
    }

    /// <summary>
    /// Nothing is cleared and nothing checks whether the instance is already pooled. An instance
    /// must be released only once and not used afterwards, or a later Take may hand it out while it
    /// is still held.
    /// </summary>
    public void Release()
    {
        pool.Push(this);
    }

    /// <summary>The Troop.AttackType of the unit's attack, 0 for the normal one.</summary>
    public int GetSpecailAttakID()
    {
        return attackType;
    }

    public KeyValueDic GetTroopSkill()
    {
        return troopSkill;
    }

    /// <summary>
    /// The instance released most recently is reused first, since the pool is a stack.
    /// </summary>
    private static EnetityInfo Take()
    {
        return pool.Count > 0 ? pool.Pop() : new EnetityInfo();
    }
}
