using UnityEngine;

/// <summary>
/// Beside a player's head on the battle page: the troop that the player is sending out now.
/// </summary>
public class HintView : MonoBehaviour
{
    public UISprite spr_troop;

    private int playerId;

    public void Init(int playerId)
    {
        this.playerId = playerId;
        Refresh();
    }

    void Update()
    {
        Refresh();
    }

    private void Refresh()
    {
        var pdata = DFE.instance.GetPlayerSyncData(playerId);
        int troopId = pdata != null ? pdata.troopOutId : -1;
        // A negative id is no troop chosen.
        spr_troop.gameObject.SetActive(troopId >= 0);
        spr_troop.spriteName = troopId >= 0 ? string.Format("troop_{0}", troopId) : string.Empty;
    }
}
