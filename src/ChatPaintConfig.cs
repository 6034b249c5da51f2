/*
 * Builds a lazy cache of chat colours keyed by id from the chatpaintconfig table, rebuilt after
 * that table changes.
 */
using System.Collections.Generic;

/// <summary>The chat colours of chatpaintconfig, by id.</summary>
public class ChatPaintConfig : Singleton<ChatPaintConfig>
{
    private Dictionary<int, ChatPaintProperty> _chatPaintDic;

    public static void OnConfigUpdated(string key)
    {
        if (key == "chatpaintconfig")
        {
            // Clearing the cache makes the next read rebuild it from the new table text.
            Instance._chatPaintDic = null;
        }
    }

    public Dictionary<int, ChatPaintProperty> chatPaintDic
    {
        get
        {
            if (_chatPaintDic == null)
            {
                _chatPaintDic = new Dictionary<int, ChatPaintProperty>();
                foreach (ChatPaintProperty p in CSV.ToClassArray<ChatPaintProperty>(Singleton<ConfigManager>.Instance.GetConfig("chatpaintconfig")))
                {
                    // With duplicate ids, the later row wins.
                    _chatPaintDic[p.id] = p;
                }
            }
            return _chatPaintDic;
        }
    }
}
