/*
 * In-game settings panel with a camera-mode toggle, close actions and a quit button. Each time it
 * is enabled it rewrites the camera label and decides whether quitting is offered. Closing only
 * deactivates the panel and posts ON_HIDE_INGAME_CONFIG. Quitting ends a playback, leaves the
 * server room, or leaves a local game, depending on state.
 */
using UnityEngine;

public class InGameConfigWin : MonoBehaviour
{    
    private const string SWITCH_ON = "switch_on";
    private const string SWITCH_OFF = "switch_off";
    
    public UIButton config_close_btn;
    public UIButton config_close_screen;
    public UIButton camera_set_btn;
    
    public UIButton game_quit_btn;

    public UILabel camera_set_lbl;

	public ConfigTabModule config_tab;
    
    void Awake()
    {
        EventDelegate.Add(config_close_screen.onClick, CloseConfigPanel);
        EventDelegate.Add(config_close_btn.onClick, CloseConfigPanel);
        EventDelegate.Add(camera_set_btn.onClick, SwitchCameraView);
        EventDelegate.Add(game_quit_btn.onClick, OnClickQuit);
        
    }
    
    void OnEnable()
    {
        UpdateConfigLabel();
        // && binds tighter than ||, so quit shows in single mode, for a non-player, or in an
        // invite room where every other player is AI.
        game_quit_btn.gameObject.SetActive(DFE.instance.IsSingleMode() || !PlayerSyncData.isPlayer || DFE.instance.roomType == DFE.RoomType.Invite_Game && IsAllCom());
		config_tab.Refresh();
    }

    bool IsAllCom() {
        // The local player's own entry is skipped, so a dictionary holding only that player, or
        // none at all, counts as all AI.
        foreach (var playerInfo in DFE.instance.playerSyncDataDic) {
            if (playerInfo.Key == Singleton<PlayerData>.Instance.id) continue;

            if (!playerInfo.Value.ai) return false;
        }
        return true;
    }
    
    #region buttons action
    void SwitchCameraView()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        GameCamera.instance.follow = !GameCamera.instance.follow;
        UpdateConfigLabel();
    }
    
    void UpdateConfigLabel()
    {
        string firstPerson = Localization.Get("camera-set1");
        string lookAt = Localization.Get("camera-set2");
        
        // With no game camera the label keeps its previous text.
        if (GameCamera.instance != null)
        {
            // The [767676]…[-] tags grey one option: with follow on, the look-at text is grey and
            // first-person plain; with follow off, it is the reverse.
            camera_set_lbl.text = GameCamera.instance.follow ? string.Format("[767676]{0} I [-]{1}", lookAt, firstPerson) : string.Format("{0}[767676] I {1}[-]", lookAt, firstPerson);
        }
    }
    
    void CloseConfigPanel()
    {
        gameObject.SetActive(false);
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.ON_HIDE_INGAME_CONFIG);
    }
    
    private void OnClickQuit()
    {
		// Playback is checked first; a connected online game leaves the server room and clears
		// playingRoom; anything else leaves the game locally.
		if (GamePlayback.IsPlayback())
		{
			DFE.instance.LeaveGame(true);
			Singleton<RoomData>.Instance.Reset();
		}
		else if (WebSocketClient.instance.IsConnected && !DFE.instance.IsSingleMode())
		{
			DFE.instance.RoomLeave(null);
			Singleton<PlayerData>.Instance.playingRoom = null;
		}
		else
		{
			DFE.instance.LeaveGame(true);
		}
    }
    
    #endregion

    
}
