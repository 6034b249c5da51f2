using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps each private chat on the device (PlayerPrefs, as JSON), by player and friend, so the
/// history is there again after a restart.
/// </summary>
public class ChatRecorder : Singleton<ChatRecorder>
{
    private static string Key(int selfId, int friendId)
    {
        return string.Format("chat_record_{0}_{1}", selfId, friendId);
    }

    /// <summary>
    /// The stored chat of selfId with friendId, oldest first, or null when there is none.
    /// </summary>
    public List<ChatInfo> GetChatRecord(int selfId, int friendId)
    {
        string json = PlayerPrefs.GetString(Key(selfId, friendId), null);
        return string.IsNullOrEmpty(json) ? null : json.DeserializeObject<List<ChatInfo>>();
    }

    /// <summary>
    /// A chat with friendId, sent or received: added to the player's private chats and stored. A
    /// friend's message stays unread (hasMsg) unless his chat is the one on screen.
    /// </summary>
    public void AddChatRecord(int friendId, ChatInfo chat)
    {
        PlayerData data = Singleton<PlayerData>.Instance;
        List<ChatInfo> chats;
        if (!data.privateChat.TryGetValue(friendId, out chats))
            data.privateChat[friendId] = chats = new List<ChatInfo>();
        chats.Add(chat);
        PlayerPrefs.SetString(Key(data.id, friendId), chats.ObjectToJson());
        PlayerPrefs.Save();

        ServerPlayer friend = data.GetFriendInfo(friendId);
        if (friend != null && chat.p != data.id)
            friend.hasMsg = true;
        FriendList list = FriendList.instance;
        if (list != null && list.IsOpen() && list.selectPlayer == friendId)
            list.chatBox.Initial(friendId);
    }
}
