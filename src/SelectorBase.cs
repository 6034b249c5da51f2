using System;
using UnityEngine;

/// <summary>
/// A way to log in on the title page. The default one opens the login window (RegisterWin: guest,
/// account or registration) and reports the login to the title page.
/// </summary>
public class SelectorBase : MonoBehaviour
{
    public UIButton btn_login;

    Action<LoginInfoOut> onLogin;

    void Awake()
    {
        btn_login.onClick.Add(new EventDelegate(OnClickLogin));
    }

    /// <summary>Shows this way to log in; onLogin gets the login once it is done.</summary>
    public void Initial(StartPageInfoIn info, Action<LoginInfoOut> onLogin)
    {
        this.onLogin = onLogin;
        gameObject.SetActive(true);
    }

    void OnClickLogin()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        RegisterWin win = MyPage.RootPopUp("RegisterWin").GetComponent<RegisterWin>();
        win.onComplete = () => onLogin(new LoginInfoOut { isGuest = AccountData.IsGuestUser });
    }
}
