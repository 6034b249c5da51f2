using System.Collections.Generic;

/// <summary>The item kinds of itemconfig, by item id.</summary>
public class ItemConfig : Singleton<ItemConfig>
{
    private Dictionary<int, ItemProperty> items;

    public static void OnConfigUpdated(string key)
    {
        if (key == "itemconfig")
        {
            Instance.items = null;
        }
    }

    /// <summary>null for an id the table lacks.</summary>
    public ItemProperty GetItemProperty(int id)
    {
        ItemProperty item;
        return GetEnumerator().TryGetValue(id, out item) ? item : null;
    }

    /// <summary>Every item kind, by id.</summary>
    public Dictionary<int, ItemProperty> GetEnumerator()
    {
        if (items == null)
        {
            items = new Dictionary<int, ItemProperty>();
            foreach (ItemProperty item in CSV.ToClassArray<ItemProperty>(Singleton<ConfigManager>.Instance.GetConfig("itemconfig")))
            {
                items[item.id] = item;
            }
        }
        return items;
    }
}
