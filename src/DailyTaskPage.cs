using UnityEngine;

/// <summary>
/// The task popup of the lobby: the daily tasks and the achievements, one tab each.
/// </summary>
public class DailyTaskPage : TabPageBase
{
    /// <summary>Tab ids, which index tab_views.</summary>
    public enum TabID
    {
        DAILY,
        ACHIEVEMENT,
    }

    public UILabel lbl_title;

    protected override int RefreshTabButtonVisibility()
    {
        return (int)TabID.DAILY;
    }

    protected override string GetTabById(int tabID)
    {
        return ((TabID)tabID).ToString();
    }

    protected override void OnClickTab(int tabID)
    {
        base.OnClickTab(tabID);
        if (tabID == (int)TabID.DAILY)
            lbl_title.text = Localization.Get("daily-task");
        else if (tabID == (int)TabID.ACHIEVEMENT)
            lbl_title.text = Localization.Get("achievement");
    }
}
