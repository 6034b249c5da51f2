using System;
using UnityEngine;
using Newtonsoft.Json.Linq;

/// <summary>
/// The battle room's channel on the game socket. The room's pushes come here from WebSocketClient:
/// the join (the room's whole state), then the frames, which RoomData queues for DFE.FixedUpdate;
/// the skills inside the frames are raised by RoomData. What the player does in the room goes out
/// without a reply.
/// </summary>
public class RoomClient : MonoBehaviour
{
    public static RoomClient instance { get; private set; }

    public event Action onJoinRoom;
    // Raised after onJoinRoom, once the game has been started from the room's state.
    public event Action onJoinRoomSecPart;
    public event Action<MsgData> onUpdateData;

    public event Action<int> onRoomSkill
    {
        add { Singleton<RoomData>.Instance.onRoomSkill += value; }
        remove { Singleton<RoomData>.Instance.onRoomSkill -= value; }
    }

    public event Action<int, int[], int[], float[]> onRoomSkillEntity
    {
        add { Singleton<RoomData>.Instance.onRoomSkillEntity += value; }
        remove { Singleton<RoomData>.Instance.onRoomSkillEntity -= value; }
    }

    // Set when the server has sent the room's result; DFE clears it once it has shown it.
    public bool hasResult;

    // The room master reports the heroes' hp this often (seconds), and each death at once.
    const float SYNC_INTERVAL = 0.5f;
    float syncTime;

    void Awake()
    {
        instance = this;
    }

    // The online battle: the room spawns the troops and keeps each player's money; the master's
    // game decides the fights and reports deaths and heroes' hp, which the room hands on to the
    // others; the player's troop choice goes to the room.
    void Start()
    {
        RoomData.onGameDeltaInfo += OnGameDeltaInfo;
        RoomData.onGameTime += OnGameTime;
        DFE.instance.onTroopDie += OnTroopDie;
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.CHOOSE_TROOP, OnChooseTroop);
    }

    void OnDestroy()
    {
        RoomData.onGameDeltaInfo -= OnGameDeltaInfo;
        RoomData.onGameTime -= OnGameTime;
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.CHOOSE_TROOP, OnChooseTroop);
    }

    void OnGameTime(float roundTime)
    {
        DFE.instance.CorrectGameTime(roundTime);
    }

    void OnTroopDie(int netId)
    {
        if (IsSyncing(true))
            Sync(new[] { netId });
    }

    void OnChooseTroop(Notification no)
    {
        if (IsSyncing(false))
            WebSocketClient.instance.Post(SocketCmd.TROOP_SELECT, new { troop = (int)no.GetInfo(0) });
    }

    void Update()
    {
        if (!IsSyncing(true))
            return;
        syncTime -= Time.unscaledDeltaTime;
        if (syncTime <= 0f)
            Sync(new int[0]);
    }

    // An online battle this player plays in (as the master when master is set).
    static bool IsSyncing(bool master)
    {
        return DFE.instance.gameRunning && RoomData.isOnlineGame && RoomData.isRoomPlayer && !GamePlayback.IsPlayback()
            && (!master || RoomData.isRoomMaster);
    }

    void Sync(int[] dead)
    {
        syncTime = SYNC_INTERVAL;
        var hp = new System.Collections.Generic.Dictionary<string, int>();
        foreach (var pair in DFE.instance.playerSyncDataDic)
        {
            if (pair.Value.boss != null)
                hp[pair.Key.ToString()] = Mathf.RoundToInt(pair.Value.hp * 10000f);
        }
        WebSocketClient.instance.Post(SocketCmd.ROOM_SYNC, new { dead, hp });
    }

    // New troops enter on every side's game, once (a game back from a lost connection has the
    // troops of the catch-up already); the deaths that the master reported (or the room
    // decided: a hero given up, the time limit) happen on the games where the troop still lives.
    void OnGameDeltaInfo(dfList<ServerTroop>[] lists, System.Collections.Generic.Dictionary<int, ServerRoomGamer> gamers)
    {
        for (int i = 0; i < lists[0].Count; i++)
        {
            ServerTroop t = lists[0][i];
            PlayerSyncData player = DFE.instance.GetPlayerSyncDataByPos(t.seat + 1);
            if (player == null || OnField(t.uid) != null)
                continue;
            Troop troop = DFE.instance.CreateUnit(player, t.uid, t.troopId, EnetityInfo.IsHero(t.troopId) ? player.heroLv : 1);
            if (troop != null && t.manual)
            {
                troop.x = t.x;
                troop.y = t.y;
            }
        }
        for (int i = 0; i < lists[1].Count; i++)
        {
            Troop troop = OnField(lists[1][i].uid);
            if (troop != null && troop.isAlive)
                troop.die(-1);
        }
    }

    static Troop OnField(int uid)
    {
        return DFE.instance.teamA.Find(x => x.netId == uid) ?? DFE.instance.teamB.Find(x => x.netId == uid);
    }

    /// <summary>
    /// Enters the room: its state (null when RoomData already holds it, as in a playback) goes to
    /// the data first, then the game starts and JOIN_ROOM is told (a tutorial waits for it).
    /// </summary>
    public void OnJoinRoom(MsgData data)
    {
        if (data != null && onUpdateData != null)
            onUpdateData(data);
        if (onJoinRoom != null)
            onJoinRoom();
        if (onJoinRoomSecPart != null)
            onJoinRoomSecPart();
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.JOIN_ROOM);
    }

    public void Receive(SocketMsg msg)
    {
        switch (msg.cmd)
        {
            case SocketCmd.ON_JOIN_ROOM:
                OnJoinRoom(msg.Deserialize<MsgData>());
                break;
            case SocketCmd.ON_ROOM_FRAME:
                if (onUpdateData != null)
                    onUpdateData(msg.Deserialize<MsgData>());
                break;
            case SocketCmd.ON_ROOM_SKILL_ENTITY:
                Singleton<RoomData>.Instance.OnRoomSkillEntiry(msg.Deserialize<JToken>());
                break;
            default:
                Debug.LogWarning("RoomClient: no handler for " + msg.cmd);
                break;
        }
    }

    public void RoomChat(int channel, string msg)
    {
        WebSocketClient.instance.Post(SocketCmd.ROOM_CHAT, new { channel, msg });
    }

    public void TroopSkillTrigger(int troop)
    {
        WebSocketClient.instance.Post(SocketCmd.TROOP_SKILL_TRIGGER, new { troop });
    }

    // Casts the player's hero skill; the room sends the cast back to every player in its frames.
    public void HeroSkillTrigger()
    {
        WebSocketClient.instance.Post(SocketCmd.HERO_SKILL_TRIGGER, null);
    }

    public void TroopSkillSwitch(int troop, bool active)
    {
        WebSocketClient.instance.Post(SocketCmd.TROOP_SKILL_SWITCH, new { troop, active });
    }

    // targets is null when the summon has no target.
    public void SyncSkillEntity(int id, int[] targets)
    {
        WebSocketClient.instance.Post(SocketCmd.SYNC_SKILL_ENTITY, new { id, targets });
    }

    public void Like(int id)
    {
        WebSocketClient.instance.Post(SocketCmd.LIKE, new { id });
    }

    // Hands the room's master role on, so that the room goes on while this player is paused.
    public void ChangeMaster()
    {
        WebSocketClient.instance.Post(SocketCmd.CHANGE_MASTER, null);
    }
}
