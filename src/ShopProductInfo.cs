using UnityEngine;

/// <summary>
/// A shop product: what it gives (type and value, e.g. a troop id), its price in gold or crystal
/// and the shop slot (display) that shows it.
/// </summary>
public class ShopProductInfo
{
    public int id;
    public string type;
    public int value;
    public int gold;
    public int crystal;
    public string card;
    public string desc;
    public string icon;
    public int display;

    /// <summary>
    /// The price of more friend slots: each purchase adds value slots, and each pack of value
    /// slots already held adds gold to the price (5 slots held and value 5 cost gold).
    /// </summary>
    public int GetAFriendPrice()
    {
        return gold * Mathf.Max(1, Singleton<PlayerData>.Instance.friendsLimit / Mathf.Max(1, value));
    }
}
