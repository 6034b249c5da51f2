/// <summary>
/// The live battles that the live tabs show are the ones the server last sent (ServerData.lives).
/// Reset drops them, so that a player who signs in after another sees none of the other's.
/// </summary>
public class LiveFetcher
{
    public void Reset()
    {
        var server = Singleton<ServerData>.Instance;
        server.lives = null;
        server.sec_lives = null;
    }
}
