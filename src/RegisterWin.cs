/*
 * Drives the account window: a root screen offering guest login, registration or login with an
 * existing account, then a second screen choosing email or phone, which hands off to the
 * LoginByAccount panel. SetMode switches which buttons show and stores crtMode, which the email
 * and phone handlers read to choose a login or a registration account type. Each account path ends
 * by popping the root page and, on success, calling onComplete. Init, run on every enable, returns
 * the window to the root screen with the mode buttons visible and the account panel hidden.
 */
using System;
using UnityEngine;

public class RegisterWin : MonoBehaviour
{
    private static RegisterWin _instance;

    public UIButton btn_guest;
    public UIButton btn_phone;
    public UIButton btn_email;
    public UIButton btn_register;
    public UIButton btn_login;
    public UIButton btn_close;

    public UILabel lbl_email;
    public UILabel lbl_phone;
    public UILabel lbl_title;
    public UIInput input_account;
    
    /// <summary>
    /// Read by ClickPhoneLogin and ClickEmailLogin to choose between a login panel and a
    /// registration panel.
    /// </summary>
    private Mode crtMode = Mode.ROOT;
    public GameObject loginModes;

    public LoginByAccount loginByAccount;
    public Action onComplete;

    public enum Mode
    {
        ROOT,
        SELECT_LOGIN_MODE, // login by email or by phone  
        SELECT_REGISTER_MODE, // register by email or by phone  
    }


    /// <summary>
    /// Looks the window up through the HUD only while the cache is null, so later calls reuse the
    /// first match.
    /// </summary>
    private static RegisterWin instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = HUD.instance.FindObject<RegisterWin>();
            }
            return _instance;
        }
    }

    void Start()
    {
        btn_guest.onClick.Add(new EventDelegate(ClickGuestLogin));
        btn_phone.onClick.Add(new EventDelegate(ClickPhoneLogin));
        btn_email.onClick.Add(new EventDelegate(ClickEmailLogin));
        btn_register.onClick.Add(new EventDelegate(ClickRegisterNewAccount));
        btn_login.onClick.Add(new EventDelegate(ClickUseAccountLogin));
        btn_close.onClick.Add(new EventDelegate(ClickClose));
    }

    void OnEnable()
    {
        Init();
    }

    public void OnEnter()
    {

    }

    /// <summary>
    /// Static, so it acts on the window found through instance rather than on a caller's object;
    /// each enable resets the window to the root screen.
    /// </summary>
    public static void Init()
    {
        instance.loginModes.SetActive(true);
        instance.loginByAccount.gameObject.SetActive(false);
        instance.SetMode(Mode.ROOT);
    }

    public void SetMode(Mode mode)
    {
        // Stored before the switch because the ClickEmailLogin calls below read crtMode to pick
        // the account type; setting it afterwards would open the wrong kind of panel.
        crtMode = mode;
        switch (crtMode)
        {
            case Mode.ROOT:
                btn_guest.gameObject.SetActive(true);
                btn_phone.gameObject.SetActive(false);
                btn_email.gameObject.SetActive(false);
                btn_register.gameObject.SetActive(true);
                btn_login.gameObject.SetActive(true);
                lbl_title.text = Localization.Get("login-method");
                break;
            case Mode.SELECT_REGISTER_MODE:
                btn_guest.gameObject.SetActive(false);
                btn_phone.gameObject.SetActive(true);
                btn_email.gameObject.SetActive(true);
                btn_register.gameObject.SetActive(false);
                btn_login.gameObject.SetActive(false);
                lbl_email.text = Localization.Get("register-by-email");
                lbl_phone.text = Localization.Get("register-by-phone");
                // Builds that are not Chinese skip the email or phone choice and go straight to
                // email registration.
                if (!BuildSettings.instance.IsChinese)
                {
                    ClickEmailLogin();
                }
                lbl_title.text = Localization.Get("btn-register");
                break;
            case Mode.SELECT_LOGIN_MODE:
                btn_guest.gameObject.SetActive(false);
                btn_phone.gameObject.SetActive(true);
                btn_email.gameObject.SetActive(true);
                btn_register.gameObject.SetActive(false);
                btn_login.gameObject.SetActive(false);
                // Login mode always opens the email panel at once, which also hides loginModes.
                ClickEmailLogin();
                lbl_title.text = Localization.Get("login-method");
                // Prefills the account field with the last used email, or with the phone if no
                // email was stored; with neither stored the input is left untouched.
                if(!string.IsNullOrEmpty(AccountData.UsedEmail)|| !string.IsNullOrEmpty(AccountData.UsedPhone))
                {
                    input_account.value = !string.IsNullOrEmpty(AccountData.UsedEmail) ? AccountData.UsedEmail :AccountData.UsedPhone;
                    input_account.label.color = Color.white;
                }
                break;
        }
    }

    void ClickGuestLogin()
    {
        // Guest login binds the account to this device's id and completes at once, with no account
        // panel involved.
        AccountData.Device = AccountData.UDID;
        MyPage.RootPopDown();
        onComplete?.Invoke();
    }
	
	void ClickPhoneLogin()
	{
        SoundManager.PlaySFX("Sounds/sfx/decide");

        loginByAccount.gameObject.SetActive(true);
        if (crtMode == Mode.SELECT_LOGIN_MODE)
        {
            loginByAccount.SetAccountType(LoginByAccount.AccountType.Login);
        }
        else
        {
            loginByAccount.SetAccountType(LoginByAccount.AccountType.PhoneRegister);
        }
        // Replaces any earlier handler, so only the latest panel setup reacts; a failed attempt
        // still closes the window but skips onComplete.
        loginByAccount.onComplete = (success) =>
        {
            MyPage.RootPopDown();
            if (success)
            {
                onComplete?.Invoke();
            }
        };
        loginModes.SetActive(false);
    }

    void ClickEmailLogin()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        loginByAccount.gameObject.SetActive(true);
        if (crtMode == Mode.SELECT_LOGIN_MODE)
        {
            loginByAccount.SetAccountType(LoginByAccount.AccountType.Login);
        }
        else
        {
            loginByAccount.SetAccountType(LoginByAccount.AccountType.EmailRegister);
        }
        loginByAccount.onComplete = (success) =>
        {
            MyPage.RootPopDown();
            if (success)
            {
                onComplete?.Invoke();
            }
        };
        loginModes.SetActive(false);
    }

    /// <summary>
    /// Opens the login panel with the given account filled in and starts password recovery for it,
    /// bypassing the mode choice.
    /// </summary>
    public void ForgetPassword(string account)
    {
        loginModes.SetActive(false);
        loginByAccount.gameObject.SetActive(true);
        loginByAccount.SetAccountType(LoginByAccount.AccountType.Login);
        input_account.value = account;
        loginByAccount.ForgetPassword(account);
        loginByAccount.onComplete = (success) =>
        {
            MyPage.RootPopDown();
            if (success)
            {
                onComplete?.Invoke();
            }
        };
    }

    void ClickUseAccountLogin()
    {
        SetMode(Mode.SELECT_LOGIN_MODE);
    }

    void ClickRegisterNewAccount()
    {
        SetMode(Mode.SELECT_REGISTER_MODE);
    }

    void ClickClose()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        MyPage.RootPopDown();
    }
}
