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

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Enters the room: its state (null when RoomData already holds it, as in a playback) goes to
    /// the data first, then the game starts.
    /// </summary>
    public void OnJoinRoom(MsgData data)
    {
        if (data != null && onUpdateData != null)
            onUpdateData(data);
        if (onJoinRoom != null)
            onJoinRoom();
        if (onJoinRoomSecPart != null)
            onJoinRoomSecPart();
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
