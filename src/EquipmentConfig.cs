/*
 * Builds, on first use, a dictionary from item id to EquipmentEffectData out of the
 * equipmentconfig table, and answers lookups from it. Rows that share an id are merged into one
 * entry whose effects keep the table's row order. OnConfigUpdated drops the dictionary when that
 * table changes, so the next GetConfig builds it again from the new text.
 */
using System.Collections.Generic;
using System.Globalization;

/// <summary>The equipment of equipmentconfig, by item id.</summary>
public class EquipmentConfig : Singleton<EquipmentConfig>
{
    private Dictionary<int, EquipmentEffectData> equipments;

    public static void OnConfigUpdated(string key)
    {
        if (key == "equipmentconfig")
        {
            Instance.equipments = null;
        }
    }

    /// <summary>null for an item that is not equipment.</summary>
    public EquipmentEffectData GetConfig(int itemID)
    {
        if (equipments == null)
        {
            equipments = new Dictionary<int, EquipmentEffectData>();
            foreach (EquipmentRawConfig row in CSV.ToClassArray<EquipmentRawConfig>(Singleton<ConfigManager>.Instance.GetConfig("equipmentconfig")))
            {
                EquipmentEffectData data;
                // The essence is taken from the first row of an id; later rows with that id only
                // add effects.
                if (!equipments.TryGetValue(row.id, out data))
                {
                    data = new EquipmentEffectData();
                    data.essence = row.essence;
                    equipments[row.id] = data;
                }
                AEquipmentEffect effect = new AEquipmentEffect();
                effect.type = row.type;
                effect.targetString = row.target;
                // "0.02|0.04|0.06" gives [0.02, 0.04, 0.06], one value per item level; the
                // invariant culture keeps "." as the decimal separator whatever the device's
                // locale.
                foreach (string v in row.value.Split('|'))
                {
                    effect.valueList.Add(float.Parse(v, CultureInfo.InvariantCulture));
                }
                data.effectList.Add(effect);
            }
        }
        EquipmentEffectData found;
        return equipments.TryGetValue(itemID, out found) ? found : null;
    }
}
