using UnityEngine;

/// <summary>
/// The level task tab of the activity window: the level-up bonuses not taken yet, taken ones left
/// out; rebuilt when the activity data changes while it is shown.
/// </summary>
public class LevelTaskWin : TabSubviewBase
{
    public LevelTaskCell cell;
    public UIScrollView scrollview;
    public UIGrid grid;

    private ListContainer<LevelTaskCell> cell_container;

    void Awake()
    {
        cell_container = new ListContainer<LevelTaskCell>(cell, true);
    }

    void OnEnable()
    {
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ACTIVITY, OnActivity);
    }

    public override void Refresh()
    {
        cell_container.Reset();
        ActivityInfo info = Grid.GetActivityByType(15);
        var taken = Singleton<PlayerData>.Instance.activity.ContainsKey(info.id)
            ? DataParser.ToObject<System.Collections.Generic.Dictionary<string, object>>(Singleton<PlayerData>.Instance.activity[info.id])
            : new System.Collections.Generic.Dictionary<string, object>();
        foreach (LevelTaskConfig task in Grid.GetAllLevelTaskConfig())
        {
            if (taken.ContainsKey(task.id))
                continue;
            LevelTaskCell c = cell_container.GetObject();
            cell_container.MoveNext();
            c.Initial(task);
        }
        cell_container.UnifyRest();
        grid.Reposition();
        scrollview.ResetPosition();
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ACTIVITY, OnActivity);
    }

    void OnActivity(Notification no)
    {
        Refresh();
    }
}
