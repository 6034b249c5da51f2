/*
 * Groups the wishconfig CSV rows by wish id into WishTask objects on the first read of dataDic,
 * each row appended as the next step of its wish in row order. OnConfigUpdated clears the map when
 * the "wishconfig" key changes, so the next read rebuilds it from the new config.
 */
using System.Collections.Generic;

/// <summary>The wishes of wishconfig, by wish id.</summary>
public class WishConfig : Singleton<WishConfig>
{
    private Dictionary<int, WishTask> _dataDic;

    public static void OnConfigUpdated(string key)
    {
        if (key == "wishconfig")
        {
            Instance._dataDic = null;
        }
    }

    public Dictionary<int, WishTask> dataDic
    {
        get
        {
            if (_dataDic == null)
            {
                _dataDic = new Dictionary<int, WishTask>();
                foreach (WishRawConfig row in CSV.ToClassArray<WishRawConfig>(Singleton<ConfigManager>.Instance.GetConfig("wishconfig")))
                {
                    WishTask wish;
                    // Rows with one id need not be adjacent: rows (3,a), (5,b), (3,c) give wish 3
                    // the steps a then c.
                    if (!_dataDic.TryGetValue(row.id, out wish))
                    {
                        wish = new WishTask();
                        _dataDic[row.id] = wish;
                    }
                    SubWishTask step = new SubWishTask();
                    step.task = row.task;
                    step.value = row.value;
                    wish.subTasks.Add(step);
                }
            }
            return _dataDic;
        }
    }
}
