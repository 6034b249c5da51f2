/*
 * Represents one row in the friend list, for either an accepted friend or a pending friend
 * request. Update recomputes the status text, colours, selection highlight, unread marker and
 * invite, team and watch buttons every frame from PlayerData and the room UI state. Its buttons
 * send the matching WebSocketClient requests. Invite and team clicks stamp the shared FriendList
 * cooldown dictionaries, which keep those buttons disabled until the cooldown expires. Init must
 * be called, and rootList set, before the first Update.
 */
using UnityEngine;

public class FriendListItem : MonoBehaviour {
    public UILabel label_txt;
    public UILabel state_txt;
    public UISprite spr_msg;
    public UISprite spr_icon;
    public UISprite spr_icon_bg;
    public UIButton btn_cell;

    [HideInInspector]
    public FriendList rootList;
    public UIButton btn_invite;
    public UIButton btn_team;
    public UIButton btn_watch;
    public UIButton btn_agree;
    public UIButton btn_decline;

    [HideInInspector]public string nickname;
    [HideInInspector]
    public int id;
    /// <summary>
    /// A request row's id is not expected to be in friendsInfo, so state and the hasMsg setter are
    /// used only for friend rows.
    /// </summary>
    public bool is_request = false;
    public int friendHero = 0;

    public string fname
    {
        get
        {
            return label_txt.text;
        }
        set
        {
            label_txt.text = value;
        }
    }

    public string id_str
    {
        get
        {
            return id.ToString();
        }
    }

    public PlayerState state
    {
        // Reads the dictionary without checking the key, unlike online and hasMsg, which return
        // false for ids that are not friends.
        get { return Singleton<PlayerData>.Instance.friendsInfo[id].state; }
    }

    public bool online
    {
        get
        {
            if (Singleton<PlayerData>.Instance.friendsInfo.ContainsKey(id))
                return Singleton<PlayerData>.Instance.friendsInfo[id].online;
            return false;
        }
    }

    public bool hasMsg
    {
        get
        {
            if (Singleton<PlayerData>.Instance.friendsInfo.ContainsKey(id))
                return Singleton<PlayerData>.Instance.friendsInfo[id].hasMsg;
            return false;
        }

        set
        {
            // Writes straight into the friend's entry, so the unread flag is shared with every
            // other view of that friend.
            Singleton<PlayerData>.Instance.friendsInfo[id].hasMsg = value;
        }
    }

    void Awake()
    {
        btn_cell.onClick.Clear();
        btn_invite.onClick.Clear();
        btn_team.onClick.Clear();
        btn_watch.onClick.Clear();
        btn_agree.onClick.Clear();
        btn_decline.onClick.Clear();
        btn_cell.onClick.Add(new EventDelegate(OnClickSelf));
        btn_invite.onClick.Add(new EventDelegate(OnClickInvite));
        btn_team.onClick.Add(new EventDelegate(OnClickTeam));
        btn_watch.onClick.Add(new EventDelegate(OnClickWatch));
        btn_agree.onClick.Add(new EventDelegate(OnClickAgree));
        btn_decline.onClick.Add(new EventDelegate(OnClickDecline));
    }
    
    /// <summary>
    /// A request row gets agree and decline buttons. A friend row has them hidden.
    /// </summary>
    public void Init(string name, int id, int friendHero, bool isOnline, bool isRequest = false)
    {
        nickname = name;
        this.id = id;
        this.is_request = isRequest;
        this.friendHero = friendHero;

        btn_agree.gameObject.SetActive(isRequest);
        btn_decline.gameObject.SetActive(isRequest);

        RefreshIcon();
    }

    public void RefreshIcon()
    {
        // Hero values below 1000 fall back to the 1001 sprite. Any other value uses its own troop
        // sprite.
        if(friendHero < 1000)
        {
            spr_icon.spriteName = string.Format("troop_{0}_circle", 1001);
        }
        else
        {
            spr_icon.spriteName = string.Format("troop_{0}_circle", friendHero);
        }
        
        spr_icon_bg.spriteName = "player_head_bg";
        spr_icon_bg.width = 94;
        spr_icon_bg.height = 84;
    }

    private bool IsWaiting()
    {
        // ENLIST, PRIVATE and RESULT are shown as "waiting". Any other non-IDLE state counts as
        // playing.
        if (state == PlayerState.ENLIST || state == PlayerState.PRIVATE || state == PlayerState.RESULT)
            return true;
        return false;
    }

