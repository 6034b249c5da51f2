using UnityEngine;

/// <summary>
/// The player's status popup: tabs for the status, the titles, the battle records and the account
/// settings.
/// </summary>
public class PlayerInfoWin : TabPageBase
{
    /// <summary>Tab ids, which index tab_views.</summary>
    public enum TabType
    {
        STATUS,
        TITLE,
        RECORD,
        SETTING,
    }

    public UILabel lbl_title;

    protected override int RefreshTabButtonVisibility()
    {
        // Someone else's status has no account settings.
        tab_group.spr_tab_array[(int)TabType.SETTING].gameObject.SetActive(!StatusWin.isOther);
        return (int)TabType.STATUS;
    }

    public void SetInitTab(int tabID)
    {
        tab_group.SetDefaultValue(tabID);
        OnClickTab(tabID);
    }

    protected override string GetTabById(int tabID)
    {
        return ((TabType)tabID).ToString();
    }

    protected override void OnClickTab(int tabID)
    {
        base.OnClickTab(tabID);
        if (tabID >= 0)
            lbl_title.text = Localization.Get("player-info-" + ((TabType)tabID).ToString().ToLower());
    }
}
