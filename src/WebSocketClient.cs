/*
 * Keeps one connection to the game server and turns what arrives on it into callbacks and events,
 * all handled in Unity's Update. Connect replaces the socket. Each Update then sends the login
 * once that socket is open, drains its received frames into Dispatch and, after the socket reports
 * closed, runs OnClosed. Send numbers each request with a cid and parks its callback in pending
 * until Dispatch matches the reply; OnClosed and Connect fail whatever is still parked. A callback
 * or handler may call Connect or Send mid-dispatch, so Update checks that the socket it is reading
 * is still the current one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game server's socket. Each request goes out as a SocketMsg with a cid of its own and a body
/// holding its arguments by name; the reply comes back under the same cmd and cid as
/// {"ok": bool, "error": key}, and the request's callback gets ok on the main thread, after the
/// pushes sent before it (a request's state changes come first as ON_UPDATE_DATA). When a request
/// fails and its callback does not return true, the server's error key is shown. Pushes carry no
/// cid; the room's go on to RoomClient.
/// </summary>
public class WebSocketClient : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it holds the most recently awoken component and is null before any Awake
    /// has run.
    /// </summary>
    public static WebSocketClient instance { get; private set; }

    /// <summary>
    /// Every event is raised from Update, through Dispatch or OnClosed, so handlers run on the main
    /// thread; an event with no subscribers is skipped.
    /// </summary>
    public event Action onConnect;
    public event Action onConnectClosed;
    /// <summary>
    /// Gets the closing socket's close code. It is raised at most once per close: for a socket that
    /// never logged in and is not being retried, or for a logged-in online game whose close ends
    /// the session.
    /// </summary>
    public event Action<ushort> onConnectFailed;
    public event Action<MsgData> onUpdateData;
    public event Action<IDictionary<string, object>> onCharge;
    public event Action<IDictionary<string, object>> onCheckIn;
    public event Action onRoomResult;
    /// <summary>
    /// Raised with the pushed hasExtra and hasForce values, in that order.
    /// </summary>
    public event Action<int, int> onGetExtraBonusAvailiable;
    public event Action onMatchingInfo;
    public event Action onMatchingLeave;
    public event Action onUnlist;
    /// <summary>
    /// Raised with the pushed sender id, name and message, in that order.
    /// </summary>
    public event Action<int, string, string> onRoomChat;
    public event Action onBindAccount;
    public event Action onLoadAccount;
    public event Action onGVGFightStart;
    public event Action onGVGFightOver;
    public event Action onRewardList;
    public event Action onSeasonOver;

    // A round trip past this shows the red end of the ping scale.
    const long SLOW_PING_MS = 500;
    // Closes after which the player does not come back on its own: kicked by another login, a
    // cheat (the client's own close), banned, verify failed, maintenance.
    static readonly ushort[] FINAL_CLOSES = { 4002, 4003, 4004, 4005, 4008 };

    /// <summary>
    /// The body of every reply; only ok and error are read.
    /// </summary>
    class Reply
    {
        public bool ok;
        public string error;
    }

    /// <summary>
    /// The current socket. Connect replaces it and OnClosed sets it to null. Update compares its
    /// local copy against this field, so a replaced socket is never read again.
    /// </summary>
    MyWebSocket socket;
    /// <summary>
    /// Kept so Reconnect can log in the same way the first Connect did.
    /// </summary>
    bool createUser;
    /// <summary>
    /// Reset by Connect, so Login is sent exactly once per socket, on the first Update that sees it
    /// open.
    /// </summary>
    bool loginSent;
    /// <summary>
    /// Set only by the login reply. It separates an open socket from an accepted session in
    /// IsConnected and in OnClosed's wasConnected.
    /// </summary>
    bool loggedIn;
    /// <summary>
    /// Carried across retries. A retry that closes before its login gets through still counts as
    /// reconnecting, so the retrying goes on.
    /// </summary>
    bool reconnecting;
    /// <summary>
    /// The last cid handed out. Send keeps it in 1..65535, leaving 0 for pushes.
    /// </summary>
    ushort lastCid;
    /// <summary>
    /// Maps each unanswered cid to its callback. A null callback is stored for requests sent
    /// without one, so their replies are still matched and a failure still alerts.
    /// </summary>
    readonly Dictionary<ushort, Func<bool, bool>> pending = new Dictionary<ushort, Func<bool, bool>>();

    /// <summary>
    /// An open socket is not enough; the server must also have accepted the login.
    /// </summary>
    public bool IsConnected
    {
        get { return loggedIn && socket != null && socket.isOpen; }
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Opens the socket to url (ws://host:port/). Once it is open the player logs in with the account
    /// or the device of AccountData, a new player being made when createUser is set; onConnect
    /// follows the accepted login, onConnectFailed(close code) a refused one or no connection.
    /// </summary>
    public void Connect(string url, bool createUser)
    {
        // The old socket will never be polled again, because Update only reads the current one.
        // Its OnClosed never runs, so its unanswered requests are failed here instead, and neither
        // onConnectClosed nor onConnectFailed fires for it.
        if (socket != null)
        {
            socket.Close(MyWebSocket.MyCloseStatusCode.NORMAL);
            FailPending();
        }
        this.createUser = createUser;
        loginSent = false;
        loggedIn = false;
        // Update notices when this socket opens and sends the login then. A malformed url throws
        // from the Uri constructor before the old state is replaced.
        socket = new MyWebSocket(new Uri(url));
    }

    public void Disconnect(MyWebSocket.MyCloseStatusCode code = MyWebSocket.MyCloseStatusCode.NORMAL)
    {
        // Only starts the close. The close is handled by OnClosed, from the next Update that sees
        // the socket closed.
        if (socket != null)
            socket.Close(code);
    }

    /// <summary>
    /// "host:port" of the game server, the key of its entry in the server list.
    /// </summary>
    public string GetServerHost()
    {
        // A url with host h and port 9000 gives "h:9000". The result is empty after a close, since
        // OnClosed clears the socket.
        return socket == null ? string.Empty : string.Format("{0}:{1}", socket.uri.Host, socket.uri.Port);
    }

    public bool IsPingSlow()
    {
        // False whenever no session is up. Otherwise the ping recorded for this host must exceed
        // 500 ms; exactly 500 is not slow.
        return IsConnected && PingCenter.instance.GetPing(socket.uri.Host) > SLOW_PING_MS;
    }

    void Update()
    {
        // Copied locally because a handler run from Dispatch may call Connect and swap the field
        // mid-loop.
        var ws = socket;
        if (ws == null)
            return;
        // Read before the frames are taken: the socket closes only after its last frame is queued.
        bool closed = ws.isClosed;
        // The login goes out before any frame is read, so the login is the first request on every
        // socket.
        if (!loginSent && ws.isOpen)
        {
            loginSent = true;
            Login();
        }
        byte[] frame;
        // Drains every queued frame this Update, but stops as soon as a handler has replaced the
        // socket, leaving the old socket's remaining frames unread.
        while (ws == socket && ws.TryReceive(out frame))
            Dispatch(SocketMsg.Unpack(frame));
        // Because closed was read before the drain, a close that arrives during the drain waits
        // one more Update, and the frames queued before it are dispatched first.
        if (closed && ws == socket)
            OnClosed(ws);
    }

    void OnApplicationQuit()
    {
        // A normal close on quit; the close is only started, and OnClosed runs only if another
        // Update follows.
        Disconnect();
    }

    void Login()
    {
        var bs = BuildSettings.instance;
        // Arguments go by name as the anonymous object's members; createUser is sent under its own
        // name.
        Send(SocketCmd.LOGIN, new
        {
            account = AccountData.Account,
            session = AccountData.Session,
            device = AccountData.UDID,
            createUser,
            version = bs.BundleVersion,
            channel = bs.Channel,
        }, ok =>
        {
            // A login that is refused leaves loggedIn false. The close that follows is then
            // treated as a failed connection, not a lost session.
            loggedIn = ok;
            if (ok && onConnect != null)
                onConnect();
            // A refused login is told by the close code that follows it.
            return true;
        });
    }

    /// <summary>
    /// Runs once per socket, for the current one only, after its last frames have been dispatched.
    /// </summary>
    void OnClosed(MyWebSocket ws)
    {
        // Cleared first, so Send calls made from the failed callbacks or events below fail at once
        // instead of queuing on a dead socket.
        socket = null;
        // Captured before the reset; every branch below depends on whether this socket had logged
        // in.
        bool wasConnected = loggedIn;
        loggedIn = false;
        // Fails each unanswered request with false. No alert is shown, because FailPending ignores
        // what the callbacks return.
        FailPending();
        Alert.Init(ws.closeCode);
        // In a battle a lost connection is made again to the same server, a second after each
        // close, until a login gets through; onConnect then rejoins the room.
        reconnecting = (wasConnected || reconnecting) && RoomData.isOnlineGame && Array.IndexOf(FINAL_CLOSES, ws.closeCode) < 0;
        // For a logged-in online game closed with 1006, this is true: a retry starts a second
        // later, and onConnectClosed still fires below. The same game closed with 4002 is not
        // retried: onConnectFailed(4002) fires, then onConnectClosed.
        if (reconnecting)
            StartCoroutine(Reconnect(ws.uri));
        // A close that ends the session in a battle ends the battle too, as a lost server does.
        else if (wasConnected && RoomData.isOnlineGame && onConnectFailed != null)
            onConnectFailed(ws.closeCode);
        // A lost session raises onConnectClosed, whether or not a retry follows. A socket that
        // never logged in raises onConnectFailed only when no retry follows.
        if (wasConnected)
        {
            if (onConnectClosed != null)
                onConnectClosed();
        }
        else if (!reconnecting)
        {
            // A socket that never opened at all also raises the connect time-out notification,
            // before onConnectFailed.
            if (!ws.wasOpened)
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.WEBSOCKET_CONNECT_TIME_OUT);
            if (onConnectFailed != null)
                onConnectFailed(ws.closeCode);
        }
    }

    /// <summary>
    /// A coroutine on this component, so it stops if the component's GameObject is disabled or
    /// destroyed during the wait.
    /// </summary>
    IEnumerator Reconnect(Uri uri)
    {
        yield return new WaitForSeconds(1f);
        // Reuses the previous socket's url and createUser. If the new socket also closes without a
        // login, OnClosed sees reconnecting still set and schedules another try.
        Connect(uri.ToString(), createUser);
    }

    // Requests left without a reply fail quietly when the connection ends.
    void FailPending()
    {
        // Copied and cleared before any callback runs. A callback that sends a new request then
        // adds to an empty map, leaving the enumeration untouched, and that new request is not
        // failed here.
        var callbacks = new List<Func<bool, bool>>(pending.Values);
        pending.Clear();
        foreach (var callback in callbacks)
        {
            if (callback != null)
                callback(false);
        }
    }

    void Send(SocketCmd cmd, object data, Func<bool, bool> callback)
    {
        // Checks only that the socket is open, not logged in, because Login itself is sent through
        // here.
        if (socket == null || !socket.isOpen)
        {
            // Runs synchronously, before Send returns; its return value is ignored, so no alert
            // appears.
            if (callback != null)
                callback(false);
            return;
        }
        do
        {
            // Steps 0 to 1, 1 to 2, 65534 to 65535 and 65535 to 1, so 0 is never produced. The
            // loop skips any cid still waiting for a reply.
            lastCid = (ushort)(lastCid % ushort.MaxValue + 1);
        } while (pending.ContainsKey(lastCid));
        // Stored before sending, so the reply finds its callback whenever it is dispatched.
        pending[lastCid] = callback;
        socket.Send(new SocketMsg(cmd, data, lastCid).Serialize());
    }

    /// <summary>
    /// Sends a message that gets no reply (the battle room's).
    /// </summary>
    public void Post(SocketCmd cmd, object data)
    {
        // Unlike Send, this parks nothing in pending and checks only for a null socket, not an
        // open one.
        if (socket != null)
            socket.Send(new SocketMsg(cmd, data).Serialize());
    }

    void Dispatch(SocketMsg msg)
    {
        // A nonzero cid marks a reply to a Send.
        if (msg.cid != 0)
        {
            Func<bool, bool> callback;
            // A reply whose cid is no longer pending is dropped. This covers requests already
            // failed by FailPending.
            if (!pending.TryGetValue(msg.cid, out callback))
                return;
            // Removed before the callback runs, so the callback can send again, and the freed cid
            // can be handed out again.
            pending.Remove(msg.cid);
            var reply = msg.Deserialize<Reply>();
            // On success the callback's return value is ignored.
            if (reply.ok)
            {
                if (callback != null)
                    callback(true);
            }
            else if (callback == null || !callback(false))
            {
                // Reached when the reply failed and either no callback was given or the callback
                // returned false.
                Alert.InitFromServer(reply.error);
            }
            return;
        }

        // Replies were handled above, so from here every message is a push.
        switch (msg.cmd)
        {
            case SocketCmd.ON_UPDATE_DATA:
                if (onUpdateData != null)
                    onUpdateData(msg.Deserialize<MsgData>());
                break;
            case SocketCmd.ON_CHARGE:
                if (onCharge != null)
                    onCharge(msg.Deserialize<IDictionary<string, object>>());
                break;
            case SocketCmd.ON_CHECK_IN:
                if (onCheckIn != null)
                    onCheckIn(msg.Deserialize<IDictionary<string, object>>());
                break;
            case SocketCmd.ON_ROOM_RESULT:
                // Set before onRoomResult is raised, so handlers see the result as already
                // arrived.
                RoomClient.instance.hasResult = true;
                Raise(onRoomResult);
                break;
            case SocketCmd.ON_EXTRA_BONUS_AVAILABLE:
                // Deserialized even with no subscriber. Both keys must be present, because the
                // dictionary indexer throws on a missing key.
                var bonus = msg.Deserialize<Dictionary<string, int>>();
                if (onGetExtraBonusAvailiable != null)
                    onGetExtraBonusAvailiable(bonus["hasExtra"], bonus["hasForce"]);
                break;
            case SocketCmd.ON_MATCHING_INFO:
                Raise(onMatchingInfo);
                break;
            case SocketCmd.ON_MATCHING_LEAVE:
                Raise(onMatchingLeave);
                break;
            case SocketCmd.ON_UNLIST:
                Raise(onUnlist);
                break;
            case SocketCmd.ON_ROOM_CHAT:
                var chat = msg.Deserialize<Dictionary<string, object>>();
                if (onRoomChat != null)
                    onRoomChat(Convert.ToInt32(chat["id"]), Convert.ToString(chat["name"]), Convert.ToString(chat["msg"]));
                break;
            case SocketCmd.ON_BIND_ACCOUNT:
                Raise(onBindAccount);
                break;
            case SocketCmd.ON_LOAD_ACCOUNT:
                Raise(onLoadAccount);
                break;
            case SocketCmd.ON_GVG_FIGHT_START:
                Raise(onGVGFightStart);
                break;
            case SocketCmd.ON_GVG_FIGHT_OVER:
                Raise(onGVGFightOver);
                break;
            case SocketCmd.ON_REWARD_LIST:
                Raise(onRewardList);
                break;
            case SocketCmd.ON_SEASON_OVER:
                // The lobby claims the season's bonus (SeasonBonus) when it sees this.
                Singleton<ServerData>.Instance.isSeasonOver = true;
                Raise(onSeasonOver);
                break;
            case SocketCmd.ON_NOTICE:
                // {type: a NoticeWin.NoticeType name, id: the sender, name, ...}, all strings.
                var notice = msg.Deserialize<Dictionary<string, string>>();
                // Enum.Parse takes the name case-sensitively and throws on a name that is not a
                // member.
                NoticeWin.Show((NoticeWin.NoticeType)Enum.Parse(typeof(NoticeWin.NoticeType), notice["type"]), notice);
                break;
            case SocketCmd.ON_FRIEND_CHAT:
                // {friend: who the chat is with, chat: ChatInfo}, sent to both sides.
                var friendChat = msg.Deserialize<Dictionary<string, object>>();
                // The friend id picks the conversation on both sides; the chat object is converted
                // separately from the outer dictionary.
                Singleton<ChatRecorder>.Instance.AddChatRecord(Convert.ToInt32(friendChat["friend"]), DataParser.ToObject<ChatInfo>(friendChat["chat"]));
                break;
            case SocketCmd.ON_PLAYBACK:
                // {id, record}: the frames of a record asked with Playback, before its reply.
                GamePlayback.instance.recordData = msg.Deserialize<Dictionary<string, object>>();
                break;
            default:
                // Any push not matched above, including the room's, is handed to RoomClient.
                RoomClient.instance.Receive(msg);
                break;
        }
    }

    static void Raise(Action action)
    {
        if (action != null)
            action();
    }

    //--------------------------------------------------------------------------
    // account and safety code

    public void BindAccount(string account, string session, Func<bool, bool> callback)
    {
        // Like every wrapper below, it only packs the arguments by name and passes the callback to
        // Send, which fails it at once if the socket is not open.
        Send(SocketCmd.BIND_ACCOUNT, new { account, session }, callback);
    }

    public void BindPhone(string phone, string password, string verifyCode, Func<bool, bool> callback)
    {
        Send(SocketCmd.BIND_PHONE, new { phone, password, verifyCode }, callback);
    }

    public void ModifyEmail(string email, string password, string verifyCode, Func<bool, bool> callback)
    {
        Send(SocketCmd.MODIFY_EMAIL, new { email, password, verifyCode }, callback);
    }

    public void ModifyAccount(string session, Func<bool, bool> callback)
    {
        Send(SocketCmd.MODIFY_ACCOUNT, new { session }, callback);
    }

    public void OpenSafetyCode(string safetyCode, string verifyCode, Func<bool, bool> callback)
    {
        Send(SocketCmd.OPEN_SAFETY_CODE, new { safetyCode, verifyCode }, callback);
    }

    public void PassSafetyCode(string safetyCode, Func<bool, bool> callback)
    {
        Send(SocketCmd.PASS_SAFETY_CODE, new { safetyCode }, callback);
    }

    //--------------------------------------------------------------------------
    // profile, titles, leaderboards, live battles, records

    public void SetName(string name, Func<bool, bool> callback)
    {
        Send(SocketCmd.SET_NAME, new { name }, callback);
    }

    public void PlayerInfo(int id, Func<bool, bool> callback)
    {
        Send(SocketCmd.PLAYER_INFO, new { id }, callback);
    }

    public void ChangeTitle(int title, Func<bool, bool> callback)
    {
        Send(SocketCmd.CHANGE_TITLE, new { title }, callback);
    }

    public void GetTitle(int id, Func<bool, bool> callback)
    {
        Send(SocketCmd.GET_TITLE, new { id }, callback);
    }

    public void RequestRankingList(RankType type, Func<bool, bool> callback)
    {
        Send(SocketCmd.REQUEST_RANKING_LIST, new { type }, callback);
    }

    public void SeasonBonus()
    {
        // Sent with no callback, so a failed reply shows the server's error through
        // Alert.InitFromServer.
        Send(SocketCmd.SEASON_BONUS, null, null);
    }

    public void LiveOpen(bool open, Func<bool, bool> callback)
    {
        Send(SocketCmd.LIVE_OPEN, new { open }, callback);
    }

    public void FanFollow(int id)
    {
        // No callback is given, so only a failure is visible, as the server's error alert.
        Send(SocketCmd.FAN_FOLLOW, new { id }, null);
    }

    public void FanUnfollow(int id)
    {
        Send(SocketCmd.FAN_UNFOLLOW, new { id }, null);
    }

    public void Watch(string room, int id, Func<bool, bool> callback)
    {
        // The room that follows is watched looking at this player (DFE.liveMode).
        Singleton<RoomData>.Instance.look_target_id = id;
        Send(SocketCmd.WATCH, new { room, id }, callback);
    }

    public void Record(Func<bool, bool> callback)
    {
        Send(SocketCmd.RECORD, null, callback);
    }

    public void Playback(int id, Func<bool, bool> callback)
    {
        Send(SocketCmd.PLAYBACK, new { id }, callback);
    }

    //--------------------------------------------------------------------------
    // matches, rooms, chests, results

    /// <summary>
    /// Asks for a match; once taken, the match window shows the wait (HUD.OnEnlist, 4 players for
    /// 2v2, else 2).
    /// </summary>
    public void Enlist(GameMode mode, Func<bool, bool> callback = null)
    {
        // The wrapped callback returns the caller's result, or false when there is none. With no
        // callback, a refused enlist therefore shows the server's error.
        Send(SocketCmd.ENLIST, new { mode }, ok =>
        {
            if (ok)
                HUD.instance.OnEnlist(mode == GameMode.MODE_2V2 ? 4 : 2);
            return callback != null && callback(ok);
        });
    }

    public void Unlist(Func<bool, bool> callback)
    {
        Send(SocketCmd.UNLIST, null, callback);
    }

    public void AutoTest(GameMode mode)
    {
        Send(SocketCmd.AUTO_TEST, new { mode }, null);
    }

    public void JoinRoom(string room, Func<bool, bool> callback = null)
    {
        Send(SocketCmd.JOIN_ROOM, new { room }, callback);
    }

    public void RoomLeave(Func<bool, bool> callback)
    {
        Send(SocketCmd.ROOM_LEAVE, null, callback);
    }

    public void LevelFinish(int level, Func<bool, bool> callback)
    {
        Send(SocketCmd.LEVEL_FINISH, new { level }, callback);
    }

    public void CreatePrivateMatch(int mode, Func<bool, bool> callback)
    {
        Send(SocketCmd.CREATE_PRIVATE_MATCH, new { mode }, callback);
    }

    public void JoinPrivateMatch(string room, Func<bool, bool> callback)
    {
        Send(SocketCmd.JOIN_PRIVATE_MATCH, new { room }, callback);
    }

    public void LeavePrivateMatch(Func<bool, bool> callback)
    {
        Send(SocketCmd.LEAVE_PRIVATE_MATCH, null, callback);
    }

    public void PrivateMatchList(Func<bool, bool> callback)
    {
        Send(SocketCmd.PRIVATE_MATCH_LIST, null, callback);
    }

    public void PrivateChooseSide(int side)
    {
        Send(SocketCmd.PRIVATE_CHOOSE_SIDE, new { side }, null);
    }

    public void UpdateMatchingState(int state, Func<bool, bool> callback)
    {
        Send(SocketCmd.UPDATE_MATCHING_STATE, new { state }, callback);
    }

    public void UpdateMatchingReady(bool ready, Func<bool, bool> callback)
    {
        Send(SocketCmd.UPDATE_MATCHING_READY, new { ready }, callback);
    }

    public void UpdateMatchingPublic(bool pub, Func<bool, bool> callback)
    {
        Send(SocketCmd.UPDATE_MATCHING_PUBLIC, new { pub }, callback);
    }

    public void UpdateMatchingMaxIncome(bool maxIncome, Func<bool, bool> callback)
    {
        Send(SocketCmd.UPDATE_MATCHING_MAX_INCOME, new { maxIncome }, callback);
    }

    public void UpdateMatchingArena(int arena, Func<bool, bool> callback)
    {
        Send(SocketCmd.UPDATE_MATCHING_ARENA, new { arena }, callback);
    }

    public void UpdateMatchingKick(int index, Func<bool, bool> callback)
    {
        Send(SocketCmd.UPDATE_MATCHING_KICK, new { index }, callback);
    }

    public void UpdateMatchingAIAdd(Func<bool, bool> callback)
    {
        Send(SocketCmd.UPDATE_MATCHING_AI_ADD, null, callback);
    }

    public void MatchInvite(int id, string room)
    {
        Send(SocketCmd.MATCH_INVITE, new { id, room }, null);
    }

    public void Challenge(int challenge, Func<bool, bool> callback)
    {
        Send(SocketCmd.CHALLENGE, new { challenge }, callback);
    }

    public void ChallengeAccept(int id, int challenge, Func<bool, bool> callback)
    {
        Send(SocketCmd.CHALLENGE_ACCEPT, new { id, challenge }, callback);
    }

    public void TeamRequest(int id)
    {
        Send(SocketCmd.TEAM_REQUEST, new { id }, null);
    }

    public void TeamAccept(int id, Func<bool, bool> callback)
    {
        Send(SocketCmd.TEAM_ACCEPT, new { id }, callback);
    }

    public void TeamDecline(int id)
    {
        Send(SocketCmd.TEAM_DECLINE, new { id }, null);
    }

    public void TeamChallenge(int id, int challenge)
    {
        Send(SocketCmd.TEAM_CHALLENGE, new { id, challenge }, null);
    }

    public void UnlockChest(int index, Func<bool, bool> callback)
    {
        Send(SocketCmd.UNLOCK_CHEST, new { index }, callback);
    }

    public void OpenChestByCrystal(int index, Func<bool, bool> callback)
    {
        Send(SocketCmd.OPEN_CHEST_BY_CRYSTAL, new { index }, callback);
    }

    public void HasExtraBonus(Func<bool, bool> callback)
    {
        Send(SocketCmd.HAS_EXTRA_BONUS, null, callback);
    }

    public void GetExtraBonus(int type, int forceAds, Func<bool, bool> callback)
    {
        Send(SocketCmd.GET_EXTRA_BONUS, new { type, forceAds }, callback);
    }

    public void SendGift(ItemID item, Func<bool, bool> callback = null)
    {
        Send(SocketCmd.SEND_GIFT, new { item }, callback);
    }

    //--------------------------------------------------------------------------
    // shop and items

    public void Purchase(int product, string currency, Func<bool, bool> callback)
    {
        Send(SocketCmd.PURCHASE, new { product, currency }, callback);
    }

    public void UseItem(string id, string param, int num, Func<bool, bool> callback)
    {
        Send(SocketCmd.USE_ITEM, new { id, param, num }, callback);
    }

    public void SaleItem(string id, int num, Func<bool, bool> callback)
    {
        Send(SocketCmd.SALE_ITEM, new { id, num }, callback);
    }

    public void RedPacket(string id, Func<bool, bool> callback)
    {
        Send(SocketCmd.RED_PACKET, new { id }, callback);
    }

    public void EquipDecompose(string id, Func<bool, bool> callback)
    {
        // A single id is wrapped in a list, so the server always receives ids as a list.
        EquipDecompose(new List<string> { id }, callback);
    }

    public void EquipDecompose(List<string> ids, Func<bool, bool> callback)
    {
        Send(SocketCmd.EQUIP_DECOMPOSE, new { ids }, callback);
    }

    public void Speaker(string msg, Func<bool, bool> callback)
    {
        Send(SocketCmd.SPEAKER, new { msg }, callback);
    }

    //--------------------------------------------------------------------------
    // troops and heroes

    public void ChooseTroop(int troop, int index, Func<bool, bool> callback)
    {
        Send(SocketCmd.CHOOSE_TROOP, new { troop, index }, callback);
    }

    public void HeroLevelUp(int hero, Func<bool, bool> callback)
    {
        Send(SocketCmd.HERO_LEVEL_UP, new { hero }, callback);
    }

    public void Trial(int hero, Func<bool, bool> callback)
    {
        Send(SocketCmd.TRIAL, new { hero }, callback);
    }

    public void CompoundHero(int hero, bool useGeneral, Func<bool, bool> callback)
    {
        Send(SocketCmd.COMPOUND_HERO, new { hero, useGeneral }, callback);
    }

    public void HeroSkillUpgrade(int hero, bool useGeneral, Func<bool, bool> callback)
    {
        Send(SocketCmd.HERO_SKILL_UPGRADE, new { hero, useGeneral }, callback);
    }

    public void UnlockFormation(int index, Func<bool, bool> callback)
    {
        Send(SocketCmd.UNLOCK_FORMATION, new { index }, callback);
    }

    public void RenameFormation(int index, string name, Func<bool, bool> callback)
    {
        Send(SocketCmd.RENAME_FORMATION, new { index, name }, callback);
    }

    public void EquipSet(int hero, Dictionary<string, string> equip, Func<bool, bool> callback)
    {
        Send(SocketCmd.EQUIP_SET, new { hero, equip }, callback);
    }

    public void EquipUpgrade(string id, Func<bool, bool> callback)
    {
        Send(SocketCmd.EQUIP_UPGRADE, new { id }, callback);
    }

    public void EquipPos(int hero, string pos, Func<bool, bool> callback)
    {
        Send(SocketCmd.EQUIP_POS, new { hero, pos }, callback);
    }

    public void Explore(int id, int hero, Func<bool, bool> callback)
    {
        Send(SocketCmd.EXPLORE, new { id, hero }, callback);
    }

    public void GlyphsSwap(int page, int from, int to, Func<bool, bool> callback)
    {
        Send(SocketCmd.GLYPHS_SWAP, new { page, from, to }, callback);
    }

    public void GlyphsExplore(int id, bool free, Func<bool, bool> callback)
    {
        Send(SocketCmd.GLYPHS_EXPLORE, new { id, free }, callback);
    }

    public void GlyphsSeat(int index, Func<bool, bool> callback)
    {
        Send(SocketCmd.GLYPHS_SEAT, new { index }, callback);
    }

    public void SelectHalo(int id, Func<bool, bool> callback)
    {
        Send(SocketCmd.SELECT_HALO, new { id }, callback);
    }

    public void EnergyHalo(int id, int num, Func<bool, bool> callback)
    {
        Send(SocketCmd.ENERGY_HALO, new { id, num }, callback);
    }

    public void RepairHalo(int id, int value, Func<bool, bool> callback)
    {
        Send(SocketCmd.REPAIR_HALO, new { id, value }, callback);
    }

    //--------------------------------------------------------------------------
    // friends, clans, guild war, mentors

    public void FriendRequest(string target, string type, Func<bool, bool> callback)
    {
        Send(SocketCmd.FRIEND_REQUEST, new { target, type }, callback);
    }

    public void FriendAccept(int id)
    {
        // A fire-and-forget request: a failed reply still shows the server's error, since no
        // callback can suppress it.
        Send(SocketCmd.FRIEND_ACCEPT, new { id }, null);
    }

    public void FriendDecline(int id)
    {
        Send(SocketCmd.FRIEND_DECLINE, new { id }, null);
    }

    public void FriendRemove(int id, Func<bool, bool> callback)
    {
        Send(SocketCmd.FRIEND_REMOVE, new { id }, callback);
    }

    public void FriendChat(int id, string msg, Func<bool, bool> callback)
    {
        Send(SocketCmd.FRIEND_CHAT, new { id, msg }, callback);
    }

    public void GuildCreate(string name, Func<bool, bool> callback)
    {
        Send(SocketCmd.GUILD_CREATE, new { name }, callback);
    }

    public void GuildJoin(int id, Func<bool, bool> callback)
    {
        Send(SocketCmd.GUILD_JOIN, new { id }, callback);
    }

    public void GuildLeave()
    {
        // No callback and no arguments; a failure is shown only as the server's error alert.
        Send(SocketCmd.GUILD_LEAVE, null, null);
    }

    public void GuildChat(string msg, Func<bool, bool> callback)
    {
        Send(SocketCmd.GUILD_CHAT, new { msg }, callback);
    }

    public void GuildNotice(string notice, Func<bool, bool> callback)
    {
        Send(SocketCmd.GUILD_NOTICE, new { notice }, callback);
    }

    public void GuildJoinLimit(int limit)
    {
        Send(SocketCmd.GUILD_JOIN_LIMIT, new { limit }, null);
    }

    public void GuildLevelup(Func<bool, bool> callback)
    {
        Send(SocketCmd.GUILD_LEVELUP, null, callback);
    }

    public void GuildRename(string name, Func<bool, bool> callback)
    {
        Send(SocketCmd.GUILD_RENAME, new { name }, callback);
    }

    public void GuildSkill(int id, Func<bool, bool> callback)
    {
        Send(SocketCmd.GUILD_SKILL, new { id }, callback);
    }

    public void GuildSignet(bool buy, int price, Func<bool, bool> callback)
    {
        Send(SocketCmd.GUILD_SIGNET, new { buy, price }, callback);
    }

    public void GuildDonateRequest(int chip, Func<bool, bool> callback)
    {
        Send(SocketCmd.GUILD_DONATE_REQUEST, new { chip }, callback);
    }

    public void GuildDonate(int id, int num, Func<bool, bool> callback)
    {
        Send(SocketCmd.GUILD_DONATE, new { id, num }, callback);
    }

    public void GuildRedpacket(int id, Func<bool, bool> callback)
    {
        Send(SocketCmd.GUILD_REDPACKET, new { id }, callback);
    }

    public void GuildRefreshData(List<string> keys, Func<bool, bool> callback)
    {
        // The list is serialized as one keys argument; an empty list is sent as it is.
        Send(SocketCmd.GUILD_REFRESH_DATA, new { keys }, callback);
    }

    public void GuildShare(int record, Func<bool, bool> callback)
    {
        Send(SocketCmd.GUILD_SHARE, new { record }, callback);
    }

    public void GuildMatchList(bool refresh, Func<bool, bool> callback)
    {
        Send(SocketCmd.GUILD_MATCH_LIST, new { refresh }, callback);
    }

    public void GuildMatchStart(Func<bool, bool> callback)
    {
        Send(SocketCmd.GUILD_MATCH_START, null, callback);
    }

    public void GuildMatchAccept()
    {
        // No callback, so a failed reply shows the server's error.
        Send(SocketCmd.GUILD_MATCH_ACCEPT, null, null);
    }

    public void GuildFightStart(int guild, Func<bool, bool> callback)
    {
        Send(SocketCmd.GUILD_FIGHT_START, new { guild }, callback);
    }

    public void GuildFightResult(int index, string record, Func<bool, bool> callback)
    {
        Send(SocketCmd.GUILD_FIGHT_RESULT, new { index, record }, callback);
    }

    public void GuildSetBattleSlot(int id, int slot, Func<bool, bool> callback)
    {
        Send(SocketCmd.GUILD_SET_BATTLE_SLOT, new { id, slot }, callback);
    }

    public void GuildSetFormation(int hero, int glyphsPage, string formation, Func<bool, bool> callback)
    {
        Send(SocketCmd.GUILD_SET_FORMATION, new { hero, glyphsPage, formation }, callback);
    }

    public void MentorApprentice(int id, Func<bool, bool> callback)
    {
        Send(SocketCmd.MENTOR_APPRENTICE, new { id }, callback);
    }

    public void MentorApprenticeAccept(int id, Func<bool, bool> callback)
    {
        Send(SocketCmd.MENTOR_APPRENTICE_ACCEPT, new { id }, callback);
    }

    public void MentorAway(Func<bool, bool> callback)
    {
        Send(SocketCmd.MENTOR_AWAY, null, callback);
    }

    public void MentorKick(int id, Func<bool, bool> callback)
    {
        Send(SocketCmd.MENTOR_KICK, new { id }, callback);
    }

    public void MentorTask(Func<bool, bool> callback)
    {
        Send(SocketCmd.MENTOR_TASK, null, callback);
    }

    //--------------------------------------------------------------------------
    // activities, check-in, tasks, share

    public void CheckIn(int index, Func<bool, bool> callback)
    {
        // Like the other wrappers, it makes no check of its own: whether the request succeeds is
        // decided by the server and reported through the callback.
        Send(SocketCmd.CHECK_IN, new { index }, callback);
    }

    public void CheckinTask(string id, Func<bool, bool> callback)
    {
        Send(SocketCmd.CHECKIN_TASK, new { id }, callback);
    }

    public void DailyChipRefresh(Func<bool, bool> callback)
    {
        Send(SocketCmd.DAILY_CHIP_REFRESH, null, callback);
    }

    public void DailyBonus(string id, Func<bool, bool> callback)
    {
        Send(SocketCmd.DAILY_BONUS, new { id }, callback);
    }

    public void AchieveBonus(string id, string key, Func<bool, bool> callback)
    {
        Send(SocketCmd.ACHIEVE_BONUS, new { id, key }, callback);
    }

    public void Activity(int type, string key, int value, Func<bool, bool> callback)
    {
        Send(SocketCmd.ACTIVITY, new { type, key, value }, callback);
    }

    public void GetSnatch(Func<bool, bool> callback)
    {
        Send(SocketCmd.GET_SNATCH, null, callback);
    }

    public void PaySnatch(int id, int num, Func<bool, bool> callback)
    {
        Send(SocketCmd.PAY_SNATCH, new { id, num }, callback);
    }

    public void GainShareReward(Func<bool, bool> callback)
    {
        // Sent with no arguments. On failure the callback decides, through its return value,
        // whether the server's error alert is shown.
        Send(SocketCmd.GAIN_SHARE_REWARD, null, callback);
    }
}
