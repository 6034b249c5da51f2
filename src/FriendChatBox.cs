using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The chat history with the selected friend: own and friend's bubbles top to bottom, with a time
/// line before a message that comes five minutes or more after the one before it. What is typed
/// into the friends panel's chat input goes to the friend shown.
/// </summary>
public class FriendChatBox : MonoBehaviour
{
    const float GAP = 10f;
    const double TIME_LINE_MINUTES = 5;

    public FriendChatMessage self_message;
    public FriendChatMessage other_message;
    public FriendTextMessage time_message;
    public UIScrollView scrollview;

    ListContainer<FriendChatMessage> self_container;
    ListContainer<FriendChatMessage> other_container;
    ListContainer<FriendTextMessage> time_container;
    int friendId;

    void Awake()
    {
        self_container = new ListContainer<FriendChatMessage>(self_message, true, null, true);
        other_container = new ListContainer<FriendChatMessage>(other_message, true, null, true);
        time_container = new ListContainer<FriendTextMessage>(time_message, true, null, true);
        FriendList list = GetComponentInParent<FriendList>();
        if (list != null)
            EventDelegate.Add(list.chat_input.onSubmit, Send);
    }

    // The chat comes back from the server (ON_FRIEND_CHAT) and is shown then.
    void Send()
    {
        UIInput input = UIInput.current;
        string msg = input.value.Trim();
        input.value = string.Empty;
        if (msg.Length > 0 && Singleton<PlayerData>.Instance.GetFriendInfo(friendId) != null)
            WebSocketClient.instance.FriendChat(friendId, msg, null);
    }

    public void Initial(int playerID)
    {
        friendId = playerID;
        self_container.Reset();
        other_container.Reset();
        time_container.Reset();

        List<ChatInfo> chats;
        Singleton<PlayerData>.Instance.privateChat.TryGetValue(playerID, out chats);
        float posy = 0f;
        DateTime lastTime = DateTime.MinValue;
        if (chats != null)
        {
            foreach (ChatInfo chat in chats)
            {
                DateTime time = chat.dateTime;
                if ((time - lastTime).TotalMinutes >= TIME_LINE_MINUTES)
                    posy = Place(time_container, time.ToString("yyyy-MM-dd HH:mm"), posy);
                lastTime = time;
                posy = Place(chat.p == Singleton<PlayerData>.Instance.id ? self_container : other_container, chat, posy);
            }
        }
        self_container.UnifyRest();
        other_container.UnifyRest();
        time_container.UnifyRest();
        scrollview.ResetPosition();

        // The history is read now.
        ServerPlayer friend = Singleton<PlayerData>.Instance.GetFriendInfo(playerID);
        if (friend != null)
            friend.hasMsg = false;
    }

    // Lays the next entry out at posy, keeping its template's x; gives the y below it.
    float Place<T>(ListContainer<T> container, object data, float posy) where T : FriendMessageBase
    {
        T entry = container.GetObject();
        container.MoveNext();
        float height = entry.Initial(data);
        entry.transform.localPosition = new Vector3(entry.transform.localPosition.x, posy, 0f);
        return posy - height - GAP;
    }
}
