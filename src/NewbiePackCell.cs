/*
 * Sends the player to the shop's charge tab from a newbie pack cell, after showing the pack's
 * rewards, which are taken from the activity of type 2.
 */
using UnityEngine;

public class NewbiePackCell : MonoBehaviour
{
	public UIButton purchase_btn;

	public RewardCom goods;

	private void Awake()
	{
		purchase_btn.onClick.Add(new EventDelegate((EventDelegate.Callback)OnClickPurchase));
	}

	public void Initial()
	{
		ActivityInfo activityByType = Grid.GetActivityByType(2);
		goods.SetReward(activityByType.value1);
	}

	private void OnClickPurchase()
	{
		SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
		// Closes the current root popup before opening ShopWin on the charge tab.
		MyPage.RootPopDown(string.Empty);
		ShopTabPage component = MyPage.RootPopUp("ShopWin").GetComponent<ShopTabPage>();
		component.SetCurTab(ShopTabPage.TabID.CHARGE);
	}
}
