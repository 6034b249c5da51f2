// Part of the stand-in for the game's servers (stubs/GameServer): see README.md.
using System;
using System.IO;
using System.Net;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

/// <summary>
/// One game socket connection. Each frame is a SocketMsg; a request runs its handler
/// (Handlers.table) under the server's lock and, when it came with a cid, is answered under the
/// same cmd and cid with {"ok": bool, "error": key}. Pushes (no cid) and replies leave in the
/// order they are made, so the ON_UPDATE_DATA that a handler pushes reaches the client before the
/// reply.
/// </summary>
class Session
{
    readonly WebSocket socket;
    readonly object sendLock = new object();
    Task sending = Task.CompletedTask;
    // Set by a handler to end the connection with this code after its reply.
    MyWebSocket.MyCloseStatusCode closeAfterReply;

    public Player player;

    Session(WebSocket socket)
    {
        this.socket = socket;
    }

    public static async Task Run(HttpListenerContext context)
    {
        HttpListenerWebSocketContext ws = await context.AcceptWebSocketAsync(null);
        await new Session(ws.WebSocket).Read();
    }

    async Task Read()
    {
        var buffer = new byte[8192];
        var frame = new MemoryStream();
        try
        {
            while (true)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    // The client's close (or its answer to ours) is echoed with its code.
                    Enqueue(() => socket.State == WebSocketState.CloseReceived
                        ? socket.CloseOutputAsync(result.CloseStatus ?? WebSocketCloseStatus.NormalClosure, result.CloseStatusDescription, CancellationToken.None)
                        : Task.CompletedTask);
                    await sending;
                    Console.WriteLine("[socket] player {0} closed: {1}", player != null ? player.id : 0, result.CloseStatus);
                    break;
                }
                frame.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    byte[] bytes = frame.ToArray();
                    frame.SetLength(0);
                    lock (Program.sync)
                        Receive(bytes);
                }
            }
        }
        catch (Exception e)
        {
            Console.WriteLine("[socket] player {0} lost: {1}", player != null ? player.id : 0, e.Message);
        }
        lock (Program.sync)
        {
            if (player != null && player.session == this)
                player.session = null;
        }
    }

    void Receive(byte[] bytes)
    {
        SocketMsg msg = SocketMsg.Unpack(bytes);
        JObject args = msg.Deserialize<JToken>() as JObject ?? new JObject();
        string error;
        Handler handler;
        if (msg.cmd != SocketCmd.LOGIN && player == null)
            error = "account-verify-failed";
        else if (!Handlers.table.TryGetValue(msg.cmd, out handler))
            error = "not-supported";
        else
        {
            try
            {
                error = handler(this, args);
            }
            catch (Exception e)
            {
                Console.WriteLine("[socket] {0} failed: {1}", msg.cmd, e);
                error = "network-error";
            }
        }
        if (error != null)
            Console.WriteLine("[socket] player {0}: {1} refused: {2}", player != null ? player.id : 0, msg.cmd, error);
        if (msg.cid != 0)
            Send(new SocketMsg(msg.cmd, new JObject { ["ok"] = error == null, ["error"] = error }, msg.cid));
        if (closeAfterReply != 0)
            Close(closeAfterReply);
    }

    /// <summary>
    /// For a handler that refuses a request and ends the connection with code after the reply.
    /// </summary>
    public string Refuse(MyWebSocket.MyCloseStatusCode code, string error)
    {
        closeAfterReply = code;
        return error;
    }

    public void Push(SocketCmd cmd, object data)
    {
        Send(new SocketMsg(cmd, data));
    }

    /// <summary>
    /// Pushes a MsgData: keys playerData, configData, serverData, guildData, accountData,
    /// otherPlayer, matchingData, roomData.
    /// </summary>
    public void Update(JObject msgData)
    {
        Push(SocketCmd.ON_UPDATE_DATA, msgData);
    }

    /// <summary>
    /// Sets one key of the player's state and pushes it.
    /// </summary>
    public void UpdatePlayer(string key, JToken value)
    {
        player.data[key] = value;
        Update(new JObject { ["playerData"] = new JObject { [key] = value.DeepClone() } });
    }

    public void Close(MyWebSocket.MyCloseStatusCode code)
    {
        Enqueue(() => socket.State == WebSocketState.Open
            ? socket.CloseOutputAsync((WebSocketCloseStatus)code, code.ToString(), CancellationToken.None)
            : Task.CompletedTask);
    }

    void Send(SocketMsg msg)
    {
        byte[] bytes = msg.Serialize();
        Enqueue(() => socket.State == WebSocketState.Open
            ? socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Binary, true, CancellationToken.None)
            : Task.CompletedTask);
    }

    void Enqueue(Func<Task> send)
    {
        lock (sendLock)
            sending = sending.ContinueWith(_ => send()).Unwrap();
    }
}
