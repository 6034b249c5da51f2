using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// One binary WebSocket connection to the game server. It connects and reads on background tasks;
/// whole frames wait in a queue until the main thread takes them, and after the last frame
/// isClosed turns true with the close code.
/// </summary>
public class MyWebSocket
{
    public enum MyCloseStatusCode : ushort
    {
        NORMAL = 1000,
        // No close frame: the server could not be reached or the connection was lost.
        ABNORMAL = 1006,
        ERROR_KICK_BY_LOGIN = 4002,
        ERROR_PLAYER_CHEAT = 4003,
        ERROR_ACCOUNT_BAN = 4004,
        ERROR_ACCOUNT_VERIFY_FAILED = 4005,
        ERROR_PING_TOO_FAST = 4006,
        ERROR_RECONNECT = 4007,
        ERROR_SERVER_MAINTAIN = 4008,
    }

    const int CONNECT_TIMEOUT_MS = 10000;

    readonly ClientWebSocket socket = new ClientWebSocket();
    readonly ConcurrentQueue<byte[]> received = new ConcurrentQueue<byte[]>();
    readonly object sendLock = new object();
    Task sending = Task.CompletedTask;

    volatile bool _isOpen;
    volatile bool _isClosed;
    public bool isOpen { get { return _isOpen; } }
    public bool isClosed { get { return _isClosed; } }
    public bool wasOpened { get; private set; }
    public ushort closeCode { get; private set; }
    public Uri uri { get; private set; }

    public MyWebSocket(Uri uri)
    {
        this.uri = uri;
        Task.Run(Run);
    }

    async Task Run()
    {
        closeCode = (ushort)MyCloseStatusCode.ABNORMAL;
        try
        {
            using (var timeout = new CancellationTokenSource(CONNECT_TIMEOUT_MS))
            {
                await socket.ConnectAsync(uri, timeout.Token);
            }
            wasOpened = true;
            _isOpen = true;

            var buffer = new byte[8192];
            var frame = new MemoryStream();
            while (true)
            {
                WebSocketReceiveResult result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    closeCode = (ushort)(socket.CloseStatus ?? WebSocketCloseStatus.Empty);
                    // The server's close is answered after the frames already given.
                    await Enqueue(() => socket.State == WebSocketState.CloseReceived
                        ? socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None)
                        : Task.CompletedTask);
                    break;
                }
                frame.Write(buffer, 0, result.Count);
                if (result.EndOfMessage)
                {
                    received.Enqueue(frame.ToArray());
                    frame.SetLength(0);
                }
            }
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogWarning("MyWebSocket " + uri + ": " + e.Message);
        }
        finally
        {
            _isOpen = false;
            _isClosed = true;
        }
    }

    public bool TryReceive(out byte[] frame)
    {
        return received.TryDequeue(out frame);
    }

    /// <summary>
    /// Frames go out one after another in the order they are given.
    /// </summary>
    public void Send(byte[] frame)
    {
        Enqueue(() => socket.State == WebSocketState.Open
            ? socket.SendAsync(new ArraySegment<byte>(frame), WebSocketMessageType.Binary, true, CancellationToken.None)
            : Task.CompletedTask);
    }

    /// <summary>
    /// Sends the close frame with the code after the frames already given; the server's answer
    /// ends the read loop.
    /// </summary>
    public void Close(MyCloseStatusCode code)
    {
        Enqueue(() => socket.State == WebSocketState.Open
            ? socket.CloseOutputAsync((WebSocketCloseStatus)code, code.ToString(), CancellationToken.None)
            : Task.CompletedTask);
    }

    // One send at a time: each waits for the one before it, failed or not.
    Task Enqueue(Func<Task> send)
    {
        lock (sendLock)
            return sending = sending.ContinueWith(_ => send()).Unwrap();
    }
}
