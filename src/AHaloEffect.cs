using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// One effect of a halo: a HeroSkillBase.SkillType with its value at full energy, on the troops
/// that targetString names (see MyUtils.GetEffectTargetList).
/// </summary>
public class AHaloEffect
{
    public ObscuredInt type;
    public ObscuredFloat baseValue;
    public string targetString;
}
