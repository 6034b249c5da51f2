/*
 * Shows the account-binding cell on entry only when third-party sign-on is off and the account is
 * not yet bound; otherwise it hides the cell.
 */
using UnityEngine;
public class BindAccountCom : CustomUIComBase {
    public ActivityCell bind_account_cell;
    public override void OnEnter()
    {
        if(!BuildSettings.instance.IsThirdPartySignOn && !AccountData.IsBinded)
        {
            bind_account_cell.gameObject.SetActive(true);
            bind_account_cell.Initial(ActivityCell.TopButtonType.TopAccount);
        }
        else
        {
            bind_account_cell.gameObject.SetActive(false);
        }
    }
}
