/*
 * Shows the name of the player the room is watching, with a follow toggle for that player. Refresh
 * reads RoomData.look_target_id and that player's sync data from DFE. While the board is enabled,
 * the follow label is redrawn on FOLLOW_INFO_CHANGED, and clicks send follow or unfollow requests
 * through WebSocketClient.
 */
using UnityEngine;

public class IngameLiveBoard : MonoBehaviour
{
    public UILabel lbl_target_name;
    public UIButton btn_follow;
    private UILabel lbl_follow;

    /// <summary>
    /// Clear sets this to -1 to mean no target; _refreshFollow and OnClickFollow both return early
    /// on it.
    /// </summary>
    private int targePlayerID; //look/follow target's ID

    #region Unity Callback
    void Awake()
    {
        lbl_follow = btn_follow.GetComponentInChildren<UILabel>();
        btn_follow.onClick.Add(new EventDelegate(OnClickFollow));
    }

    void OnEnable()
    {
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.FOLLOW_INFO_CHANGED, onFollowChanged);
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.FOLLOW_INFO_CHANGED, onFollowChanged);
    }
    #endregion

    #region Public API
    public string nickname { get { return lbl_target_name.text; } }

    public void Clear()
    {
        gameObject.SetActive(false);
        targePlayerID = -1;
    }

    public void Refresh()
    {
        // A non-positive target id hides the board. A target without sync data leaves the board
        // and targePlayerID as they were.
        if (Singleton<RoomData>.Instance.look_target_id <= 0)
        {
            Clear();
            return;
        }

        var previousTargetID = Singleton<RoomData>.Instance.look_target_id;
        var targetPSD = DFE.instance.GetPlayerSyncData(previousTargetID);
        if (targetPSD == null) return;
        gameObject.SetActive(true);

        targePlayerID = previousTargetID;
        lbl_target_name.text = targetPSD.playerNickName;

        _refreshFollow();
    }
    #endregion

    #region Private
    private void _refreshFollow()
    {
        if (targePlayerID < 0) return;
        // Outside live mode the follow button is not activated here.
        if (!DFE.instance.liveMode) return;

        btn_follow.gameObject.SetActive(true);
        if (Singleton<PlayerData>.Instance.IsFollow(targePlayerID))
        {
            lbl_follow.text = Localization.Get("follow-cancel");
        }
        else
        {
            lbl_follow.text = Localization.Get("follow");
        }
    }
    #endregion

    #region Notifaction
    private void onFollowChanged(Notification no)
    {
        if (no.id != NotificationID.FOLLOW_INFO_CHANGED) return;
        _refreshFollow();
    }
    #endregion

    #region UIEvent
    private void OnClickFollow()
    {
        // The label is not changed here; onFollowChanged redraws it when FOLLOW_INFO_CHANGED
        // arrives.
        if (targePlayerID < 0) return;
        SoundManager.PlaySFX("Sounds/sfx/decide");
        if (Singleton<PlayerData>.Instance.IsFollow(targePlayerID))
        {
            WebSocketClient.instance.FanUnfollow(targePlayerID);
        }
        else
        {
            WebSocketClient.instance.FanFollow(targePlayerID);
        }
    }
    #endregion

}
