/*
 * Runs a login, phone-registration, email-registration and password-reset panel. SetAccountType
 * picks the mode and its labels, and the currentStep setter shows or hides the code, password and
 * reset controls for each stage. OnClickNext reads the inputs, checks them for the current step
 * and calls CloudNet. Replies come back through OnSuccess and OnError, or through inline callbacks
 * that advance the step. RequestSmsCode asks for a phone or email code and, on success, starts the
 * SmsTimer countdown that blocks re-requests for 60 seconds. Wrong-password replies are counted
 * per account in PlayerPrefs, and the third one locks that account locally for ten minutes.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class LoginByAccount : MonoBehaviour {

	/// <summary>
	/// Login takes a phone number or an email and requires it to exist already; the two register
	/// modes require the account to be new and send a code before asking for a password.
	/// </summary>
	public enum AccountType {
		Login, PhoneRegister, EmailRegister
	}

	AccountType accountType;
	/// <summary>
	/// Invoked with true after a successful login, registration or reset; nothing in this class
	/// passes false.
	/// </summary>
	public System.Action<bool> onComplete;

	public UILabel title_lab;
	public UILabel account_lab;
	public UILabel verify_lab;
	public UIInput phone_input;
	public UIInput smsCode_input;
	public UIInput password_input;
	public UILabel password_title_lab;
	public UIButton forgotPass_btn;
	public UIButton requestSmsCode_btn;
	public UIButton ok_btn;
	public UIButton close_btn;
	
	Coroutine timer;
	/// <summary>
	/// Seconds left in the current code countdown, written only by SmsTimer.
	/// </summary>
	int time;
	const int SMS_TIME_MAX = 60;
	/// <summary>
	/// Text label of ok_btn, cached in Awake; the step setter writes to it, so no step may be set
	/// before Awake has run.
	/// </summary>
	UILabel ok_txt;

	/// <summary>
	/// Consecutive wrong-password replies per account string, saved as JSON under the PlayerPrefs
	/// key of the same name and cleared for an account on any success.
	/// </summary>
	Dictionary<string, int> passwordErrorCount = new Dictionary<string, int>();
	/// <summary>
	/// Local time until which an account is refused before any login request is sent; an entry is
	/// written on that account's third wrong password.
	/// </summary>
	Dictionary<string, DateTime> accountLockDate = new Dictionary<string, DateTime>();

	/// <summary>
	/// Only Login mode sets a step here; OnEnable resets the step to Init each time the panel is
	/// enabled, so a Login step set before enabling is replaced.
	/// </summary>
	public void SetAccountType(AccountType type) {
		this.accountType = type;
		if (accountType == AccountType.Login) {
			title_lab.text = Localization.Get ("btn-login");
			account_lab.text = Localization.Get ("account");
			verify_lab.text = Localization.Get ("verified-code");
			// Only the hint text differs by build; CheckAccount accepts both a phone number and an
			// email either way.
			if (BuildSettings.instance.IsChinese) {
				phone_input.defaultText = string.Format ("{0}/{1}", Localization.Get ("bind-phone-tip"), Localization.Get ("email"));
			} else {
				phone_input.defaultText = Localization.Get ("bind-email-tip");
			}
			phone_input.keyboardType = UIInput.KeyboardType.Default;
			currentStep = Step.Login;
		} else if (accountType == AccountType.PhoneRegister) {
			title_lab.text = Localization.Get ("register-by-phone");
			account_lab.text = Localization.Get ("phone");
			verify_lab.text = Localization.Get ("verified-code");
			phone_input.defaultText = Localization.Get ("bind-phone-tip");
			phone_input.keyboardType = UIInput.KeyboardType.PhonePad;
		} else {
			title_lab.text = Localization.Get ("register-by-email");
			account_lab.text = Localization.Get ("email");
			verify_lab.text = Localization.Get ("verified-code");
			phone_input.defaultText = Localization.Get ("bind-email-tip");
			phone_input.keyboardType = UIInput.KeyboardType.EmailAddress;
		}
	}

	Step _currentStep;
	/// <summary>
	/// Assigning this property redraws the panel for the new stage, so the step is changed through
	/// it rather than through _currentStep.
	/// </summary>
	private Step currentStep {
		get {
			return _currentStep;
		}
		set {
			_currentStep = value;
			// Init clears all three inputs and makes the account field editable again, so starting
			// over keeps no typed password or code.
			if (_currentStep == Step.Init) {
				phone_input.value = string.Empty;
				password_input.value = string.Empty;
				smsCode_input.value = string.Empty;
				this.ok_txt.text = Localization.Get("btn-next");
				smsCode_input.gameObject.SetActive(false);
				password_input.gameObject.SetActive(false);
				forgotPass_btn.gameObject.SetActive(false);
				requestSmsCode_btn.gameObject.SetActive(false);
				phone_input.GetComponent<Collider>().enabled = true;
			} else if (_currentStep == Step.Login) {
				this.ok_txt.text = Localization.Get("btn-login");
				password_input.gameObject.SetActive(true);
				forgotPass_btn.gameObject.SetActive(true);
				password_title_lab.text = Localization.Get ("password");
				phone_input.GetComponent<Collider>().enabled = true;
			} else if (_currentStep == Step.PreRegister) {
				smsCode_input.gameObject.SetActive(false);
				password_input.gameObject.SetActive(false);
				forgotPass_btn.gameObject.SetActive(false);
				requestSmsCode_btn.gameObject.SetActive(false);
			} else if (_currentStep == Step.Register) {
				this.ok_txt.text = Localization.Get("btn-register-login");
				smsCode_input.gameObject.SetActive(true);
				requestSmsCode_btn.gameObject.SetActive(true);
				password_input.gameObject.SetActive(true);
				password_title_lab.text = Localization.Get ("set-password");
				// Disabling the collider stops edits to the account once a code has been requested
				// for it, and the grey text marks it as locked.
				phone_input.GetComponent<Collider>().enabled = false;
				phone_input.label.color = Color.gray;
			} else if (_currentStep == Step.ResetPassword) {
				// With a live socket connection the button and title use the settings and
				// set-password wording; otherwise the title is left as it was.
				this.ok_txt.text = WebSocketClient.instance.IsConnected ? Localization.Get("settings") : Localization.Get("btn-reset-password-login");
				title_lab.text = WebSocketClient.instance.IsConnected ? Localization.Get("set-password") : title_lab.text;
				smsCode_input.gameObject.SetActive(true);
				requestSmsCode_btn.gameObject.SetActive(true);
				password_input.gameObject.SetActive(true);
				password_title_lab.text = Localization.Get ("set-password");
				forgotPass_btn.gameObject.SetActive(false);
				phone_input.GetComponent<Collider>().enabled = false;
				phone_input.label.color = Color.gray;
			}
		}
	}

	string account;
	string password;
	/// <summary>
	/// Init asks only for the account, Login adds the password, PreRegister waits on a code
	/// request, and Register and ResetPassword ask for the code and a new password.
	/// </summary>
	enum Step {
		Init, Login, PreRegister, Register, ResetPassword
	}

	/// <summary>
	/// Wires the buttons, caches the OK label and restores both lockout tables from PlayerPrefs; a
	/// missing or empty key keeps the empty dictionaries from the field initialisers.
	/// </summary>
	void Awake() {
		ok_btn.onClick.Add (new EventDelegate (this.OnClickNext));
		close_btn.onClick.Add (new EventDelegate (this.OnClickClose));
		forgotPass_btn.onClick.Add (new EventDelegate (this.OnClickForgotPass));
		requestSmsCode_btn.onClick.Add (new EventDelegate (this.RequestSmsCode));
		ok_txt = ok_btn.gameObject.GetChild (0).GetComponent<UILabel>();
		string json = PlayerPrefs.GetString ("passwordErrorCount", string.Empty);
		if (!string.IsNullOrEmpty (json)) {
			passwordErrorCount = DataParser.DeserializeObject<Dictionary<string, int>> (json);
		}
		json = PlayerPrefs.GetString ("accountLockDate", string.Empty);
		if (!string.IsNullOrEmpty (json)) {
			accountLockDate = DataParser.DeserializeObject<Dictionary<string, System.DateTime>> (json);
		}
	}

	void OnEnable() {
		// Every time the panel is shown it starts from Init with empty inputs.
		this.currentStep = Step.Init;
	}

	void OnClickClose() {
		// Stops the countdown so it does not keep rewriting the button after the page is popped.
		if (timer != null) {
			StopCoroutine(timer);
		}
		SoundManager.PlaySFX ("Sounds/sfx/cancel");
		MyPage.RootPopDown ();
	}

	/// <summary>
	/// The step blocks are separate ifs rather than an else chain, so if the step changes before a
	/// later check, that later block also runs in the same click.
	/// </summary>
	void OnClickNext() {

		account = this.phone_input.value;
		password = this.password_input.value;
		string smsCode = this.smsCode_input.value;

		// Init only validates the account and asks the server about it; the reply "login" means
		// the account exists, "register" that it is free.
		if (currentStep == Step.Init) {
			if (accountType == AccountType.Login) {
				if (!CheckAccount (account)) {
					return;
				}
				// A phone number goes to the phone lookup; anything else that passed CheckAccount
				// is treated as an email.
				if (MyUtils.IsChinesePhone (account)) {
					CloudNet.CheckPhone (account, (response) => {
						if (response == "login") {
							currentStep = Step.Login;
						} else if (response == "register"){
							Alert.Init (Localization.Get("account-not-exist"));
							return;
						}
					}, OnError);
				} else {
					CloudNet.CheckEmail (account, (response) => {
						if (response == "login") {
							currentStep = Step.Login;
						} else if (response == "register"){
							Alert.Init (Localization.Get("account-not-exist"));
							return;
						}
					}, OnError);
				}
			} else if (accountType == AccountType.PhoneRegister) {
				if (!CheckPhoneNumber (account)) {
					return;
				}
				CloudNet.CheckPhone (account, (response) => {
					if (response == "login") {
						Alert.Init (Localization.Get("phone-bound"));
						return;
					} else if (response == "register"){
						// A free account moves to PreRegister and requests a code; Register is
						// reached only when that request succeeds.
						this.currentStep = Step.PreRegister;
						RequestSmsCode();
					}
				}, OnError);
			} else {
				if (!CheckEmail (account)) {
					return;
				}
				CloudNet.CheckEmail (account, (response) => {
					if (response == "login") {
						Alert.Init (Localization.Get("email-bound"));
						return;
					} else if (response == "register"){
						this.currentStep = Step.PreRegister;
						RequestSmsCode();
					}
				}, OnError);
			}
		}


		if (currentStep == Step.Login) {
			if (!CheckPassword (password)) {
				return;
			}
			// A stored lock still in the future blocks the request and shows the time left; an
			// expired one is dropped from the in-memory table so the login goes ahead.
			if (accountLockDate.ContainsKey(account)) {
				if (accountLockDate[account] > DateTime.Now) {
					TimeSpan leftTime = accountLockDate[account] - DateTime.Now;
					Alert.Init (Localization.Format("password-error-out", DataParser.GetLeftTime(leftTime))); 
					return;
				} else {
					accountLockDate.Remove(account);
				}
			}
			CloudNet.Login (account, password, OnSuccess, OnError);
		}
		
		// The typed code is sent with the new password, and the account's format, not the mode,
		// picks the phone or email endpoint.
		if (currentStep == Step.ResetPassword) {
			if (!CheckPassword (password)) {
				return;
			}
			if (MyUtils.IsChinesePhone (account)) {
				CloudNet.ResetPasswordByPhone (account, password, smsCode, OnSuccess, OnError);
			} else {
				CloudNet.ResetPasswordByEmail(account, password, smsCode, OnSuccess, OnError);
			}
		}
		
		// Registration needs a valid password and a non-empty code; here the mode, not the
		// account's format, picks the endpoint.
		if (currentStep == Step.Register) {
			if (!CheckPassword (password)) {
				return;
			}
			if (!CheckSmsCode (smsCode)) {
				return;
			}
			if (accountType == AccountType.PhoneRegister) {
				CloudNet.RegisterByPhone(account, password, smsCode, OnSuccess, OnError);
			} else {
				CloudNet.RegisterByEmail(account, password, smsCode, OnSuccess, OnError);
			}
		}
	}

	/// <summary>
	/// Parses the reply as a JSON object and stores id and session when present. It then stops the
	/// countdown, reports success and drops the account's wrong-password count, saving the table
	/// only if an entry was removed.
	/// </summary>
	void OnSuccess(string data) {
		var dict = JsonConvert.DeserializeObject<IDictionary<string, object>>(data);
		if (dict.ContainsKey("id")) {
			AccountData.Account = Convert.ToString (dict ["id"]);
		}
		if (dict.ContainsKey("session")) {
			AccountData.Session = Convert.ToString (dict ["session"]);
		}


		if (timer != null) {
			StopCoroutine(timer);
		}

		if (onComplete != null) {
			onComplete.Invoke (true);
		}

		if (passwordErrorCount.ContainsKey (account)) {
			passwordErrorCount.Remove (account);
			PlayerPrefs.SetString ("passwordErrorCount", DataParser.ObjectToJson (passwordErrorCount));
		}
	}

	/// <summary>
	/// Every error key is shown as a localised alert, but only "password-is-error" is counted. For
	/// an account already at 2 failures, a third makes the count 3, so the count is removed, the
	/// lock is set to now plus ten minutes, and both tables are saved.
	/// </summary>
	void OnError(string error) {
		Alert.Init (Localization.Get (error));
		if (error.Equals ("password-is-error")) {
			if (!passwordErrorCount.ContainsKey(account)) {
				passwordErrorCount[account] = 0;
			}
			passwordErrorCount [account]++;
			if (passwordErrorCount[account] >= 3) {
				passwordErrorCount.Remove(account);
				accountLockDate [account] = DateTime.Now.AddMinutes (10);
				PlayerPrefs.SetString ("accountLockDate", DataParser.ObjectToJson (accountLockDate));
			}
			PlayerPrefs.SetString ("passwordErrorCount", DataParser.ObjectToJson (passwordErrorCount));
		}
	}

	/// <summary>
	/// Validates the typed account, switches to ResetPassword and requests a code for it.
	/// </summary>
	void OnClickForgotPass() {
		account = this.phone_input.value;
		password = this.password_input.value;
		if (!CheckAccount (account)) {
			return;
		}
		this.currentStep = Step.ResetPassword;
		RequestSmsCode();
	}

	/// <summary>
	/// Starts a reset for an account supplied by the caller; unlike the forgot-password button, it
	/// skips CheckAccount.
	/// </summary>
	public void ForgetPassword(string account) {
		this.account = account;
		this.phone_input.value = account;
		currentStep = Step.ResetPassword;
		RequestSmsCode ();
	}

	/// <summary>
	/// Disables the request button first so a repeated tap cannot send a second request; each
	/// failure path enables it again.
	/// </summary>
	void RequestSmsCode() {
		this.requestSmsCode_btn.isEnabled = false;
		// Phone codes go out for phone registration or a phone-number login, and email codes for
		// email registration or an email login. Any other input is rejected without a request.
		if (this.accountType == AccountType.PhoneRegister || (this.accountType == AccountType.Login && MyUtils.IsChinesePhone (phone_input.value))) {
			CloudNet.RequestSmsCode (phone_input.value, (_) => {
				Alert.Init (Localization.Format ("sms-success-alert", phone_input.value));
				// Stopping an older countdown first leaves a single timer running, restarted from
				// 60.
				if (timer != null) {
					StopCoroutine (timer);
				}
				timer = StartCoroutine(SmsTimer());
				if (currentStep == Step.PreRegister) {
					this.currentStep = Step.Register;
				}
			}, (string error) => {
				Alert.Init (Localization.Get(error));
				this.requestSmsCode_btn.isEnabled = true;
				// Returning to Init clears every input, so after a failed request the user starts
				// over.
				this.currentStep = Step.Init;
			});
		} else if (this.accountType == AccountType.EmailRegister || (this.accountType == AccountType.Login && MyUtils.IsEmail (phone_input.value))) {
			CloudNet.RequestEmailCode (phone_input.value, (_) => {
				Alert.Init (Localization.Format ("email-success-alert", phone_input.value));
				if (timer != null) {
					StopCoroutine (timer);
				}
				timer = StartCoroutine(SmsTimer());
				if (currentStep == Step.PreRegister) {
					this.currentStep = Step.Register;
				}
			}, (string error) => {
				// The email path shows the same generic code-error text whatever error key the
				// server returned.
				Alert.Init (Localization.Get("verified-code-error"));
				this.requestSmsCode_btn.isEnabled = true;
				this.currentStep = Step.Init;
			});
		} else {
			Alert.Init (Localization.Get ("account-error"));
			this.requestSmsCode_btn.isEnabled = true;
		}
	}


	/// <summary>
	/// Shows the remaining seconds on the request button, from 60 down to 1 at one-second steps,
	/// then restores the plain label and re-enables the button. Clearing timer at the end marks
	/// that no countdown is running.
	/// </summary>
	IEnumerator SmsTimer() {
		time = SMS_TIME_MAX;
		// The register steps start this while the button is still hidden, so hidden labels count.
		var label = this.requestSmsCode_btn.GetComponentInChildren<UILabel>(true);
		string strRequest = Localization.Get("request-verified-code");
		while (time > 0) {
			label.text = strRequest + "(" + time + ")";
			yield return new WaitForSeconds(1f);
			time--; 
		}
		timer = null;
		label.text = strRequest;
		this.requestSmsCode_btn.isEnabled = true;
	}
	#region Check
	bool CheckPhoneNumber(string phone) {
		if (!MyUtils.IsChinesePhone (phone)) {
			Alert.Init (Localization.Get ("phone-error"));
			return false;
		}
		return true;
	}

	bool CheckEmail(string email) {
		if (!MyUtils.IsEmail(email)) {
			Alert.Init (Localization.Get ("email-error"));
			return false;
		}
		return true;
	}

	bool CheckAccount(string account) {
		// Passes when the account matches either MyUtils' phone test or its email test.
		if (!MyUtils.IsChinesePhone(account) && !MyUtils.IsEmail(account)) {
			Alert.Init (Localization.Get ("account-error"));
			return false;
		}
		return true;
	}

	/// <summary>
	/// Rejects any character with code 128 or above, for example 'é' (233), with password-error-2,
	/// and then an empty string with password-error. An empty password gets through the character
	/// loop because there is nothing to scan.
	/// </summary>
	public static bool CheckPassword(string password) {
		bool flag = false;
		char[] array = password.ToCharArray();
		if (array.Length != password.Length)
		{
			Debug.Log("Not Same Length!!");
			flag = true;
		}
		else
		{
			for (int i = 0; i < array.Length; i++)
			{
				int num = (int)array[i];
				if (num < 0 || num >= 128)
				{
					flag = true;
					break;
				}
			}
		}
		if (flag)
		{
			Alert.Init (Localization.Get ("password-error-2"));
			return false;
		}

		if (string.IsNullOrEmpty(password)) {
			Alert.Init (Localization.Get ("password-error"));
			return false;
		}
		return true;
	}

	/// <summary>
	/// Only checks that a code was typed; the server decides whether it is correct.
	/// </summary>
	bool CheckSmsCode(string smsCode) {
		if (string.IsNullOrEmpty (smsCode)) {
			Alert.Init(Localization.Get ("verified-code-empty"));
			return false;
		}
		return true;
	}

	#endregion
}
