using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps each private chat on the device (PlayerPrefs, as JSON), by player and friend, so the
/// history is there again after a restart. Only the last MAX_RECORD messages are kept.
/// </summary>
public class ChatRecorder : Singleton<ChatRecorder>
{
    private const int MAX_RECORD = 50;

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

    public void AddChatRecord(int selfId, int friendId, ChatInfo info)
    {
        List<ChatInfo> record = GetChatRecord(selfId, friendId) ?? new List<ChatInfo>();
        record.Add(info);
        if (record.Count > MAX_RECORD)
            record.RemoveRange(0, record.Count - MAX_RECORD);
        PlayerPrefs.SetString(Key(selfId, friendId), record.ObjectToJson());
    }
}
