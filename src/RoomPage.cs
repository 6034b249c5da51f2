/*
 * Drives the private-room screen. It mirrors the shared MatchingData singleton onto the title, the
 * four player slots, the start and leave buttons and the room settings, and it sends the player's
 * actions to the server through WebSocketClient. Server updates arrive through onMatchingInfo and
 * are redrawn by ShowMatchingInfo. That method also starts a four-second start countdown when the
 * state reaches READY and cancels it when the state falls back to PREPARE. The master can publish
 * the room, toggle max income, pick an arena, kick players and add AI, while other players toggle
 * their own ready flag.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Room page.
/// </summary>
public class RoomPage : MonoBehaviour
{
	/// <summary>
	/// The _instance.
	/// </summary>
	static private RoomPage _instance;
	/// <summary>
	/// Gets the instance.
	/// </summary>
	/// <value>The instance.</value>
	static public RoomPage instance
	{
		// Looks the page up through HUD.FindObject on first use and caches it. The lookup runs
		// again whenever the cached reference compares equal to null, for example after the object
		// is destroyed.
		get
		{
			if (_instance == null){
				_instance = HUD.instance.FindObject<RoomPage>();
			}
			return _instance;
		}
	}

	/// <summary>
	/// The title.
	/// </summary>
	public UISprite title;
	/// <summary>
	/// The player icon_1.
	/// </summary>
	public RoomPlayer playerIcon1;
	/// <summary>
	/// The player icon_2.
	/// </summary>
	public RoomPlayer playerIcon2;
	/// <summary>
	/// The player icon_3.
	/// </summary>
	public RoomPlayer playerIcon3;
	/// <summary>
	/// The player icon_4.
	/// </summary>
	public RoomPlayer playerIcon4;
	/// <summary>
	/// The info.
	/// </summary>
	public UILabel info;
	/// <summary>
	/// The leave_btn.
	/// </summary>
	public UIButton leave_btn;
	/// <summary>
	/// The start_btn.
	/// </summary>
	public UIButton start_btn;
	/// <summary>
	/// The start_txt.
	/// </summary>
	public UILabel start_txt;
	/// <summary>
	/// The label for gamemode.
	/// </summary>
	public UILabel lbl_gamemode;
	/// <summary>
	/// The popup list for arena selections.
	/// </summary>
	public UIPopupList arena_list;
	/// <summary>
	/// The text chat.
	/// </summary>
	public TextChat textChat;
	/// <summary>
	/// The friend_btn.
	/// </summary>
	public UIButton friend_btn;
	/// <summary>
	/// The send room button.
	/// </summary>
	public UIButton send_btn;
	/// <summary>
	/// The friend_list.
	/// </summary>
	public FriendList friend_list_panel;
	/// <summary>
	/// The start time txt.
	/// </summary>
	public UILabel start_time_txt;
	/// <summary>
	/// The public btn.
	/// </summary>
	public UIButton public_btn;
	/// <summary>
	/// The toggle max income.
	/// </summary>
	public UIToggle toggle_max_income;
	/// <summary>
	/// The kick object.
	/// </summary>
	public GameObject kick_obj;
	/// <summary>
	/// The kick button.
	/// </summary>
	public UIButton kick_btn;
	/// <summary>
	/// The button of add AI
	/// </summary>
	public UIButton ai_btn;
	/// <summary>
	/// The MAST r_ SILEN c_ TIME.
	/// </summary>
	private int MASTER_SILENCE_TIME = 60;
	/// <summary>
	/// flag indicate room is in fading
	/// </summary>
	private bool isRoomFading = false;
	/// <summary>
	/// The room fading coroutine.
	/// </summary>
	private Coroutine roomFadingCoroutine;
	/// <summary>
	/// The bet array.
	/// </summary>
	private string[] betArray;
	/// <summary>
	/// The all attend time.
	/// </summary>
	private float all_attend_time;
	/// <summary>
	/// The index of the player to kick.
	/// </summary>
	private int kick_index;
	/// <summary>
	/// Awake this instance.
	/// </summary>
	private void Awake()
	{
		// UI handlers are bound once here. Socket and localization events are subscribed here too
		// and removed only in OnDestroy, so ShowMatchingInfo, OnMatchingLeave and OnRoomChat run
		// on every server message while this object exists, whether or not the page is active.
		public_btn.onClick.Add(new EventDelegate(this.OnClickPublicButton));
		friend_btn.onClick.Add (new EventDelegate (this.OnClickFriendButton));
		send_btn.onClick.Add (new EventDelegate (this.OnClickSendRoomNum));
		toggle_max_income.onChange.Add(new EventDelegate(this.SetMaxIncome));
		
		UIEventListener.Get (leave_btn.gameObject).onClick += LeaveMatching;
		UIEventListener.Get (start_btn.gameObject).onClick += StartRoom;
		UIEventListener.Get (playerIcon1.gameObject).onClick += ClickPlayer;
		UIEventListener.Get (playerIcon2.gameObject).onClick += ClickPlayer;
		UIEventListener.Get (playerIcon3.gameObject).onClick += ClickPlayer;
		UIEventListener.Get (playerIcon4.gameObject).onClick += ClickPlayer;
		UIEventListener.Get (kick_obj).onClick += ClickKickCancel;
		kick_btn.onClick.Add(new EventDelegate(this.OnClickKick));
		ai_btn.onClick.Add(new EventDelegate(OnClickAI));

		arena_list.onChange.Add (new EventDelegate (this.MatchingArenaChange));

		WebSocketClient.instance.onMatchingInfo += ShowMatchingInfo;
		WebSocketClient.instance.onMatchingLeave += OnMatchingLeave;
		WebSocketClient.instance.onRoomChat += OnRoomChat;
		Localization.onLocalize += OnLocalize;
	}

	private void OnDestroy()
	{
		WebSocketClient.instance.onMatchingInfo -= ShowMatchingInfo;
		WebSocketClient.instance.onMatchingLeave -= OnMatchingLeave;
		WebSocketClient.instance.onRoomChat -= OnRoomChat;
		Localization.onLocalize -= OnLocalize;
	}

	/// <summary>
	/// Raises the localize event.
	/// </summary>
	void OnLocalize()
	{
		// Rebuilds the arena popup so its labels use the new language. The room code and slots are
		// redrawn only while the page is active.
		RoomSettingInit();

		if (gameObject.activeSelf) {
			info.text = Localization.Format ("room-code", Singleton<MatchingData>.Instance.name);
			ShowMatchingInfo ();
		}
	}

    /// <summary>
    /// Start this instance.
    /// </summary>
	void Start()
	{
		// The friend list panel is created once, as a hidden child of this page, from the
		// FriendList instance. Its tween data is initialized first if that has not happened yet.
		// OnClickFriendButton depends on this having run.
		if(friend_list_panel == null){
			if (!FriendList.instance.HasInitTween) {
				FriendList.instance.InitialTweenData();
			}
			friend_list_panel = GameObjectPool.Instantiate<FriendList>(FriendList.instance.gameObject, this.transform, new Vector3(0f,0f,0f));
			friend_list_panel.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update()
	{
		// Shows the master's remaining wait in whole seconds, counted from the moment all four
		// seats filled. Example: with MASTER_SILENCE_TIME 60 and all_attend_time set 15.4 seconds
		// ago, (int)15.4 is 15 and the label shows 45. For non-masters, outside PREPARE, or before
		// the room is full, the label is empty.
		string start_time = string.Empty;
		if (Singleton<MatchingData>.Instance.isMaster && Singleton<MatchingData>.Instance.state == MatchingData.PREPARE && all_attend_time > 0f) {
			start_time = (MASTER_SILENCE_TIME - ((int)(Time.time - all_attend_time))).ToString ();
		}
		start_time_txt.text = start_time;
	}
	/// <summary>
	/// Raises the enter event.
	/// </summary>
	void OnEnter()
	{
		// While the room is shown, onUnlist is treated like a leave; OnExit removes this handler.
		WebSocketClient.instance.onUnlist += OnMatchingLeave;

		// Bet options come from config as a '|'-separated list. Each entry starts with a
		// three-character currency tag, "(c)" or "(g)", followed by the amount. StartRoom relies
		// on that layout.
		string json = Grid.GetGameConfig<string> ("private_bet_list", "(c)10|(g)500");
		betArray = json.Split ('|');

		start_time_txt.text = string.Empty;
		// Resets the full-room timestamp and the fading flag so that a new visit starts with no
		// countdown shown. The silence time is then reloaded from config, falling back to 60.
		all_attend_time = 0f;
		MASTER_SILENCE_TIME = Grid.GetGameConfig<int>("master-silence-time", 60);

		isRoomFading = false;
		leave_btn.isEnabled = true;
		info.text = string.Empty;
		kick_obj.SetActive (false);
		textChat.MsgOutput (Localization.Get ("privateroom-msg"));
		textChat.MsgOutput (Localization.Get ("wait-player"));
		ShowMatchingInfo ();

		// The room-number invite button appears only when the player is in a guild (guildId > 0)
		// and the current room name has no entry yet in FriendList's shared send-cooldown
		// dictionary.
		if (Singleton<PlayerData>.Instance.guildId > 0 && !FriendList.s_send_room_num_cd.ContainsKey (Singleton<MatchingData>.Instance.name)) {
			send_btn.gameObject.SetActive (true);
		} else {
			send_btn.gameObject.SetActive (false);
		}

		// Friend-count handlers are attached only when friend info is already loaded. OnExit
		// removes them either way, which is harmless for a C# event when they were never added.
		if (Singleton<PlayerData>.Instance != null && Singleton<PlayerData>.Instance.friendsInfo != null) {
			Singleton<PlayerData>.Instance.onFriendsChange += RefreshFriendCount;
			Singleton<PlayerData>.Instance.onFriendsInfo += RefreshFriendCount;
			RefreshFriendCount ();
		}
	}

	/// <summary>
	/// Sets the mode.
	/// </summary>
	/// <param name="mode">Mode.</param>
	public void SetMode(int mode)
	{
		// Modes 0, 1 and 11 each map to their own localization key; any other value leaves the key
		// empty.
		string mode_key = string.Empty;
		if (mode == 0) {
			mode_key = "normal-mode";
		} else if (mode == 1) {
			mode_key = "mono-troop-mode";
		}
		else if (mode == 11) {
			mode_key = "manual-mode";
		}
		lbl_gamemode.text = Localization.Get (mode_key);
	}


	private void RefreshFriendCount() {
	}

	/// <summary>
	/// Raises the exit event.
	/// </summary>
	void OnExit()
	{
		// Undoes OnEnter. It drops the unlist handler, clears the chat so the next room starts
		// with an empty log, and detaches the friend handlers.
		WebSocketClient.instance.onUnlist -= OnMatchingLeave;

		textChat.Clear ();

		if (Singleton<PlayerData>.Instance != null) {
			Singleton<PlayerData>.Instance.onFriendsChange -= RefreshFriendCount;
			Singleton<PlayerData>.Instance.onFriendsInfo -= RefreshFriendCount;
		}
	}

	private void OnClickFriendButton(){
		if (friend_list_panel.IsOpen ()) {
			friend_list_panel.CloseView();
		} else {
			friend_list_panel.OpenView();
		}
	}

	private void OnClickSendRoomNum(){
		// The room name is posted to guild chat at most once per name. The name is stored with
		// Time.time in the shared cooldown dictionary before sending, and the button is hidden.
		// The notice is also echoed into room chat through OnRoomChat as the local player's own
		// line.
		if (Singleton<PlayerData>.Instance.guildId <= 0) {
			return;
		}
		if (!FriendList.s_send_room_num_cd.ContainsKey (Singleton<MatchingData>.Instance.name)) {
			FriendList.s_send_room_num_cd [Singleton<MatchingData>.Instance.name] = Time.time;
			WebSocketClient.instance.GuildChat (Localization.Format ("invite-member-to-room", Singleton<MatchingData>.Instance.name), null);
			send_btn.gameObject.SetActive (false);
			OnRoomChat (Singleton<PlayerData>.Instance.id, Singleton<PlayerData>.Instance.nickname, Localization.Get ("send-room-number"));
		}
	}

	/// <summary>
	/// Raises the public / not button event.
	/// </summary>
	void OnClickPublicButton()
	{
		// Only the master can publish the room, and only after confirming. The callback only
		// returns the success flag. public_btn's visibility follows MatchingData.pub in
		// ShowMatchingInfo rather than anything set here.
		if(Singleton<MatchingData>.Instance.isMaster){
			Alert.Init(Localization.Get("room-public-confirm"), () =>{
				WebSocketClient.instance.UpdateMatchingPublic(true, delegate(bool s) 
					{
						if(s){

							return true;
						}
						return false;
					});
			}, ()=>{});
		}
	}

	private void SetMaxIncome()
	{
		
		// Sends the toggle's new value, for the master only. ShowMatchingInfo writes the toggle
		// with Set(value, false), whose second argument in NGUI suppresses notification, so values
		// that came from the server are not sent back from here.
		if(Singleton<MatchingData>.Instance.isMaster){
			WebSocketClient.instance.UpdateMatchingMaxIncome(toggle_max_income.value, delegate(bool s) 
				{
					if(s){
						return true;
					}
					return false;
				});
		}
	}

	/// <summary>
	/// Shows the matching info.
	/// </summary>
	private void ShowMatchingInfo()
	{
		// Redraws the whole room from MatchingData. It is called on each server update, from
		// OnEnter and OnLocalize, and once more after a cancelled start.
		title.spriteName = Singleton<MatchingData>.Instance.is1v1 ? "1v1" : "2v2";

		bool is_master = Singleton<MatchingData>.Instance.isMaster;

		// The public button, the max-income toggle and the arena list can be changed only by the
		// master, only while no countdown runs, and only while the room is not yet public.
		public_btn.gameObject.SetActive(is_master && !isRoomFading && !Singleton<MatchingData>.Instance.pub);
		SetStartBtn ();
		toggle_max_income.GetComponent<UIToggle>().enabled = is_master && !isRoomFading && !Singleton<MatchingData>.Instance.pub;

		if (is_master) {
			// The arena popup is shown to the master only when the arena id derived from their own
			// score is above 1.
			int arena_id = Grid.GetArenaByScore (Singleton<PlayerData>.Instance.score).id;
			arena_list.gameObject.SetActive (arena_id > 1);
			arena_list.GetComponent<UIButton> ().isEnabled = is_master && !isRoomFading && !Singleton<MatchingData>.Instance.pub;
		}
		else {
			arena_list.gameObject.SetActive (false);
		}
		//show player list
		playerIcon1.Show (0, Singleton<MatchingData>.Instance.players [0]);
		playerIcon2.Show (1, Singleton<MatchingData>.Instance.players [1]);
		playerIcon3.Show (2, Singleton<MatchingData>.Instance.players [2]);
		playerIcon4.Show (3, Singleton<MatchingData>.Instance.players [3]);

		// Slots 0 to 3 are read above, so players must hold at least four entries. A seat counts
		// as attended when it is non-null with an id above 0.
		int attend_num = 0;
		for (int i = 0; i < Singleton<MatchingData>.Instance.players.Length; i++) {
			if (Singleton<MatchingData>.Instance.players [i] != null && Singleton<MatchingData>.Instance.players [i].id > 0) {
				attend_num++;
			}
		}
		// all_attend_time records when the room first became full and is cleared as soon as a seat
		// empties, so Update's countdown restarts in full each time the room refills. Example:
		// full at t=100, a player leaves at t=110 and the value resets to 0, refilled at t=130, so
		// the countdown now runs from 130.
		if (all_attend_time <= 0f) {
			if (attend_num >= 4) {
				all_attend_time = Time.time; 
			}
		} else {
			if (attend_num < 4) {
				all_attend_time = 0f; 
			}
		}

		info.text = Localization.Format ("room-code", Singleton<MatchingData>.Instance.name);

		toggle_max_income.Set (Singleton<MatchingData>.Instance.is_max_income, false);

		SetMode (Singleton<MatchingData>.Instance.mode);

		if (arena_list.gameObject.activeSelf) {
			// If setting the value fires onChange, MatchingArenaChange returns early, because the
			// arena already equals the server's value.
			SetPopupListValue(arena_list, Singleton<MatchingData>.Instance.arena);
		}

		if(Singleton<MatchingData>.Instance != null){
			// READY starts the countdown. CoroutinueGame ignores repeated READY updates while a
			// countdown is still running.
			if(Singleton<MatchingData>.Instance.state == MatchingData.READY){
				CoroutinueGame();
			}
			// The server dropped back to PREPARE during or after the countdown, so the start is
			// cancelled and the leave button comes back.
			if(isRoomFading && Singleton<MatchingData>.Instance.state == MatchingData.PREPARE){
				// The start is cancelled: the countdown stops, leave is re-enabled and a notice is
				// posted. isRoomFading is cleared before the recursive ShowMatchingInfo call, so
				// the inner call skips this branch and redraws with the controls unlocked.
				if(roomFadingCoroutine != null)
					StopCoroutine(roomFadingCoroutine);
				leave_btn.isEnabled = true;
				roomFadingCoroutine = null;
				isRoomFading = false;
				textChat.MsgOutput (Localization.Get ("game-cancel-start"));
				SoundManager.PlaySFX("Sounds/sfx/timer");
				ShowMatchingInfo ();
			}
		}
	}

	private void SetStartBtn(){
		// Without a bet, only the master can press start, and only once isReady is set. With a
		// bet, a non-master can always press to toggle their own ready state, and the label reads
		// ready or cancel from selfReady; the master still needs isReady. In both cases the button
		// is locked during the countdown.
		if (Singleton<MatchingData>.Instance.bet == 0) {
			start_btn.isEnabled = !isRoomFading && Singleton<MatchingData>.Instance.isMaster && Singleton<MatchingData>.Instance.isReady;
			start_txt.text = Localization.Get ("btn-start");
		} else {
			start_btn.isEnabled = !isRoomFading && (!Singleton<MatchingData>.Instance.isMaster || Singleton<MatchingData>.Instance.isReady);
			start_txt.text = Localization.Get ("btn-start");
			start_txt.text = Singleton<MatchingData>.Instance.isMaster ? Localization.Get ("btn-start") : (Singleton<MatchingData>.Instance.selfReady ? Localization.Get ("btn-cancel") : Localization.Get ("ready-btn"));
		}
	}

	private void OnMatchingLeave()
	{
	    // Reached from the server's leave and unlist events, not from LeaveMatching directly. The
	    // HUD returns to the lobby, and then the shared matching data is cleared.
	    HUD.instance.GotoLobby();
	    Singleton<MatchingData>.Instance.Reset();
	}

	void OnRoomChat(int senderId, string senderName, string msg) {
		textChat.MsgOutput (msg);
	}

	/// <summary>
	/// After the given number of seconds, redraws the room from MatchingData.
	/// </summary>
	private IEnumerator WaitReset(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		ShowMatchingInfo();
	}

	private void MatchingArenaChange()
	{
		// Only the master forwards a pick. The popup item's data is the arena id added in
		// RoomSettingInit, and no request is sent when it equals the current arena.
		if(Singleton<MatchingData>.Instance.isMaster == false){
			return;
		}

		if (arena_list.data == null) {
			return;
		}
		int toChangeValue = (int)arena_list.data;
		if (Singleton<MatchingData>.Instance.arena == toChangeValue) {
			return;
		}

		WebSocketClient.instance.UpdateMatchingArena(toChangeValue, null);
	}

	/// <summary>
	/// Sets the back to normal mode.
	/// </summary>
	/// <returns>The back to normal mode.</returns>
	private IEnumerator SetBackToNormalMode()
	{
		yield return -1;
		SetMode(0);
	}

	/// <summary>
	/// Chooses the team1.
	/// </summary>
	public void ChooseTeam1(){
		// Side changes are requested only in PREPARE. When MatchingData is null, the request is
		// still sent.
		if(Singleton<MatchingData>.Instance != null && Singleton<MatchingData>.Instance.state != MatchingData.PREPARE){
			return;
		}

		WebSocketClient.instance.PrivateChooseSide(0);
	}
	
	/// <summary>
	/// Chooses the team2.
	/// </summary>
	public void ChooseTeam2(){
		if(Singleton<MatchingData>.Instance != null && Singleton<MatchingData>.Instance.state != MatchingData.PREPARE){
			return;
		}

		WebSocketClient.instance.PrivateChooseSide(1);
	}

	/// <summary>
	/// Starts the fight.
	/// </summary>
	public void StartRoom(GameObject go = null)
	{
		// The master's press asks the server for READY after the bet check below. Any other
		// player's press toggles their ready flag instead.
		if (Singleton<MatchingData>.Instance.isMaster) {

			//check bet
			if (Singleton<MatchingData>.Instance.bet > 0) {
				// MatchingData.bet is a 1-based index into betArray. With the default list, bet 2
				// picks "(g)500", Substring(3) gives 500, and every seat with a non-zero id must
				// have at least 500 gold. Bet 1 picks "(c)10" and checks crystal against 10. The
				// first player short of funds is named in an alert and in chat, and nothing is
				// sent.
				string bet = betArray [Singleton<MatchingData>.Instance.bet - 1];
				int bet_value = int.Parse (bet.Substring (3));

				ServerRoomPlayer[] players = Singleton<MatchingData>.Instance.players;

				foreach( ServerRoomPlayer player in players)
				{
					if (player.id == 0) {
						continue;
					}
					if(bet.StartsWith("(c)") && player.crystal < bet_value){
						Alert.Init (Localization.Format("bet-not-enough", player.name));
						textChat.MsgOutput (Localization.Format("bet-not-enough", player.name));
						return;
					}
					if(bet.StartsWith("(g)") && player.gold < bet_value){
						Alert.Init (Localization.Format("bet-not-enough", player.name));
						textChat.MsgOutput (Localization.Format("bet-not-enough", player.name));
						return;
					}
				}
			}
				

			WebSocketClient.instance.UpdateMatchingState(MatchingData.READY, null);
		} else {
			// A non-master who readies in a bet room is first asked to confirm, with the raw bet
			// entry shown. Un-readying is sent at once, without confirmation.
			if (!Singleton<MatchingData>.Instance.selfReady) {

				if (Singleton<MatchingData>.Instance.bet > 0) {
					string bet = betArray [Singleton<MatchingData>.Instance.bet - 1];
					Alert.Init (Localization.Format("ticket-confirm", bet), () => {
						WebSocketClient.instance.UpdateMatchingReady (true, null);
					}, () => {});
				} else {
					WebSocketClient.instance.UpdateMatchingReady (true, null);
				}

			} else {
				WebSocketClient.instance.UpdateMatchingReady (false, null);
			}
		}
	}

	/// <summary>
	/// Clicks the player.
	/// </summary>
	/// <param name="go">Go.</param>
	public void ClickPlayer(GameObject go){
		// Clicking an empty seat (id 0) asks to move to that side: icons 1 and 3 are side 0, icons
		// 2 and 4 are side 1. When the master clicks another player's seat, the kick overlay opens
		// for that seat's index. Clicking your own seat, or any occupied seat as a non-master,
		// does nothing.
		RoomPlayer room_player = go.GetComponent<RoomPlayer> ();
		if (room_player.id == 0) {
			if (go == playerIcon1.gameObject || go == playerIcon3.gameObject) {
				ChooseTeam1 ();
			} else {
				ChooseTeam2 ();
			}
		} else if (Singleton<MatchingData>.Instance.isMaster && room_player.id != Singleton<PlayerData>.Instance.id) {
			kick_index = room_player._index;
			// Puts the kick button at the clicked icon's position, then shifts it along local x by
			// the icon's width minus the button's width.
			kick_btn.transform.position = go.transform.position;
			float offset = go.GetComponent<UISprite> ().width - kick_btn.GetComponent<UISprite> ().width;
			kick_btn.transform.localPosition = new Vector3 (kick_btn.transform.localPosition.x + offset,kick_btn.transform.localPosition.y,kick_btn.transform.localPosition.z);
			kick_obj.SetActive (true);
		}
	}

	/// <summary>
	/// Clicks the kick cancel.
	/// </summary>
	/// <param name="go">Go.</param>
	public void ClickKickCancel(GameObject go){
		// kick_obj is the overlay that holds the kick button. Clicking it closes the overlay
		// without kicking.
		kick_obj.SetActive (false);
	}

	/// <summary>
	/// Raises the kick event.
	/// </summary>
	public void OnClickKick(){
		// kick_index was stored by ClickPlayer. The overlay closes right after the request,
		// whatever the result.
		WebSocketClient.instance.UpdateMatchingKick (kick_index, null);
		kick_obj.SetActive (false);
	}

	/// <summary>
	/// Raises the AI event.
	/// </summary>
	public void OnClickAI() {
		// Asks the server to add an AI player. The callback only returns the success flag, and no
		// local state changes here.
		WebSocketClient.instance.UpdateMatchingAIAdd(delegate(bool s) 
			{
				if(s) {
					return true;
				}
				return false;
			}
		);
	}

	/// <summary>
	/// Coroutinues the game.
	/// </summary>
	/// <returns>The game.</returns>
	public void CoroutinueGame()
	{
		// The null check keeps the countdown to a single run. isRoomFading stays true after the
		// coroutine ends. It is cleared only when the state returns to PREPARE in
		// ShowMatchingInfo, or when the master's START request fails.
		if(roomFadingCoroutine == null){
			isRoomFading = true;
			roomFadingCoroutine = StartCoroutine(FadeStart());
		}
	}
	/// <summary>
	/// Fades the start.
	/// </summary>
	/// <returns>The start.</returns>
	private IEnumerator FadeStart()
	{
		// Locks every room control, then counts down 4, 3, 2, 1 in chat, one second apart with a
		// tick sound, about four seconds in all. Only the master then sends START; if that fails,
		// the start and leave buttons come back and fading ends.
		start_btn.isEnabled = false;
		leave_btn.isEnabled = false;

		public_btn.gameObject.SetActive(false);
		arena_list.GetComponent<UIButton>().isEnabled = false;
		toggle_max_income.GetComponent<UIToggle>().enabled = false;

		textChat.MsgOutput (Localization.Format ("game-will-start",4));
		SoundManager.PlaySFX("Sounds/sfx/timer");
		yield return new WaitForSeconds(1f);
		textChat.MsgOutput (Localization.Format ("game-will-start",3));
		SoundManager.PlaySFX("Sounds/sfx/timer");
		yield return new WaitForSeconds(1f);
		textChat.MsgOutput (Localization.Format ("game-will-start",2));
		SoundManager.PlaySFX("Sounds/sfx/timer");
		yield return new WaitForSeconds(1f);
		textChat.MsgOutput (Localization.Format ("game-will-start",1));
		SoundManager.PlaySFX("Sounds/sfx/timer");
		yield return new WaitForSeconds(1f);

		if (Singleton<MatchingData>.Instance.isMaster) {
			WebSocketClient.instance.UpdateMatchingState(MatchingData.START, delegate(bool s) 
				{
					if(!s){
						start_btn.isEnabled = true;
						leave_btn.isEnabled = true;
						isRoomFading = false;
					}

					return false;
				});
		}

		// Cleared so that a later READY can run the countdown again.
		roomFadingCoroutine = null;
	}

	/// <summary>
	/// Leaves the matching.
	/// </summary>
	/// <param name="go">Go.</param>
	private void LeaveMatching(GameObject go = null)
	{
		// The callback only returns the success flag. Returning to the lobby is handled by
		// OnMatchingLeave.
		SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
		WebSocketClient.instance.LeavePrivateMatch (delegate(bool s)
			{
				if(s){
					
					return true;
				}
				return false;
			});

	}

	/// <summary>
	/// Sets the value of the popup list.
	/// </summary>
	private void SetPopupListValue(UIPopupList pop, int value)
	{
		// items and itemData are parallel lists, so the label is found at the index of the arena
		// id. The id must be among those added by RoomSettingInit.
		pop.value = pop.items[pop.itemData.IndexOf((object)value)];
	}


	#region class
	private class BetInfo{
		public string currency;
		public int value;
		public BetInfo(string c, int v){
			currency = c;
			value = v;
		}
	}
	#endregion

	/// <summary>
	/// Fills the arena popup with every configured arena whose id does not exceed the arena derived
	/// from the player's score. Each entry carries its id as data and a label made of the
	/// join-limit prefix plus the arena name, except id 1, which gets the "unlimited" text.
	/// Example: a player in arena 3 gets the configured ids 1, 2 and 3. Works through instance, so
	/// the page must be findable by the HUD.
	/// </summary>
	public static void RoomSettingInit(){
		int arena_id = Grid.GetArenaByScore (Singleton<PlayerData>.Instance.score).id;
		ArenaConfig[] arenaConfigs = Grid.GetArenaConfigs ();
		
		instance.arena_list.Clear ();
		for (int i = 0; i < arenaConfigs.Length; i++) {
			if (arenaConfigs[i].id > arena_id) {
				continue;
			}
			if (arenaConfigs[i].id == 1) {
				instance.arena_list.AddItem (Localization.Get ("room-join-limit") + Localization.Get ("room-unlimit"), arenaConfigs[i].id);
			} else {
				instance.arena_list.AddItem (Localization.Get ("room-join-limit") + Localization.Get(arenaConfigs[i].name), arenaConfigs[i].id);
			}
		}
	}
}
