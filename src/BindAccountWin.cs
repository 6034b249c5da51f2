/*
 * A single window, found through HUD on first use, that runs binding or changing a phone or email
 * account, or setting a safety code, as a small step machine. Init or InitSafetyCode sets
 * accountType and resets to Step.Init. The main button then either checks the account with the
 * server, which moves the window to Login, Register or Modify, or goes straight to SafetyCode. The
 * currentStep setter rebuilds titles, visible inputs and which fields accept input for each step.
 * Code requests share a countdown (time and timer) with the SmsTimer coroutine, which keeps the
 * request button disabled while it runs. A successful bind invokes OnBind and hides the window.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using System.Collections;
using Newtonsoft.Json.Linq;

public class BindAccountWin : MonoBehaviour
{
    static BindAccountWin _instance;

    /// <summary>
    /// Looked up lazily through HUD and cached, so static calls work before this component's own
    /// Awake has run.
    /// </summary>
    static BindAccountWin instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = HUD.instance.FindObject<BindAccountWin>();
            }
            return _instance;
        }
    }

	/// <summary>
	/// The SafetyCode types reuse this window to set a safety code. The code is verified through
	/// the phone or email already stored in AccountData.
	/// </summary>
	public enum AccountType{
		Phone,
		Email,
		SafetyCodeEmail,
		SafetyCodePhone,
	}
    
	public AccountType accountType;
	public UILabel title_lab;
	public UILabel account_lab;
	public UILabel password_lab;
	public UILabel verify_lab;
	public UIButton requestSmsCode_btn;
	Coroutine timer;
	/// <summary>
	/// Seconds left in the current countdown; above zero means a code was requested recently.
	/// </summary>
	int time;
	/// <summary>
	/// Used as the countdown length for email codes as well as SMS codes.
	/// </summary>
	const int SMS_TIME_MAX = 60;

	public UIInput account_txt;
	public UIInput password_txt;
	public UIInput verifyCode_text;
	public Transform passwordObj;

	public GameObject btn;
	public GameObject btn_close;

	public Action OnBind;
	public UILabel ok_txt;

	enum Step{
		Init,
		Login,
		Modify,
		Register,
		SafetyCode,
    }
	
	string account;
	string password;
	string verifyCode;
	/// <summary>
	/// Either "email" or "phone", used to build localization keys such as prefix + "-bound". Only
	/// Init sets it; InitSafetyCode keeps the previous value.
	/// </summary>
	string prefix;
	Step _currentStep = Step.Init;
	/// <summary>
	/// Every assignment re-applies the whole UI for the step, even when the value does not change.
	/// Set accountType before assigning, because the setter reads it.
	/// </summary>
	Step currentStep {
		get { return _currentStep;}
		set {
			_currentStep = value;
			password_lab.text = Localization.Get("password");
			// Cleared on every step change; only the SafetyCode branch sets a hint again.
			instance.password_txt.defaultText = String.Empty;
			if (_currentStep == Step.Init){
				// This first title survives only for Phone. The safety code and Email cases
				// overwrite it just below.
				title_lab.text = Localization.Get(accountType == AccountType.Email ? "bind-email" : "bind-phone");
				if (accountType == AccountType.SafetyCodeEmail || accountType == AccountType.SafetyCodePhone) {
					title_lab.text = Localization.Get("safety-code");
				} else if (accountType == AccountType.Email) {
					title_lab.text = Localization.Get(String.IsNullOrEmpty(Singleton<AccountData>.Instance.email) ? "bind-email" : "modify-email");
				}
				account_txt.value = String.Empty;
				password_txt.value = String.Empty;
				verifyCode_text.value = String.Empty;
				ok_txt.text = Localization.Get("btn-next");
				verifyCode_text.gameObject.SetActive(false);
				passwordObj.gameObject.SetActive(false);
				requestSmsCode_btn.gameObject.SetActive(false);

				// The window is reused between flows, so Init restores the colliders and white
				// labels that later steps disable or gray out.
				password_txt.GetComponent<Collider>().enabled = true;
				password_txt.label.color = Color.white;
				account_txt.GetComponent<Collider>().enabled = true;
				account_txt.label.color = Color.white;
            }
            else if (_currentStep == Step.Login)
            {
                ok_txt.text = Localization.Get("btn-ok");
                passwordObj.gameObject.SetActive(true);
                // From Login onward the checked account can no longer be edited, so the server
                // acts on the account that passed DoCheck.
                account_txt.GetComponent<Collider>().enabled = false;  
                account_txt.label.color = Color.gray;
            }
			else if (_currentStep == Step.Modify)
            {
				
				if(accountType == AccountType.Email){
					title_lab.text = Localization.Get(String.IsNullOrEmpty(Singleton<AccountData>.Instance.email) ? "bind-email" : "modify-email");
				}else {
					title_lab.text = Localization.Get(String.IsNullOrEmpty(Singleton<AccountData>.Instance.phone) ? "bind-phone" : "modify-phone");
				}
            	ok_txt.text = Localization.Get("btn-ok");
                verifyCode_text.gameObject.SetActive(true);
                passwordObj.gameObject.SetActive(true);
				requestSmsCode_btn.gameObject.SetActive(true);
                account_txt.GetComponent<Collider>().enabled = false;
                account_txt.label.color = Color.gray;
            } else if (_currentStep == Step.Register)
            {
                ok_txt.text = Localization.Get("btn-ok");
                verifyCode_text.gameObject.SetActive(true);
                passwordObj.gameObject.SetActive(true);
				requestSmsCode_btn.gameObject.SetActive(true);
                account_txt.GetComponent<Collider>().enabled = false;
                account_txt.label.color = Color.gray;
			} else if(_currentStep == Step.SafetyCode) {
				title_lab.text = Localization.Get("safety-code");
				password_lab.text = accountType == AccountType.SafetyCodePhone? Localization.Get("phone") : Localization.Get("email");
                ok_txt.text = Localization.Get("btn-ok");
                verifyCode_text.gameObject.SetActive(true);
                passwordObj.gameObject.SetActive(true);
				requestSmsCode_btn.gameObject.SetActive(true);
				
				// In this step the password field is repurposed to show the masked stored phone or
				// email and cannot be edited. The new code is typed into account_txt instead (see
				// OnClick).
				password_txt.value = accountType == AccountType.SafetyCodePhone ? MyUtils.HidePhoneString(Singleton<AccountData>.Instance.phone) : MyUtils.HideEmailString(Singleton<AccountData>.Instance.email);
				password_txt.GetComponent<Collider>().enabled = false;
                account_txt.GetComponent<Collider>().enabled = false;
                account_txt.label.color = Color.gray;
				
				instance.password_txt.defaultText = Localization.Get("safety-code-empty");
			}
		}
	}
    
	/// <summary>
	/// Example: type Email with an email already stored gives the title "modify-email" and the
	/// account label "email-new". For type Phone, the title is "bind-phone" and the keyboard is
	/// PhonePad.
	/// </summary>
	public static BindAccountWin Init(AccountType type) {
		instance.accountType = type;
		instance.gameObject.SetActive(true);
		instance.currentStep = Step.Init;
		instance.prefix = type == AccountType.Email ? "email" : "phone";
		if(type == AccountType.Email && !string.IsNullOrEmpty(Singleton<AccountData>.Instance.email)){
			instance.account_lab.text = Localization.Get("email-new");
		}else{    		
			instance.account_lab.text = Localization.Get(instance.prefix);
		}
		instance.verify_lab.text = Localization.Get("verified-code");
		instance.account_txt.defaultText = Localization.Get("bind-" + instance.prefix + "-tip");
        instance.account_txt.inputType = UIInput.InputType.Standard;
		instance.password_txt.inputType = UIInput.InputType.Password;
        if(type == AccountType.Phone) {
            instance.account_txt.keyboardType = UIInput.KeyboardType.PhonePad;
        }else {
            instance.account_txt.keyboardType = UIInput.KeyboardType.EmailAddress;
        }
        instance.transform.localPosition = Vector3.zero;
        return instance;
	}

	/// <summary>
	/// Swaps the roles of the inputs: account_txt becomes a password-type field for the new code,
	/// and password_txt a standard field that later shows the masked contact.
	/// </summary>
	public static BindAccountWin InitSafetyCode(AccountType type) {
		instance.gameObject.SetActive(true);
		instance.accountType = type;
		instance.currentStep = Step.Init;
		instance.verify_lab.text = Localization.Get("verified-code");
		instance.password_txt.value = string.Empty;
		instance.verifyCode_text.value = string.Empty;
        instance.account_txt.keyboardType = UIInput.KeyboardType.Default;
		instance.account_lab.text = Localization.Get("set-safety-code");
		instance.account_txt.defaultText = Localization.Get("safety-code-empty");
		instance.account_txt.inputType = UIInput.InputType.Password;
		instance.password_txt.inputType = UIInput.InputType.Standard;
        instance.transform.localPosition = Vector3.zero;
        return instance;
	}

	void Awake(){
		UIEventListener.Get(btn).onClick += OnClick;
		UIEventListener.Get(btn_close).onClick += OnClick;
		requestSmsCode_btn.onClick.Add(new EventDelegate(RequestVerifyCode));
		// Subscribes to the socket events once per Awake; OnDestroy unsubscribes.
		WebSocketClient.instance.onBindAccount += OnBindAccount;
        WebSocketClient.instance.onLoadAccount += OnLoadAccount;
    }

	void OnDestroy(){
		WebSocketClient.instance.onBindAccount -= OnBindAccount;
		WebSocketClient.instance.onLoadAccount -= OnLoadAccount;
	}

	/// <summary>
	/// Handler for the socket's bind event: notifies the caller, shows the verified tip for the
	/// current prefix and hides the window.
	/// </summary>
	void OnBindAccount() {
		if (OnBind != null) {
			OnBind();
		}
		Alert.Init(Localization.Get(prefix + "-verified-tip"), null, null);
		instance.gameObject.SetActive(false);
    }

    /// <summary>
    /// Confirming hides the window and leaves the lobby; cancelling only hides it.
    /// </summary>
    void OnLoadAccount()
    {
        Alert.Init(Localization.Get("confirm-load-account"), () =>
        {
            instance.gameObject.SetActive(false);
            HUD.instance.LeaveLobby();
        }, ()=> {
            instance.gameObject.SetActive(false);
        });
    }

    /// <summary>
    /// The button is disabled first. If a countdown is still running, no request is sent and the
    /// countdown restarts from the remaining time, e.g. 23 seconds left restarts at 23. Otherwise a
    /// code is requested: success starts a full 60-second countdown, and an error re-enables the
    /// button.
    /// </summary>
    void RequestVerifyCode() {
        requestSmsCode_btn.isEnabled = false;
        if (time > 0) {
            if (timer != null) {
                StopCoroutine(timer);
            }
            timer = StartCoroutine(SmsTimer(time));
            return;
        }
        if(accountType == AccountType.Phone || accountType == AccountType.SafetyCodePhone) {
            // Phone binding sends the typed number, while the safety code flow sends the number
            // stored in AccountData.
            var phoneNum = accountType == AccountType.Phone ? account_txt.value : Singleton<AccountData>.Instance.phone;
            CloudNet.RequestSmsCode(phoneNum,
                (string _) => {
					Alert.Init(Localization.Format("sms-success-alert",phoneNum));
                    if (timer != null) {
                        StopCoroutine(timer);
                    }
					timer = StartCoroutine(SmsTimer(SMS_TIME_MAX));
                },
                (string error) => {
                    Alert.Init(Localization.Get("verified-code-error"));
                    requestSmsCode_btn.isEnabled = true;
                });
        } else {
            // This branch covers Email and SafetyCodeEmail, using the typed or the stored address
            // in the same way.
            var email = accountType == AccountType.Email ? account_txt.value : Singleton<AccountData>.Instance.email;
            CloudNet.RequestEmailCode(email,
                (string _) => {
					Alert.Init(Localization.Format("email-success-alert",email));
                    if (timer != null) {
                        StopCoroutine(timer);
                    }
					timer = StartCoroutine(SmsTimer(SMS_TIME_MAX));
                },
                (string error) => {
                    Alert.Init(Localization.Get("verified-code-error"));
                    requestSmsCode_btn.isEnabled = true;
                });
        }
    }

    /// <summary>
    /// Stops the countdown only while it runs, so a later RequestVerifyCode sends a new request
    /// instead of resuming.
    /// </summary>
    void ResetVerifyCodeRequest() {
        if (time > 0) {
            if (timer != null) {
                StopCoroutine(timer);
            }
            timer = null;
            time = 0;
        }
    }

    /// <summary>
    /// Counts time down once per second and shows it on the button, e.g. "(60)" down to "(1)". At
    /// zero it clears timer, restores the plain label and re-enables the button. time is a field so
    /// RequestVerifyCode can read the remaining seconds.
    /// </summary>
    IEnumerator SmsTimer(int t) {
        time = t;
        var label = requestSmsCode_btn.GetComponentInChildren<UILabel>();
		string strRequest = Localization.Get("request-verified-code");
        while (time > 0) {
            label.text = strRequest + "(" + time + ")";
            yield return new WaitForSeconds(1);
            time--;
        }
        timer = null;
        label.text = strRequest;
        requestSmsCode_btn.isEnabled = true;
    }

	/// <summary>
	/// Both buttons share this handler. The input values are copied into fields on every click
	/// before any branching, so DoCheck and the callbacks see the latest text.
	/// </summary>
	void OnClick(GameObject go) {
		account = account_txt.value;
		password = password_txt.value;
		verifyCode = verifyCode_text.value;
		if (go == btn) {
            SoundManager.PlaySFX("Sounds/sfx/decide");
			if (_currentStep == Step.Init) {
				// Safety code flows skip the server account check here: they request a code and
				// move straight to SafetyCode.
				if (accountType == AccountType.SafetyCodeEmail || accountType == AccountType.SafetyCodePhone) {
                    RequestVerifyCode();
					currentStep = Step.SafetyCode;
				}
				else {
					DoCheck();
				}
			}
            else if (_currentStep == Step.Login)
            {
				if(string.IsNullOrEmpty(password)){
					Alert.Init(Localization.Get("password-error"));
					return;
				}
                // On success, OnLoginSuccess stores the returned id and session and binds them
                // over the socket.
                CloudNet.Login(account, password,
					OnLoginSuccess,
					(string error) => {
						Alert.Init(Localization.Get(error));
					});
            }
			else if (_currentStep == Step.Modify)
            {
				if(string.IsNullOrEmpty(password)){
					Alert.Init(Localization.Get("password-error"));
					return;
				}
				if(accountType == AccountType.Email){
					// On success, notifies the caller, hides the window and resets the countdown;
					// the callback returns false in both cases.
					WebSocketClient.instance.ModifyEmail(account, password,verifyCode,
						(bool s) => {
							if (s) {
								if (OnBind != null) {
									OnBind();
                                }
                                instance.gameObject.SetActive(false);
                                ResetVerifyCodeRequest();
							}
							return false;
						});                    
				}else{
					WebSocketClient.instance.BindPhone(account, password, verifyCode,
						(bool s) => {
							if (s) {
								if (OnBind != null) {
									OnBind();
                                }
                                instance.gameObject.SetActive(false);
                                ResetVerifyCodeRequest();
							}
							return false;
						});
				}
            }
			else if (_currentStep == Step.Register)
            {
				if(string.IsNullOrEmpty(password)){
					Alert.Init(Localization.Get("password-error"));
					return;
				}
				if(accountType == AccountType.Email){
					CloudNet.RegisterByEmail(account, password,verifyCode,
						OnLoginSuccess,
						(string error) => {
							Alert.Init(Localization.Get(error));
						});
				}else{
					CloudNet.RegisterByPhone(account, password, verifyCode,
						OnLoginSuccess,
						(string error) => {
							Alert.Init(Localization.Get(error));
						});
				}
            }
			else if(_currentStep == Step.SafetyCode)
            {
                // In this step the new code is typed into account_txt, so password is reloaded
                // from it. The limit comes from game config "safety_code_len", default 8; e.g. a
                // 9-character code is rejected.
                password = account_txt.value;
                var maxLen = Grid.GetGameConfig("safety_code_len", 8);
				if(password.Length > maxLen){
					Alert.Init(Localization.Get("safety-code-length-limit"));
					return;
				}
                // Only a successful reply notifies, closes and resets the countdown.
                WebSocketClient.instance.OpenSafetyCode(password, verifyCode, b => {
                    if (b)
                    {
                        if (OnBind != null)
                        {
                            OnBind();
                        }
                        instance.gameObject.SetActive(false);
                        ResetVerifyCodeRequest();
                        return true;
                    }

                    return false;
                });
            }
        }
		// Checked separately from the main button: close only plays the cancel sound and hides the
		// window.
		if (go == btn_close) {
            SoundManager.PlaySFX("Sounds/sfx/cancel");
			instance.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Validates the typed account, rejects one equal to the stored one, and asks the server about
	/// it. OnCheckSuccess takes over from there. The safety code branches instead only compare
	/// against the stored contact.
	/// </summary>
	void DoCheck() {
		if (accountType == AccountType.Email) {
			if (string.IsNullOrEmpty(account) || !MyUtils.IsEmail(account)) {
                Alert.Init(Localization.Get("email-error"));
                return;
            }

			if (account.Equals(Singleton<AccountData>.Instance.email)) {
				Alert.Init(Localization.Get("email-bound"));
				return;
			}
			CloudNet.CheckEmail(account,
				OnCheckSuccess,
				(string error) => {
					Alert.Init(Localization.Get(error));
				});
        } else if(accountType == AccountType.SafetyCodePhone) {
            if (!account.Equals(Singleton<AccountData>.Instance.phone)) {
                Alert.Init(Localization.Get("phone-error"));
                return;
            }
            RequestVerifyCode();
            currentStep = Step.SafetyCode;
        } else if (accountType == AccountType.SafetyCodeEmail) {
            if (!account.Equals(Singleton<AccountData>.Instance.email)) {
                Alert.Init(Localization.Get("email-error"));
                return;
            }
            RequestVerifyCode();
            currentStep = Step.SafetyCode;
        } else  {
			// The final branch handles Phone, and any type not matched above, with the phone
			// format check.
			if (string.IsNullOrEmpty(account) || !MyUtils.IsChinesePhone(account)) {
                Alert.Init(Localization.Get("phone-error"));
                return;
            }

			if (account.Equals(Singleton<AccountData>.Instance.phone)) {
				Alert.Init(Localization.Get("phone-bound"));
				return;
			}
			CloudNet.CheckPhone(account,
				OnCheckSuccess,
				(string error) => {
					Alert.Init(Localization.Get(error));
				});
		}
	}

	/// <summary>
	/// "login" means the account already exists. It is reported as bound if this user is already
	/// bound, or if connected while still in Init; otherwise the window moves to Login. "register"
	/// requests a code and moves to Modify for account users or Register otherwise. Any other
	/// response changes nothing.
	/// </summary>
	void OnCheckSuccess(string response) {
		if (response == "login") {
            if (AccountData.IsBinded) {
                Alert.Init(Localization.Get(prefix + "-bound"));
            } else if (WebSocketClient.instance.IsConnected && currentStep == Step.Init) {
                Alert.Init(Localization.Get(prefix + "-bound"));
            } else {
				currentStep = Step.Login;
			}
        } else if (response == "register") {
			// The code is requested before the step changes, so the countdown is already running
			// when the verify field appears.
			RequestVerifyCode();
            if (AccountData.IsAccountUser) {
				currentStep = Step.Modify;
			} else {
				currentStep = Step.Register;
			}
        }
	}

	/// <summary>
	/// Parses the JSON reply. Only keys that are present overwrite AccountData, then the stored id
	/// and session are bound over the socket, and a successful bind resets the countdown.
	/// </summary>
	void OnLoginSuccess(string response) {
		var	data = JsonConvert.DeserializeObject<IDictionary<string, object>>(response);
		if (data.ContainsKey("id")) {
			AccountData.Account = Convert.ToString(data["id"]);
		}
		if (data.ContainsKey("session")) {
			AccountData.Session = Convert.ToString(data["session"]);
		}
		WebSocketClient.instance.BindAccount(AccountData.Account, AccountData.Session,
			(bool s) => {
				if (s) {
                    ResetVerifyCodeRequest();
				}
				return false;
			});
	}


	/// <summary>
	/// Unlike OnLoginSuccess, also stores the new email or phone locally, notifies the caller and
	/// closes the window before calling ModifyAccount.
	/// </summary>
	void OnModifySuccess(string response) {
        var data = JsonConvert.DeserializeObject<IDictionary<string, object>>(response);
        if (data.ContainsKey("id")) {
            AccountData.Account = Convert.ToString(data["id"]);
        }
        if (data.ContainsKey("session")) {
            AccountData.Session = Convert.ToString(data["session"]);
		}
		if(accountType == AccountType.Email){
			Singleton<AccountData>.Instance.email =  account;
		}else{
			Singleton<AccountData>.Instance.phone =  account;
		}
		if (OnBind != null) {
			OnBind();
		}
		Alert.Init(Localization.Get(prefix + "-verified-tip"), null, null);
		instance.gameObject.SetActive(false);
		WebSocketClient.instance.ModifyAccount(AccountData.Session,
			(bool s) => {
				if (s) {
					ResetVerifyCodeRequest();
				}
				return false;
			});
    }
}
