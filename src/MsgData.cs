using System.Collections.Generic;

/// <summary>
/// The server's update envelope (the body of an update message). Each part is null when the
/// message does not change it; DataCenter hands each one to its model.
/// </summary>
public class MsgData
{
    public Dictionary<string, object> playerData;
    // Config tables by name, each the text of one table.
    public Dictionary<string, object> configData;
    public Dictionary<string, object> serverData;
    public Dictionary<string, object> guildData;
    public Dictionary<string, object> accountData;
    public Dictionary<string, object> otherPlayer;
    public Dictionary<string, object> matchingData;
    public Dictionary<string, object> roomData;
}
