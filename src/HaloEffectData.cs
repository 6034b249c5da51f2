using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// A halo of haloconfig: its effects, and the energy each evolution level needs, in rising order.
/// </summary>
public class HaloEffectData
{
    public ObscuredInt id;
    public List<ObscuredFloat> energyList = new List<ObscuredFloat>();
    public List<AHaloEffect> effectList = new List<AHaloEffect>();

    /// <summary>
    /// The evolution level that energy reaches: the number of thresholds it meets, 0 below the
    /// first.
    /// </summary>
    public int GetEvoLv(int energy)
    {
        int lv = 0;
        while (lv < energyList.Count && energy >= energyList[lv])
            lv++;
        return lv;
    }

    /// <summary>
    /// The halo works once energy reaches the first evolution level.
    /// </summary>
    public bool HasEffect(int energy)
    {
        return GetEvoLv(energy) > 0;
    }
}
