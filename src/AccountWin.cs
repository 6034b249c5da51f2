/*
 * Shows the account panel, with rows for phone, email, password and safety code stacked down from
 * the phone widget's starting height. Awake wires the four buttons and records that height.
 * Refresh reads AccountData and PlayerData, picks which rows show and in what order, and places
 * each visible row 85 units below the last. The click handlers open bind, modify or alert windows
 * and either pass Refresh as OnBind or call it on success, so the rows are rebuilt after a change.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

public class AccountWin : TabSubviewBase
{
	public UILabel notice_txt;
	public UILabel phone_txt;
	public UILabel email_txt;
	public UILabel safety_txt;
	public UILabel phone_title_txt;
	public UILabel email_title_txt;

	public UIButton phone_btn;
	public UIButton email_btn;
	public UIButton password_btn;
	public UIButton safety_btn;

	public UIWidget phone_widget;
	public UIWidget email_widget;
	public UIWidget password_widget;
	public UIWidget safety_widget;

	public UILabel phone_btn_txt;
	public UILabel email_btn_txt;
	public UILabel safety_btn_txt;
    
	/// <summary>
	/// Starting y of the first row, read once in Awake before Refresh moves phone_widget. Refresh
	/// restarts its running offset from this value, so repeated refreshes don't drift.
	/// </summary>
	float base_offsetY;

	// Use this for initialization
	void Awake ()
	{
		phone_btn.onClick.Add (new EventDelegate (OnClickPhone));
		email_btn.onClick.Add (new EventDelegate (OnClickEmail));
		password_btn.onClick.Add (new EventDelegate (OnClickPassword));
		safety_btn.onClick.Add (new EventDelegate (OnClickSafeCode));

		base_offsetY = phone_widget.transform.localPosition.y;
	}

	public override void Refresh ()
	{
		bool isBindEmail = !string.IsNullOrEmpty (Singleton<AccountData>.Instance.email);
		bool isBindPhone = !string.IsNullOrEmpty (Singleton<AccountData>.Instance.phone);
		bool isBindAccount = isBindEmail || isBindPhone;

		float offestY = base_offsetY;
		float offestX = phone_widget.transform.localPosition.x;

		if (isBindAccount) {
			notice_txt.gameObject.SetActive (false);
		} else {
			notice_txt.gameObject.SetActive (true);
		}

		// Row order is bound phone, then bound email, then password if anything is bound, then
		// unbound phone and email. When nothing is bound, password is listed here instead and then
		// hidden. safe_code always comes last, so with only email bound the order is email,
		// password, phone, safe_code.
		List<string> datas = new List<string> ();
		bool hasPhone = false;
		bool hasEmail = false;
		if (isBindPhone) {
			datas.Add ("phone");
			hasPhone = true;
		}
		if (isBindEmail) {
			datas.Add ("email");
			hasEmail = true;
		}

		if (isBindAccount) {
			datas.Add ("password");
		}

		if (!hasPhone) {
			datas.Add ("phone");
		}
		if (!hasEmail) {
			datas.Add ("email");
		}

		if (!isBindAccount) {
			datas.Add ("password");
		}

		datas.Add ("safe_code");
		// Each placed row takes offestY and lowers it by 85. With only email bound, email sits at
		// base, password at base-85 and phone at base-170 in a Chinese build, with safety at
		// base-255. In other builds phone is hidden without taking a slot, so safety sits at
		// base-170.
		for (int i = 0; i < datas.Count; i++) {
			string type = datas [i];
			if (type.Equals ("phone")) {
				if (isBindPhone) {
					phone_widget.gameObject.SetActive (true);
					phone_txt.text = MyUtils.HidePhoneString (Singleton<AccountData>.Instance.phone);
                    
					phone_btn.gameObject.SetActive (false);
					phone_widget.transform.localPosition = new Vector3 (offestX, offestY, 0f);

					// A bound phone row hides its button; the narrow width and position match the
					// other bound rows.
					phone_btn.GetComponent <UISprite> ().width = 136;
					phone_btn.transform.localPosition = new Vector3 (228f, -25f, 0f);
                    
					phone_title_txt.gameObject.SetActive (true);
					phone_txt.gameObject.SetActive (true);
					offestY -= 85;
				} else {
					// An unbound phone row appears only in Chinese builds; otherwise it is hidden
					// and takes no space.
					if (BuildSettings.instance.IsChinese) {
						phone_widget.gameObject.SetActive (true);
						phone_btn.gameObject.SetActive (true);

						phone_txt.text = string.Empty;
						phone_txt.gameObject.SetActive (false);
						phone_btn_txt.text = Localization.Get ("activity-phone");
                    
						phone_widget.transform.localPosition = new Vector3 (offestX, offestY, 0f);
						// Unbound rows use the wide 440 button at x 76 instead of the narrow 136
						// one at x 228 beside a value.
						phone_btn.GetComponent <UISprite> ().width = 440;
						phone_btn.transform.localPosition = new Vector3 (76f, -25f, 0f);
                    
						phone_title_txt.gameObject.SetActive (true);
						offestY -= 85;
					} else {
						phone_widget.gameObject.SetActive (false);
					}
				}
			} else if (type.Equals ("email")) {
				if (isBindEmail) {
					email_txt.text = MyUtils.HideEmailString (Singleton<AccountData>.Instance.email);
					email_btn_txt.text = Localization.Get ("btn-modify");
					email_btn.GetComponent <UISprite> ().width = 136;
					email_btn.transform.localPosition = new Vector3 (228f, -25f, 0f);

					// A bound email gets its modify button only when a phone is also bound.
					email_btn.gameObject.SetActive (isBindPhone);
					email_title_txt.gameObject.SetActive (true);
					email_txt.gameObject.SetActive (true);
				} else {
					email_txt.text = string.Empty;
					email_txt.gameObject.SetActive (false);
                    
					email_btn_txt.text = Localization.Get ("bind-email");
					email_btn.GetComponent <UISprite> ().width = 440;
					email_btn.transform.localPosition = new Vector3 (76f, -25f, 0f);
                    
					email_btn.gameObject.SetActive (true);
					email_title_txt.gameObject.SetActive (true);
				}
                
				// The email row takes a slot whether bound or not; its widget's active state isn't
				// set here.
				email_widget.transform.localPosition = new Vector3 (offestX, offestY, 0f);
				offestY -= 85;
			} else if (type.Equals ("password")) {
				if (isBindAccount) {
					password_widget.gameObject.SetActive (true);
					password_widget.transform.localPosition = new Vector3 (offestX, offestY, 0f);
					offestY -= 85;
				} else {
					password_widget.gameObject.SetActive (false);
				}
			} else if (type.Equals ("safe_code")) {
				// A set safety code shows a masked value and a modify button, any binding without
				// a code shows a wide set button, and no binding hides the row.
				if (PlayerData.Instance.safetyCode) {
					safety_widget.gameObject.SetActive (true);
					safety_txt.text = "********";
					safety_btn_txt.text = Localization.Get ("btn-modify");
					safety_btn.GetComponent <UISprite> ().width = 136;
					safety_btn.transform.localPosition = new Vector3 (228f, -25f, 0f);
					safety_txt.gameObject.SetActive (true);
				} else if (isBindPhone || isBindEmail) {
					safety_widget.gameObject.SetActive (true);
                    
					safety_txt.text = string.Empty;
					safety_txt.gameObject.SetActive (false);
					safety_btn_txt.text = Localization.Get ("set-safety-code");
					safety_btn.GetComponent <UISprite> ().width = 440;
					safety_btn.transform.localPosition = new Vector3 (76f, -25f, 0f);
                    
				} else {
					safety_widget.gameObject.SetActive (false);
				}
                
				// This runs even when the row is hidden, which is harmless because safe_code is
				// always the last entry.
				safety_widget.transform.localPosition = new Vector3 (offestX, offestY, 0f);
				offestY -= 85;
			}
		}
	}

	void OnClickPhone ()
	{
		bool isBindPhone = !string.IsNullOrEmpty (Singleton<AccountData>.Instance.phone);
		if (isBindPhone) {
			return;
		}

		SoundManager.PlaySFX ("Sounds/sfx/decide");
		// The bind window opens only from CheckSafetyCode's callback.
		PlayerData.Instance.CheckSafetyCode (() => {
			BindAccountWin win = BindAccountWin.Init (BindAccountWin.AccountType.Phone);
			win.OnBind = Refresh;
		});
	}

	void OnClickEmail ()
	{
		SoundManager.PlaySFX ("Sounds/sfx/decide");

		PlayerData.Instance.CheckSafetyCode (() => {
			BindAccountWin win = BindAccountWin.Init (BindAccountWin.AccountType.Email);
			win.OnBind = Refresh;
		});

	}

	void OnClickPassword ()
	{
		SoundManager.PlaySFX ("Sounds/sfx/decide");
		PlayerData.Instance.CheckSafetyCode (() => {
			ModifyWin.Init (Localization.Get ("modify-password"), string.Empty, UIInput.InputType.Password, (win) => {
				string newpassword = win.content_txt.value;
				string newpassword2 = win.content2_txt.value;
                
				// If either entry fails, returning leaves ModifyWin open for another try and sends
				// nothing.
				if (!LoginByAccount.CheckPassword (newpassword) || !LoginByAccount.CheckPassword (newpassword2)) {
					return;
				}
                
				CloudNet.ModifyPassword (newpassword, newpassword2, (user) => {
					// The reply is a JSON object; id and session overwrite the stored values only
					// when present.
					IDictionary<string, object> dic = JsonConvert.DeserializeObject<IDictionary<string, object>> (user);
					if (dic.ContainsKey ("id")) {
						AccountData.Account = System.Convert.ToString (dic ["id"]);
					}
					if (dic.ContainsKey ("session")) {
						AccountData.Session = System.Convert.ToString (dic ["session"]);
					}

					Refresh ();
					win.Close ();
				}, (error) => {
					// The error string serves as a localization key.
					Alert.Init (Localization.Get (error));
				});
			});
		});
	}

    
	void OnClickSafeCode ()
	{
		SoundManager.PlaySFX ("Sounds/sfx/decide");
		bool isBindEmail = !string.IsNullOrEmpty (Singleton<AccountData>.Instance.email);
		bool isBindPhone = !string.IsNullOrEmpty (Singleton<AccountData>.Instance.phone);
        
		// Phone is preferred over email when both are bound, and this path skips CheckSafetyCode.
		if (isBindPhone) {
			BindAccountWin win = BindAccountWin.InitSafetyCode (BindAccountWin.AccountType.SafetyCodePhone);
			win.OnBind = Refresh;
		} else if (isBindEmail) {
			BindAccountWin win = BindAccountWin.InitSafetyCode (BindAccountWin.AccountType.SafetyCodeEmail);
			win.OnBind = Refresh;
		} else {
			// With nothing bound, the alert's OK leads to phone binding in Chinese builds and
			// email binding elsewhere, matching the unbound rows Refresh shows.
			if (BuildSettings.instance.IsChinese) {
				Alert.Init (Localization.Get ("safety-code-condition"), () => {
					BindAccountWin win = BindAccountWin.Init (BindAccountWin.AccountType.Phone);
					win.OnBind = Refresh;
				});
			} else {
				Alert.Init (Localization.Get ("safety-code-condition"), () => {
					BindAccountWin win = BindAccountWin.Init (BindAccountWin.AccountType.Email);
					win.OnBind = Refresh;
				});
			}
		}
	}


}
