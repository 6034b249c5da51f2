/*
 * Builds halos from the haloconfig table lazily and caches them by id: rows sharing an id become
 * one halo whose effects are those rows in table order. Count and GetConfig both read through
 * Halos(), so the first of either parses the table. OnConfigUpdated drops the cache when that
 * table changes.
 */
using System.Collections.Generic;
using System.Globalization;

/// <summary>The halos of haloconfig, by id; ids run from 1 to Count.</summary>
public class HaloConfig : Singleton<HaloConfig>
{
    private Dictionary<int, HaloEffectData> halos;

    public static void OnConfigUpdated(string key)
    {
        if (key == "haloconfig")
        {
            // Only clears the cache; the next Count or GetConfig call reparses the new table.
            Instance.halos = null;
        }
    }

    /// <summary>The halo effect shown around a hero at an evolution level.</summary>
    public static string GetHaloPrefabPath(int haloID, int evoLv)
    {
        return string.Format("Particles/Halo/halo_{0}_{1}", haloID, evoLv);
    }

    public int Count
    {
        get { return Halos().Count; }
    }

    /// <summary>null for an id the table lacks.</summary>
    public HaloEffectData GetConfig(int id)
    {
        HaloEffectData data;
        return Halos().TryGetValue(id, out data) ? data : null;
    }

    private Dictionary<int, HaloEffectData> Halos()
    {
        if (halos == null)
        {
            halos = new Dictionary<int, HaloEffectData>();
            foreach (HaloRawConfig row in CSV.ToClassArray<HaloRawConfig>(Singleton<ConfigManager>.Instance.GetConfig("haloconfig")))
            {
                HaloEffectData data;
                // Only the first row of an id sets its energy thresholds; later rows with that id
                // just add effects.
                if (!halos.TryGetValue(row.id, out data))
                {
                    data = new HaloEffectData();
                    data.id = row.id;
                    foreach (string e in row.energy.Split('|'))
                    {
                        // Invariant culture keeps "0.5" parsing alike under any device locale.
                        data.energyList.Add(float.Parse(e, CultureInfo.InvariantCulture));
                    }
                    halos[row.id] = data;
                }
                AHaloEffect effect = new AHaloEffect();
                effect.type = row.type;
                effect.baseValue = row.value;
                effect.targetString = row.target;
                data.effectList.Add(effect);
            }
        }
        return halos;
    }
}