	void Update () {
        fname = nickname;
        // Request rows never reach state, which keeps the dictionary lookup away from ids that are
        // not friends.
        if (is_request) {
            state_txt.text = Localization.Get("notice-addfriend", true);
        } else {
            if (!online)
            {
                state_txt.text = Localization.Get("friend-offline", true);
            }
            else if (state == PlayerState.IDLE)
            {
                state_txt.text = Localization.Get("friend-online", true);
            }
            else if (IsWaiting())
            {
                state_txt.text = Localization.Get("friend-waiting", true);
            }
            else
            {
                state_txt.text = Localization.Get("friend-playing", true);
            }
        }
        label_txt.color = Color.white;
        // Names stay white, and status text is grey only for offline friends.
        state_txt.color = (is_request || online) ? Color.white : Color.gray;

        btn_cell.normalSprite = rootList.selectPlayer == id ? "bg_4" : "bg_3";
        spr_msg.gameObject.SetActive(hasMsg);

        // room_ready means the battle window is in READY mode. pop_room_open means the room page
        // is showing.
        bool room_ready = BattleAndReadyWin.instance.mode == BattleAndReadyWin.Mode.READY;
        bool pop_room_open = RoomPage.instance.gameObject.activeSelf;
        // Because online is false for request rows, each && stops before state is read.
        if(online && state == PlayerState.PLAYING && !room_ready && !pop_room_open)
        {
            btn_invite.gameObject.SetActive(false);
            btn_watch.gameObject.SetActive(true);
            btn_team.gameObject.SetActive(false);
        }
        else if (online && state == PlayerState.IDLE && !room_ready)
        {
            // For an idle friend: when the room page is open, the invite button shows; otherwise
            // the team button shows. Each is disabled while its cooldown key is present.
            btn_watch.gameObject.SetActive(false);
            if (pop_room_open)
            {
                btn_team.gameObject.SetActive(false);

                btn_invite.gameObject.SetActive(true);
                btn_invite.isEnabled = !FriendList.s_invite_cd.ContainsKey(id_str);
            }
            else if (!room_ready)
            {
                btn_invite.gameObject.SetActive(false);

                btn_team.gameObject.SetActive(true);
                btn_team.isEnabled = !FriendList.s_invite_team_cd.ContainsKey(id_str);
            }
        }
        else
        {
            btn_invite.gameObject.SetActive(false);
            btn_watch.gameObject.SetActive(false);
            btn_team.gameObject.SetActive(false);
        }

        btn_cell.normalSprite = rootList.selectPlayer == id ? "bg_4" : "bg_3";
        spr_msg.gameObject.SetActive(hasMsg);

        RefreshIcon();
    }

    public void OnClickSelf() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // Selecting works only for real friends and clears their unread flag. A request row opens
        // the player's status window instead.
        if ( Singleton<PlayerData>.Instance.friendsInfo.ContainsKey(id) ) {
            rootList.DoSelectPlayer(id);
            hasMsg = false;
        }
        else {
            StatusWin.ShowStatus(id);
        }
    }

    void OnClickInvite() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        WebSocketClient.instance.MatchInvite(id, Singleton<MatchingData>.Instance.name);
        // The key matches id_str, so the invite button disables on the next frame until FriendList
        // prunes the entry.
        FriendList.s_invite_cd[id.ToString()] = Time.time;
    }

    void OnClickTeam()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        if( ChallengeLevels.instance != null && ChallengeLevels.instance.gameObject.activeSelf ) {
            // 挑战赛组队邀请
            WebSocketClient.instance.TeamChallenge(id, ChallengeLevels.instance.selectChallengeId);
        }
        else {
            WebSocketClient.instance.TeamRequest(id);
        }
        // Both kinds of team invite share one cooldown pool.
        FriendList.s_invite_team_cd[id.ToString()] = Time.time;
    }

    void OnClickWatch()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        string roomID = Singleton<PlayerData>.Instance.friendsInfo[id].playingRoom;
        // Nothing is sent unless the friend has a recorded playing room.
        if (!string.IsNullOrEmpty(roomID))
            WebSocketClient.instance.Watch(roomID, id, (b) =>
            {
                if (b)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            });
    }

    private void OnClickAgree()
    {
        // Accepting is sent only while below friendsLimit. Otherwise an alert shows the price of
        // another slot and offers the purchase window.
        if (Singleton<PlayerData>.Instance.friendsInfo.Count < Singleton<PlayerData>.Instance.friendsLimit)
        {
            WebSocketClient.instance.FriendAccept(id);
        }
        else
        {
            Alert.Init(
                Localization.Format("friend-needmore", Grid.GetAFriendPrice()),
                () =>
                {
                    PurchaseWin.Init(2, null, null, null);
                }
            );
        }
    }
    
    private void OnClickDecline()
    {
        WebSocketClient.instance.FriendDecline(id);
    }
}
