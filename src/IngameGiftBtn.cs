using UnityEngine;

/// <summary>
/// A gift button of the live battle page: the gift item it sends, and whether the player chose
/// to buy it without being asked again.
/// </summary>
public class IngameGiftBtn : MonoBehaviour
{
    public ItemID id;
    public bool check;
}
