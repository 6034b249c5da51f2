using UnityEngine;

/// <summary>
/// The red dot of a lobby button: shown while what its type stands for waits for the player. It is
/// checked again whenever the player data changes.
/// </summary>
public class RedPoint : MonoBehaviour
{
    public enum PointType
    {
        None,
        AllFreeBonus,   // the daily check-in is open
        LobbyActivity,  // a level task or a check-in task is open
        LobbyTask,      // a daily task is done and not yet claimed
    }

    public UISprite spr_point;

    PointType _type = PointType.None;

    public PointType type
    {
        get { return _type; }
        set
        {
            _type = value;
            Refresh();
        }
    }

    void OnEnable()
    {
        Singleton<PlayerData>.Instance.onChange += Refresh;
        Refresh();
    }

    void OnDisable()
    {
        Singleton<PlayerData>.Instance.onChange -= Refresh;
    }

    void Refresh()
    {
        spr_point.gameObject.SetActive(IsShown());
    }

    bool IsShown()
    {
        PlayerData player = Singleton<PlayerData>.Instance;
        switch (_type)
        {
            case PointType.AllFreeBonus:
                return PlayerData.CanCheckIn;
            case PointType.LobbyActivity:
                return (Grid.GetActivityByType(15) != null && player.HasLevelTask())
                    || (Grid.GetActivityByType(ActivityType.CHECK_IN_TASK) != null && player.HasCheckinTask());
            case PointType.LobbyTask:
                // Nothing is known before the first player data arrives.
                if (player.dailyTask == null || player.dailyTask.data == null)
                    return false;
                foreach (DailyTaskConfig task in Grid.GetAllDailyTask())
                {
                    if (task.isMember || task.isMemberFirst || !player.dailyTask.data.ContainsKey(task.id))
                        continue;
                    int[] data = player.dailyTask.data[task.id];
                    // data is [progress, finished], as DailyTaskCell reads it.
                    if (data[1] == 0 && data[0] >= int.Parse(task.condition))
                        return true;
                }
                return false;
        }
        return false;
    }
}
