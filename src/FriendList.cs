/*
 * Runs the sliding friends panel: a friend list grid, a detail area (chat box plus action board)
 * for the selected friend, and cooldown tracking for invite-style actions. The list is rebuilt
 * from PlayerData whenever the friends collection changes. Repositioning is deferred to the next
 * Update through isChanged. Setting selectPlayer opens or hides the detail area. OpenView and
 * CloseView drive position and alpha tweens whose positions are captured once by InitialTweenData,
 * and OnTweenFinished deactivates the panel after a close. Four static dictionaries hold
 * per-player action timestamps and are pruned once per frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class FriendList : MonoBehaviour {
    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened list.
    /// </summary>
    public static FriendList instance;
    
    public UIGrid grid;
    public FriendListItem friendItem;
    public UILabel friendCount;
    public UIButton add_btn;
    public UIButton close_btn;
    public UIWidget cover_bg;
    public FriendChatBox chatBox;
    public FriendHandleBoard handlerBoard;

    public UIWidget level1Node;
    public UIWidget level2Node;
    public UIWidget level2SubNode;
    public UIWidget rootNode;

    public UIInput chat_input;

    bool isOpen = false;
    bool isChanged = false;

    /// <summary>
    /// Any negative id hides the detail area. A non-negative id plays the full open tween the first
    /// time and the sub-panel tween on later switches, then points the chat box and action board at
    /// that player.
    /// </summary>
    public int selectPlayer
    {
        get { return _selectPlayerID; }
        set
        {
            _selectPlayerID = value;
            if (_selectPlayerID < 0)
            {
                level2Node.gameObject.SetActive(false);
            }
            else
            {
                if (!level2Node.gameObject.activeSelf)
                {
                    level2Node.gameObject.SetActive(true);
                    OpenLevel2Node();
                }
                else
                {
                    OpenLevel2SubNode();
                }
                chatBox.Initial(_selectPlayerID);
                handlerBoard.Initial(_selectPlayerID);
            }
        }
    }

    public bool IsOpen()
    {
        return isOpen;
    }

    bool has_initial = false;

    void Awake () {
        RoomClient.instance.onJoinRoom += OnJoinRoom;

        if (!has_initial)
        {
            instance = this;

            add_btn.onClick.Add(new EventDelegate(AddFriend));

            close_btn.onClick.Add(new EventDelegate(CloseView));
            UIEventListener.Get(cover_bg.gameObject).onClick = OnClickCover;

            last_frame_cd_updated = Time.frameCount;

            // Sort order: pending requests first, then online friends, then other friends by
            // descending state value, with equal ranks ordered by nickname.
            grid.onCustomSort = delegate(Transform a, Transform b)
            {
                FriendListItem a_item = a.GetComponent<FriendListItem>();
                FriendListItem b_item = b.GetComponent<FriendListItem>();

                // When both items are requests they compare equal. When only one is a request, it
                // goes first.
                if (a_item.is_request || b_item.is_request)
                {
                    if (!a_item.is_request)
                    {
                        return 1;
                    }
                    if (!b_item.is_request)
                    {
                        return -1;
                    }
                    return 0;
                }

                int a_state = (int)Singleton<PlayerData>.Instance.friendsInfo[a_item.id].state;
                bool a_online = Singleton<PlayerData>.Instance.friendsInfo[a_item.id].online;
                // Online friends get int.MaxValue, so they outrank every offline state.
                if (a_online) a_state = int.MaxValue;
                int b_state = (int)Singleton<PlayerData>.Instance.friendsInfo[b_item.id].state;
                bool b_online = Singleton<PlayerData>.Instance.friendsInfo[b_item.id].online;
                if (b_online) b_state = int.MaxValue;
                if (a_state == b_state)
                {
                    return string.Compare(a_item.nickname, b_item.nickname);
                }
                // b minus a sorts higher values first. Example: a online (MaxValue) against b at
                // state 2 gives a negative result, so a comes first.
                return b_state - a_state;
            };

            // Moving the template out of the grid and hiding it keeps it out of sorting and out of
            // Rebuild's DestroyChildren.
            friendItem.transform.parent = transform;
            friendItem.gameObject.SetActive(false);
        }
       
        Localization.onLocalize += OnLocalize;
    }

    void OnDestroy()
    {
        Localization.onLocalize -= OnLocalize;
    }

    void OnLocalize()
    {
        if (gameObject.activeSelf)
        {
            RefreshLocalize();
        }
    }

	void Update () {
		// Handles a change flagged by Rebuild on the following frame: the scroll view is reset
		// first, then the grid is repositioned.
		if( isChanged ) {
            grid.GetComponent<UIScrollView>().ResetPosition();
            ShowFriendList();
            isChanged = false;
        }

        // last_frame_cd_updated is static, so with several instances the pools are pruned only
        // once per frame.
        if( last_frame_cd_updated != Time.frameCount ) {
            updateCooldownPool(s_invite_cd, GlobalConfig.INVITE_COOLDOWN);
            updateCooldownPool(s_invite_team_cd, GlobalConfig.INVITE_TEAM_COOLDOWN);
            updateCooldownPool(s_add_friend_cd, GlobalConfig.ADD_FRIEND_COOLDOWN);
            updateCooldownPool(s_send_room_num_cd, GlobalConfig.SEND_ROOM_NUM_COOLDOWN);
            last_frame_cd_updated = Time.frameCount;
        }
    }

    /// <summary>
    /// Removes every entry whose timestamp is at least cd seconds old. Example: with cd 10, an
    /// entry stamped at 5 is removed once Time.time reaches 15.
    /// </summary>
    void updateCooldownPool( Dictionary<string, float> dic, float cd ) {
        if( dic.Count == 0 ) {
            return;
        }
        // Expired keys are collected first and removed afterwards, because removing from a
        // Dictionary while enumerating it throws.
        _idBuffer.Clear();
        foreach( var pair in dic ) {
            float delta = Time.time - pair.Value;
            if( delta >= cd ) {
                _idBuffer.Add(pair.Key);
            }
        }

        for( int i=0; i<_idBuffer.Count; i++ ) {
            dic.Remove(_idBuffer[i]);
        }
    }

    void OnEnable()
    {
		// The panel subscribes and rebuilds only when friend data exists. Otherwise it stays as it
		// was until the next enable.
		if (Singleton<PlayerData>.Instance != null && Singleton<PlayerData>.Instance.friendsInfo != null) {
			Singleton<PlayerData>.Instance.onFriendsChange += Rebuild;
			Singleton<PlayerData>.Instance.onFriendsInfo += ShowFriendList;
			Rebuild ();
			RefreshLocalize ();
		}
    }

    void OnDisable() {
        if( Singleton<PlayerData>.Instance != null ) {
            Singleton<PlayerData>.Instance.onFriendsChange -= Rebuild;
            Singleton<PlayerData>.Instance.onFriendsInfo -= ShowFriendList;
        }
    }

    public void RefreshLocalize() {
        chat_input.defaultText = Localization.Get("tap-to-type", true);
    }

	/// <summary>
	/// Destroys all rows and recreates them from current data, with requests before friends.
	/// </summary>
	void Rebuild() {
        // clear
        grid.gameObject.DestroyChildren();
        // friends request
        foreach( var request in Singleton<PlayerData>.Instance.friendRequest ) {
            // A request from someone who is already a friend gets no separate request row.
            if( Singleton<PlayerData>.Instance.friendsInfo.ContainsKey(request.Key) ) {
                continue;
            }
            FriendListItem item = GameObjectPool.Instantiate<FriendListItem>(friendItem.gameObject, grid.transform, Vector3.zero);
            // Request rows are created as offline with isRequest set, so their id is not expected
            // to be in friendsInfo.
            item.Init(request.Value.name, request.Key, request.Value.hero, false, true);
            item.rootList = this;
        }
        // friends
        foreach( var player in Singleton<PlayerData>.Instance.friendsInfo.Values ) {
            FriendListItem item = GameObjectPool.Instantiate<FriendListItem>(friendItem.gameObject, grid.transform, Vector3.zero);
            item.Init(player.name, player.id, player.currentHero, player.online);
            item.rootList = this;
        }

        isChanged = true;

        // If the action board's target is no longer a friend, the detail area is moved far off to
        // the side.
        if (handlerBoard.gameObject.activeSelf && !Singleton<PlayerData>.Instance.friendsInfo.ContainsKey(handlerBoard.TargetID))
        {
            level2Node.transform.localPosition = new Vector3(10000, 0, 0);
        }
    }

    /// <summary>
    /// Updates the "count / limit" label and lays out the grid with the custom sort.
    /// </summary>
    void ShowFriendList()
    {
        friendCount.text = Localization.Format(
            "friend-num",
            Singleton<PlayerData>.Instance.friendsInfo.Count,
            Singleton<PlayerData>.Instance.friendsLimit
        );
        grid.Reposition();
    }

    public void OpenView()
    {
        // Turning the object off and on forces OnDisable and OnEnable, which resubscribes to the
        // data events and rebuilds the list before opening.
        gameObject.SetActive(false);
        gameObject.SetActive(true);
        cover_bg.gameObject.SetActive(true);

        isOpen = true;
        selectPlayer = -1;
        ShowFriendList();

        // Tween positions are captured only on the first open. Opening then starts by sliding
        // level 1 in.
        InitialTweenData();
        OpenLevel1Node();
    }

    public void CloseView()
    {
        // The isOpen guard stops repeated close requests from replaying the sound and tween.
        if (!isOpen) return;
        SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
        isOpen = false;
        selectPlayer = -1;
        CloseAllView();
    }

    void OnClickCover(GameObject go) {
        CloseView();
    }

    void AddFriend() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        AddFriendWin.Init();
    }

    void OnJoinRoom() {
        if(IsOpen()) {
        }
    }

    public void DoSelectPlayer(int playerID)
    {
        selectPlayer = playerID;
    }

    //---------------------------------------------------------------------------------------
    static int last_frame_cd_updated = 0;

    /// <summary>
    /// Keys are player ids as strings, and values are the Time.time of the last action. A key's
    /// presence disables the matching button in the list items until the cooldown expires.
    /// </summary>
    static public Dictionary<string, float> s_invite_cd = new Dictionary<string, float>();
    static public Dictionary<string, float> s_invite_team_cd = new Dictionary<string, float>();
    static public Dictionary<string, float> s_add_friend_cd = new Dictionary<string, float>();
    static public Dictionary<string, float> s_send_room_num_cd = new Dictionary<string, float>();

    /// <summary>
    /// Reused scratch list of keys for updateCooldownPool, so it does not allocate each frame.
    /// </summary>
    dfList<string> _idBuffer = new dfList<string>();

    public int _selectPlayerID;

    //---------------------------------------------------------------------------------------

    private TweenPosition openLevel1 = null;
    /// <summary>
    /// Current tweens. Each is cleared by ResetTweens, and closeAll being non-null marks a close in
    /// progress.
    /// </summary>
    private TweenPosition openLevel2 = null;
    private TweenPosition openLevel2Sub = null;
    private TweenPosition closeAll = null;

    /// <summary>
    /// These values are filled once by InitialTweenData and then reused for every open and close.
    /// </summary>
    [SerializeField]
    [HideInInspector]
    private bool hasInitTween = false;

    [SerializeField]
    [HideInInspector]
    private float pxScreenWidth = 0;

    [SerializeField]
    [HideInInspector]
    private float rootStartPosX = 0;

    [SerializeField]
    [HideInInspector]
    private float rootEndPosX = 0;

    [SerializeField]
    [HideInInspector]
    private float lv1StartPosX = 0;

    [SerializeField]
    [HideInInspector]
    private float lv1EndPosX = 0;

    [SerializeField]
    [HideInInspector]
    private float lv2StartPosX = 0;

    [SerializeField]
    [HideInInspector]
    private float lv2EndPosX = 0;

    [SerializeField]
    [HideInInspector]
    private float lv2SubStartPosX = 0;

    [SerializeField]
    [HideInInspector]
    private float lv2SubEndPosX = 0;

    public bool HasInitTween
    {
        get
        {
            return hasInitTween;
        }
    }

    /// <summary>
    /// Records each node's anchored position as its tween end point, then derives start points. The
    /// root starts one root-width to the right and level 1 one level-1-width to the right; level 2
    /// and its sub node start 20 units right. Example: a root 1280 wide at x 0 starts at 1280.
    /// </summary>
    public void InitialTweenData()
    {
        if (hasInitTween)
        {
            return;
        }

        pxScreenWidth = rootNode.width;
        rootEndPosX = rootNode.transform.localPosition.x;
        rootStartPosX = rootEndPosX + pxScreenWidth;

        level1Node.UpdateAnchors();
        lv1EndPosX = level1Node.transform.localPosition.x;
        lv1StartPosX = lv1EndPosX + level1Node.width;

        rootNode.UpdateAnchors();
        level1Node.UpdateAnchors();
        level2Node.UpdateAnchors();
        level2SubNode.UpdateAnchors();
        chatBox.GetComponent<UIWidget>().UpdateAnchors();
        handlerBoard.GetComponent<UIWidget>().UpdateAnchors();

        lv2EndPosX = level2Node.transform.localPosition.x;
        lv2StartPosX = lv2EndPosX + 20;

        lv2SubEndPosX = level2SubNode.transform.localPosition.x;
        lv2SubStartPosX = lv2SubEndPosX + 20;

        // Anchors are removed after the positions are captured, so anchor updates do not override
        // the tweened positions.
        rootNode.SetAnchor(null);
        level1Node.SetAnchor(null);
        level2Node.SetAnchor(null);
        level2SubNode.SetAnchor(null);
        chatBox.GetComponent<UIWidget>().SetAnchor(null);
        handlerBoard.GetComponent<UIWidget>().SetAnchor(null);

        hasInitTween = true;
    }

    /// <summary>
    /// Sets each tracked tween's end to its current position and forgets it.
    /// </summary>
    private void ResetTweens()
    {
        if (openLevel1 != null)
        {
            openLevel1.SetEndToCurrentValue();
            openLevel1 = null;
        }
        if (openLevel2 != null)
        {
            openLevel2.SetEndToCurrentValue();
            openLevel2 = null;
        }
        if(openLevel2Sub != null)
        {
            openLevel2Sub.SetEndToCurrentValue();
            openLevel2Sub = null;
        }
        if (closeAll != null)
        {
            closeAll.SetEndToCurrentValue();
            closeAll = null;
        }
    }

    /// <summary>
    /// Every open and close tween reports here. The panel is deactivated, and FRIEND_TAB_CLOSE
    /// sent, only when a close tween was running.
    /// </summary>
    void OnTweenFinished()
    {
        if (closeAll != null)
        {
            gameObject.SetActive(false);
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.FRIEND_TAB_CLOSE);
        }

        ResetTweens();
    }

    private void OpenLevel1Node()
    {
        // The parent and root are snapped to their shown positions before level 1 slides in from
        // its start point.
        rootNode.transform.parent.localPosition = Vector3.zero;
        rootNode.transform.localPosition = new Vector3(rootEndPosX, 0, 0);
        level1Node.transform.localPosition = new Vector3(lv1StartPosX, 0, 0);

        openLevel1 = TweenPosition.Begin(level1Node.gameObject, 0.1f, new Vector3(lv1EndPosX, 0, 0));
        openLevel1.SetOnFinished(new EventDelegate.Callback(OnTweenFinished));

        // The cover fades from 0.1 to 0.5 alpha while level 1 slides in, matching the reverse fade
        // in CloseAllView.
        cover_bg.alpha = 0.1f;
        TweenAlpha.Begin(cover_bg.gameObject, 0.1f, 0.5f);
    }

    private void OpenLevel2Node()
    {
        level2Node.alpha = 0;
        rootNode.transform.localPosition = new Vector3(rootEndPosX, 0, 0);
        level2Node.transform.localPosition = new Vector3(lv2StartPosX, 0, 0); 

        openLevel2 = TweenPosition.Begin(level2Node.gameObject, 0.2f, new Vector3(lv2EndPosX, 0, 0));
        TweenAlpha.Begin(level2Node.gameObject, 0.2f, 1);
        openLevel2.SetOnFinished(new EventDelegate.Callback(OnTweenFinished));
    }

    /// <summary>
    /// Switching to another friend while the level-2 open tween is still running cuts that tween
    /// short. Level 2 is set to its end position, and only the sub node slides and fades in.
    /// </summary>
    private void OpenLevel2SubNode()
    {
        if (openLevel2 != null)
        { 
            openLevel2.SetEndToCurrentValue();
            openLevel2 = null;
        }

        level2SubNode.alpha = 0;
        rootNode.transform.localPosition = new Vector3(rootEndPosX, 0, 0);
        level2Node.transform.localPosition = new Vector3(lv2EndPosX, 0, 0);
        level2SubNode.transform.localPosition = new Vector3(lv2SubStartPosX, 0, 0);

        openLevel2Sub = TweenPosition.Begin(level2SubNode.gameObject, 0.2f, new Vector3(lv2SubEndPosX, 0, 0));
        TweenAlpha.Begin(level2SubNode.gameObject, 0.2f, 1);
        openLevel2Sub.SetOnFinished(new EventDelegate.Callback(OnTweenFinished));
    }

    private void CloseAllView()
    {
        // Every node is snapped to its shown position, then the whole root slides out to its start
        // point while the cover fades back to 0.1.
        rootNode.transform.localPosition = new Vector3(rootEndPosX, 0, 0);
        level1Node.transform.localPosition = new Vector3(lv1EndPosX, 0, 0);
        level2Node.transform.localPosition = new Vector3(lv2EndPosX, 0, 0);

        closeAll = TweenPosition.Begin(rootNode.gameObject, 0.2f, new Vector3(rootStartPosX, 0, 0));
        cover_bg.alpha = 0.5f;
        TweenAlpha.Begin(cover_bg.gameObject, 0.2f, 0.1f);
        closeAll.SetOnFinished(new EventDelegate.Callback(OnTweenFinished));
    }
}
