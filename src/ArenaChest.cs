/*
 * Shows one arena chest's gold estimate and, on both press and release, broadcasts
 * ARENA_CHEST_DETAIL with level, chest value, equipment level, world position and press state for
 * a detail popup to use.
 */
using UnityEngine;

public class ArenaChest : MonoBehaviour
{
    public UISprite icon;
    public UILabel text1;

    int lv;
    int chestValue;
    int equipmentLv;

    void Start()
    {
        UIEventListener.Get(gameObject).onPress = OnClickChest;
    }

    void Update()
    {
    }

    public void Initial( int lv, int value, int equipmentLv)
    {
        this.lv = lv;
        chestValue = value;
        this.equipmentLv = equipmentLv;

        // Gold is the gold config's pct times the chest value, truncated to int.
        int goldValue = (int)(Grid.GetChestBonusConfigByName("gold").pct * value);
        text1.text = string.Format("(g){0}", DataParser.GetValueRange(goldValue));
    }

    void OnClickChest( GameObject go, bool press)
    {
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.ARENA_CHEST_DETAIL, new object[]{lv, chestValue, equipmentLv, transform.position, press});
    }
}
