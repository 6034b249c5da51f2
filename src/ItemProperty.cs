using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// An item kind of itemconfig. value is a JSON object of the item's parameters (an equipment's
/// stats, a trial's hero, a key's time saving), read with GetValue.
/// </summary>
public class ItemProperty
{
    public ObscuredInt id;
    public ObscuredString name;
    public ObscuredString type;
    public ObscuredInt level;
    public ObscuredString icon;
    public string font;
    public string desc;
    // How many may be used at once; 0 when the item cannot be used.
    public int useable;
    // Gold for selling one; 0 when it cannot be sold.
    public int sale;
    // How many one player may hold.
    public ObscuredInt max;
    public string value;
    private KeyValueDic paramDic;

    private KeyValueDic Params
    {
        get
        {
            if (paramDic == null)
            {
                paramDic = KeyValueDic.CreateFromJson(value);
            }
            return paramDic;
        }
    }

    public T GetValue<T>(string key, T defaultValue = default(T))
    {
        return Params.GetValue<T>(key, defaultValue);
    }

    /// <summary>
    /// The localized description, with the item's parameters filled in; fillValues false leaves
    /// the placeholders for the caller.
    /// </summary>
    public string GetDescribtion(bool fillValues = true)
    {
        if (!fillValues)
        {
            return Localization.Get(desc);
        }
        return Localization.Format(desc, Params.Values());
    }
}
