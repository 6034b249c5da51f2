/// <summary>
/// Match kinds a player can enlist for (WebSocketClient.Enlist).
/// </summary>
public enum GameMode
{
    MODE_1V1 = 1,
    MODE_2V2 = 2,
    MODE_HALLOWEEN = 3
}
