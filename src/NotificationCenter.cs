using System;
using System.Collections.Generic;

/// <summary>
/// Passes events between screens by NotificationID. Reached through Singleton&lt;NotificationCenter&gt;.
/// </summary>
public class NotificationCenter : Singleton<NotificationCenter>
{
    private Dictionary<NotificationID, List<Action<Notification>>> _listeners = new Dictionary<NotificationID, List<Action<Notification>>>();

    /// <summary>
    /// A listener added twice is called twice and must be removed twice.
    /// </summary>
    public void AddListener(NotificationID id, Action<Notification> listener)
    {
        List<Action<Notification>> list;
        if (!_listeners.TryGetValue(id, out list))
        {
            list = new List<Action<Notification>>();
            _listeners[id] = list;
        }
        list.Add(listener);
    }

    public void RemoveListener(NotificationID id, Action<Notification> listener)
    {
        List<Action<Notification>> list;
        if (_listeners.TryGetValue(id, out list))
            list.Remove(listener);
    }

    /// <summary>
    /// Removes every listener of id.
    /// </summary>
    public void RemoveListener(NotificationID id)
    {
        _listeners.Remove(id);
    }

    /// <summary>
    /// Calls the listeners of id, in the order they were added, with one notification holding infos;
    /// the notification goes back to its pool afterwards. Listeners added or removed meanwhile take
    /// effect from the next Notify.
    /// </summary>
    public void Notify(NotificationID id, params object[] infos)
    {
        List<Action<Notification>> list;
        if (!_listeners.TryGetValue(id, out list) || list.Count == 0)
            return;
        Notification notification = Notification.CreateNotification(id, infos);
        foreach (Action<Notification> listener in list.ToArray())
            listener(notification);
        notification.Release();
    }
}
