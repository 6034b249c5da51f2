/*
 * A tabbed activity popup whose five tabs appear only when their activity applies, with a title
 * that follows the selected tab. GetTabById and OnClickTab map tab ids 0–4 to the same
 * localization keys.
 */
using UnityEngine;

public class ActivityWin : TabPageBase
{
    public UILabel lbl_title;
    
    protected override int RefreshTabButtonVisibility()
    {
        tab_group.spr_tab_array[3].gameObject.SetActive (Grid.GetActivityByType (18) != null);//充值返利
        tab_group.spr_tab_array[1].gameObject.SetActive (PlayerData.Instance.HasCheckinTask ());//签到任务
        tab_group.spr_tab_array[0].gameObject.SetActive (PlayerData.Instance.HasLevelTask ());//等级专属任务
        tab_group.spr_tab_array[2].gameObject.SetActive (ActivityAlipayTab.HasAlipayActivity ());//支付宝活动        
        
	    // The wishing-well tab needs a wish record, a type-19 activity and fewer than 7 entries in
	    // its bonus list.
	    tab_group.spr_tab_array[4].gameObject.SetActive (
		    PlayerData.Instance.wishActivity != null &&
		    Grid.GetActivityByType (19) != null &&
		    PlayerData.Instance.wishActivity.bonus.Count < 7);//许愿池
        
		return -1;
        
    }

    /// <summary>
    /// Calls OnClickTab directly so the title updates right away.
    /// </summary>
    public void SetInitTab(int tabID)
    {
        tab_group.SetDefaultValue(tabID);
        OnClickTab(tabID);
    }
    
    protected override string GetTabById(int tabID)
    {

	    if (tabID == 1) {
		    return "sign-in-task";
	    }
        
	    if (tabID == 0) {
		    return "user-level-task";
	    }
        
 
	    if (tabID == 2) {
		    return "explore-equipment";
	    }
        
	    if (tabID == 3) {
		    return "activity-charge";
	    }
        
	    if (tabID == 4) {
		    return "wishing-well";
	    }

	    // Ids outside 0–4 get an empty key, and OnClickTab leaves the title unchanged for them.
	    return string.Empty;
    }
    
	protected override void OnClickTab(int tabID)
	{
		base.OnClickTab (tabID);
	    if (tabID == 1) {
		    lbl_title.text = Localization.Get("sign-in-task");
	    }
	    if (tabID == 0)
	    {
		    lbl_title.text = Localization.Get("user-level-task");
	    }
	    if (tabID == 2)
	    {
		    lbl_title.text = Localization.Get("explore-equipment");
	    }
	    if (tabID == 3)
	    {
		    lbl_title.text = Localization.Get("activity-charge");
	    }
	    if (tabID == 4)
	    {
		    lbl_title.text = Localization.Get("wishing-well");
	    }
    }
}
