/*
 * Fills one stat row of a troop panel. SetTroop uses type to choose which field of the two
 * EnetityInfo objects to show, and Value formats a battle value against its table value so that
 * any bonus is split out.
 */
using UnityEngine;

/// <summary>
/// One stat of a troop: its name and battle value, with the part that the battle adds to the
/// table's value (levels, glyphs, hero skills) in green.
/// </summary>
public class PropertyCell : MonoBehaviour
{
    public enum PropertyType
    {
        Hp,
        Damage,
        Range,
        MoveSpeed,
        AttackSpeed,
        Critical,
        Dodge,
        Armor,
        Category,
        Skill
    }

    public PropertyType type;
    public UILabel lbl_name;
    public UILabel lbl_value;

    /// <summary>
    /// info holds the battle values and baseInfo the table ones. The name key is the lowercased
    /// type, so MoveSpeed reads "property-movespeed". Category and Skill read only info.
    /// </summary>
    public void SetTroop(EnetityInfo info, EnetityInfo baseInfo)
    {
        lbl_name.text = Localization.Get(string.Format("property-{0}", type.ToString().ToLower()));
        switch (type)
        {
            case PropertyType.Hp:
                lbl_value.text = Value(info.hp, baseInfo.hp);
                break;
            case PropertyType.Damage:
                // Each end of the damage range is compared on its own. For example, damage1 12
                // over base 10 and damage2 15 over base 15 give "10[49B449]+2[-]-15".
                lbl_value.text = string.Format("{0}-{1}", Value(info.damage1, baseInfo.damage1), Value(info.damage2, baseInfo.damage2));
                break;
            case PropertyType.Range:
                lbl_value.text = Value(info.range, baseInfo.range);
                break;
            case PropertyType.MoveSpeed:
                lbl_value.text = Value(info.moveSpeed, baseInfo.moveSpeed);
                break;
            case PropertyType.AttackSpeed:
                lbl_value.text = Value(info.weaponSpeed, baseInfo.weaponSpeed);
                break;
            case PropertyType.Critical:
                lbl_value.text = Value(info.critical, baseInfo.critical);
                break;
            case PropertyType.Dodge:
                lbl_value.text = Value(info.dodge, baseInfo.dodge);
                break;
            case PropertyType.Armor:
                lbl_value.text = Value(info.armor, baseInfo.armor);
                break;
            case PropertyType.Category:
                lbl_value.text = Localization.Get(string.Format("anti-type-{0}", info.antiType));
                break;
            case PropertyType.Skill:
                lbl_value.text = Localization.Get(string.Format("skill_des_troop_{0}", info.id));
                break;
        }
    }

    /// <summary>
    /// For example, value 12.5 over base 10 gives a bonus of 2.5 and the text "10[49B449]+2.5[-]".
    /// A bonus of at most 0.001, or a negative one, shows only value with up to two decimals, so
    /// 9.876 shows "9.88".
    /// </summary>
    private static string Value(float value, float baseValue)
    {
        float bonus = value - baseValue;
        if (bonus > 0.001f)
        {
            return string.Format("{0}[49B449]+{1}[-]", baseValue.ToString("0.##"), bonus.ToString("0.##"));
        }
        return value.ToString("0.##");
    }
}
