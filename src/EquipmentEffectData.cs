using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// An equipment of equipmentconfig: its effects and its essence, the base of its upgrade and
/// decompose values.
/// </summary>
public class EquipmentEffectData
{
    public ObscuredInt essence;
    public List<AEquipmentEffect> effectList = new List<AEquipmentEffect>();

    /// <summary>
    /// The effects at item level, one a line.
    /// </summary>
    public string GetEffectDesc(int level)
    {
        List<string> lines = new List<string>();
        foreach (AEquipmentEffect effect in effectList)
            lines.Add(MyUtils.GetEffectDesc((HeroSkillBase.SkillType)(int)effect.type, effect.valueList[level - 1], effect.targetString));
        return string.Join("\n", lines);
    }
}
