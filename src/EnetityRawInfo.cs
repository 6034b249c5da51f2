/// <summary>
/// One row of troopconfig as read from the table; EnetityInfo.Obtain turns it into the stats a
/// battle uses. hero_upgrade_property uses the same columns for a hero's gain per level.
/// </summary>
public class EnetityRawInfo
{
    public int id;
    public string name;
    public int antiType;
    public int cost;
    public int population;
    public int income;
    public int hp;
    // Damage against light and against heavy targets.
    public float damage1;
    public float damage2;
    public float range;
    public float moveSpeed;
    public float weaponSpeed;
    public float critical;
    public float dodge;
    public float anti_cri;
    public float anti_dodge;
    public float anti_cri_damage;
    public float armor;
    public int armorTypeID;
    public int damageType;
    // A Troop.AttackType value; 0 is the normal attack.
    public int attackType;
    public string wss;
    public string hwss;
    public string dieSFX;
    public bool hidden;
    // Hero passive skills: a JSON list of {id, lockLv, troop, p1, p2...}.
    public string skill1;
    // Troop skill parameters: a JSON object such as {"switch_cd":20,"trigger":5}.
    public string skill2;
}
