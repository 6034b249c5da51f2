using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// One effect of an equipment: a HeroSkillBase.SkillType with its value at each item level (index
/// level - 1), on the troops that targetString names (see MyUtils.GetEffectTargetList).
/// </summary>
public class AEquipmentEffect
{
    public ObscuredInt type;
    public List<ObscuredFloat> valueList = new List<ObscuredFloat>();
    public string targetString;
}
