/*
 * Shows a translation invitation link, blanked on Chinese builds, that opens through
 * MobileNative.ShowApp when clicked.
 */
using UnityEngine;

public class LanguagePopup : MonoBehaviour {

	private UILabel lblInvite;

	private const string INVITE_URL = "https://discord.gg/INVITE_CODE";

	private void Start()
	{
		if(lblInvite != null) return;

		lblInvite = transform.Find ("lbl_invite").GetComponent<UILabel>();

		UIEventListener.Get (lblInvite.gameObject).onClick = OnClickURL;
	}

	void OnEnable()
	{
		// OnEnable can run before Start, so Start is called here to bind the label; its guard
		// stops the click handler from being bound twice.
		if (lblInvite == null) 
			Start ();

		if (BuildSettings.instance.IsChinese) 
		{
			lblInvite.text = string.Empty;
		}
		else 
		{
			lblInvite.text = string.Format("{0} => [u]{1}[/u]", Localization.Get("traslate-invitation"), INVITE_URL);
		}
	}

	private void OnClickURL(GameObject gameObject)
	{
		// Empty text, as on Chinese builds, makes the click do nothing.
		if (string.IsNullOrEmpty (lblInvite.text))
			return;
		
		MobileNative.ShowApp(INVITE_URL);
	}
}
