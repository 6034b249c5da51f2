using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// The accounts through the scene that Player builds, against the stand-in server: the
/// guest start, registering by email or phone, logging in and out, the login lockout, resetting a
/// password, binding and modifying the account, the safety code and the server choice.
/// </summary>
public class AccountTests : SceneTest, IDisposable
{
    const int Port = 8210;
    ServerProcess server;

    public void Dispose()
    {
        if (server != null)
            server.Dispose();
        Application.systemLanguage = SystemLanguage.English;
        GameServerListWin.ServerList = null;
    }

    // The main scene asking the stand-in server (started with these switches) as its launcher.
    void Start(params string[] serverArgs)
    {
        if (server == null)
            server = ServerProcess.Start(Port, serverArgs);
        Program.BuildScene(server.Url);
        Until(() => Shown("btn_login") != null || Shown("loggedView") != null);
    }

    // Another start of the game on this device: a new scene, the same PlayerPrefs.
    void Restart()
    {
        Scene.Clear();
        GameObjectPool.ReleaseAll();
        Start();
    }

    static void Type(string name, string text)
    {
        Shown(name).GetComponent<UIInput>().value = text;
    }

    static Alert NewestAlert()
    {
        return Scene.AllObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Alert>()).LastOrDefault(a => a != null);
    }

    // The text of the newest alert on screen, or null.
    static string Alerted()
    {
        Alert alert = NewestAlert();
        return alert == null ? null : alert.info_txt.text;
    }

    // The newest alert's OK.
    static void Ok()
    {
        NewestAlert().btn_ok.SendMessage("OnClick");
        EngineLoop.Frame(0.03f);
    }

    static string Page
    {
        get { return MyPage.root.currentPage.name; }
    }

    // The verification code that the server printed for the address (the count-th one sent).
    string Code(string address, int count = 1)
    {
        MatchCollection codes = null;
        Until(() => (codes = Regex.Matches(server.Output, Regex.Escape(address) + @": (\d+)")).Count >= count);
        return codes[count - 1].Groups[1].Value;
    }

    // The code sent to the address, once its alert has told so and been closed.
    string CodeSent(string address, int count = 1)
    {
        Until(() => Alerted() != null && Alerted().Contains("-success-alert "));
        Ok();
        return Code(address, count);
    }

    // The login window's account form, for registering (in a build outside China, by email) or
    // logging in.
    static void OpenForm(bool register)
    {
        Click("selectorView/default/btn_login");
        Click(register ? "btn_register" : "loginModes/btn_login");
    }

    // From the lobby to the title, whose other-account button logs out.
    static void LogOut()
    {
        HUD.instance.LeaveLobby();
        Click("btn_switch_account");
        Ok();
        Assert.False(AccountData.IsLogin);
    }

    // Registering by email from the title page, into the lobby (one server: no choice first).
    void RegisterByEmail(string email, string password)
    {
        OpenForm(true);
        Type("phone_input", email);
        Click("ok_btn");
        Type("smsCode_input", CodeSent(email));
        Type("password_input", password);
        Click("ok_btn");
        Until(() => WebSocketClient.instance.IsConnected && Page == "LobbyPage");
    }

    void Login(string account, string password)
    {
        OpenForm(false);
        Type("phone_input", account);
        Type("password_input", password);
        Click("ok_btn");
    }

    // The lobby's player flag opens the status popup; its account button, the settings tab.
    static void OpenAccountTab()
    {
        Click("LobbyPage/flag");
        Click("account_btn");
        Assert.NotNull(Shown("tab_views/account"));
    }

    // A bind step of BindAccountWin that asks for a code: the address typed, then the code and the password.
    void BindStep(string address, string password, int codeCount = 1)
    {
        Type("account_txt", address);
        Click("BindAccountWin/btn");
        Type("verifyCode_text", CodeSent(address, codeCount));
        Type("password_txt", password);
        Click("BindAccountWin/btn");
    }

    [Fact]
    public void AGuestStartsWithTheDeviceAndReachesTheLobby()
    {
        Start();
        Click("selectorView/default/btn_login");
        Click("btn_guest");
        Until(() => WebSocketClient.instance.IsConnected && Page == "LobbyPage");
        Assert.Equal(AccountData.UDID, AccountData.Device);
        Assert.True(AccountData.IsGuestUser);
        Assert.Contains("player 1 logged in", server.Output);
    }

    [Fact]
    public void AnAccountRegisteredByEmailLogsOutAndLogsInAgain()
    {
        Start();
        RegisterByEmail("ann@example.com", "secret1");
        Assert.True(AccountData.IsAccountUser);
        Assert.Equal("ann@example.com", Singleton<AccountData>.Instance.email);

        // Out of the lobby to the title, whose other-account button logs out.
        LogOut();
        Assert.False(AccountData.IsLogin);

        OpenForm(false);
        Assert.Equal("ann@example.com", Shown("phone_input").GetComponent<UIInput>().value);
        Type("password_input", "secret1");
        Click("ok_btn");
        Until(() => WebSocketClient.instance.IsConnected && Page == "LobbyPage");
        Assert.True(AccountData.IsAccountUser);
    }

    [Fact]
    public void InAChineseBuildAnAccountRegistersByPhoneWithTheCodeSentByText()
    {
        Application.systemLanguage = SystemLanguage.ChineseSimplified;
        Start();
        Click("selectorView/default/btn_login");
        Click("btn_register");
        Click("btn_phone");
        Type("phone_input", "1380000");
        Click("ok_btn");
        Assert.Equal("phone-error", Alerted());
        Type("phone_input", "13800000001");
        Click("ok_btn");
        Type("smsCode_input", CodeSent("13800000001"));
        Type("password_input", "secret1");
        Click("ok_btn");
        Until(() => WebSocketClient.instance.IsConnected && Page == "LobbyPage");
        Assert.Equal("13800000001", Singleton<AccountData>.Instance.phone);
    }

    [Fact]
    public void RegisteringRefusesATakenAddressAWrongCodeAndMalformedInputs()
    {
        Start();
        RegisterByEmail("ann@example.com", "secret1");
        LogOut();

        OpenForm(true);
        // Malformed or empty: told at once, nothing sent.
        Type("phone_input", "ann@example");
        Click("ok_btn");
        Assert.Equal("email-error", Alerted());
        Type("phone_input", "ann@example.com");
        Click("ok_btn");
        Until(() => Alerted() == "email-bound");
        Assert.Null(Shown("smsCode_input"));

        Type("phone_input", "bob@example.com");
        Click("ok_btn");
        string code = CodeSent("bob@example.com");
        Click("ok_btn");
        Assert.Equal("password-error", Alerted());
        Type("password_input", "secret2");
        Click("ok_btn");
        Assert.Equal("verified-code-empty", Alerted());
        Type("smsCode_input", code == "111111" ? "222222" : "111111");
        Click("ok_btn");
        Until(() => Alerted() == "verified-code-error");
        Assert.False(AccountData.IsAccountUser);
    }

    [Fact]
    public void ThreeWrongPasswordsLockTheLoginForTenMinutesOnThisDevice()
    {
        Start();
        RegisterByEmail("ann@example.com", "secret1");
        LogOut();

        Login("ann@example.com", "wrong");
        for (int i = 0; i < 3; i++)
        {
            Until(() => Alerted() == "password-is-error");
            Ok();
            Type("password_input", i < 2 ? "wrong" : "secret1");
            Click("ok_btn");
        }
        // The right password is not even sent while the lock holds, nor after another start.
        Assert.StartsWith("password-error-out minutes ", Alerted());
        Restart();
        Login("ann@example.com", "secret1");
        Assert.StartsWith("password-error-out minutes ", Alerted());
        Assert.False(AccountData.IsAccountUser);

        // Ten minutes after the third failure the lock is over.
        var locks = DataParser.DeserializeObject<System.Collections.Generic.Dictionary<string, DateTime>>(PlayerPrefs.GetString("accountLockDate"));
        Assert.InRange((locks["ann@example.com"] - DateTime.Now).TotalMinutes, 9.5, 10);
        locks["ann@example.com"] = DateTime.Now.AddSeconds(-1);
        PlayerPrefs.SetString("accountLockDate", DataParser.ObjectToJson(locks));
        Restart();
        Login("ann@example.com", "secret1");
        Until(() => WebSocketClient.instance.IsConnected && Page == "LobbyPage");
    }

    [Fact]
    public void AForgottenPasswordIsResetWithTheCodeAndTheOldOneNoLongerLogsIn()
    {
        Start();
        RegisterByEmail("ann@example.com", "secret1");
        LogOut();

        OpenForm(false);
        Type("phone_input", "ann@example.com");
        Click("forgotPass_btn");
        Type("smsCode_input", CodeSent("ann@example.com", 2));
        Type("password_input", "fresh22");
        Click("ok_btn");
        Until(() => WebSocketClient.instance.IsConnected && Page == "LobbyPage");

        LogOut();
        Login("ann@example.com", "secret1");
        Until(() => Alerted() == "password-is-error");
    }

    [Fact]
    public void AGuestBindsAnEmailAndModifiesThePassword()
    {
        Start();
        Click("selectorView/default/btn_login");
        Click("btn_guest");
        Until(() => WebSocketClient.instance.IsConnected && Page == "LobbyPage");
        OpenAccountTab();
        Assert.Null(Shown("password_btn"));

        Click("email_btn");
        BindStep("gus@example.com", "pass22");
        Until(() => AccountData.IsBinded);
        Assert.Equal("email-verified-tip", Alerted());
        Assert.True(AccountData.IsAccountUser);
        Assert.NotEqual("gus@example.com", Text("email_txt"));
        Assert.EndsWith("@example.com", Text("email_txt"));

        Click("password_btn");
        Type("content_txt", "wrong");
        Type("content2_txt", "pass33");
        Click("btn_submit");
        Until(() => Alerted() == "password-is-error");
        Type("content_txt", "pass22");
        Click("btn_submit");
        Until(() => Shown("ModifyWin") == null);

        // The guest's player is now the account's: it logs in with the new password.
        LogOut();
        Login("gus@example.com", "pass33");
        Until(() => WebSocketClient.instance.IsConnected && Page == "LobbyPage");
        Assert.Contains("player 1 logged in", server.Output);
        Assert.DoesNotContain("player 2 logged in", server.Output);
    }

    [Fact]
    public void InAChineseBuildAnAccountBindsAPhoneAndModifiesItsEmail()
    {
        Application.systemLanguage = SystemLanguage.ChineseSimplified;
        Start();
        Click("selectorView/default/btn_login");
        Click("btn_register");
        Click("btn_email");
        Type("phone_input", "dan@example.com");
        Click("ok_btn");
        Type("smsCode_input", CodeSent("dan@example.com"));
        Type("password_input", "secret1");
        Click("ok_btn");
        Until(() => WebSocketClient.instance.IsConnected && Page == "LobbyPage");
        OpenAccountTab();
        // Only a bound phone offers to modify the email.
        Assert.Null(Shown("email_btn"));

        Click("phone_btn");
        BindStep("13900000003", "wrong");
        Until(() => Alerted() == "password-is-error");
        Type("password_txt", "secret1");
        Click("BindAccountWin/btn");
        Until(() => Shown("BindAccountWin") == null);
        Assert.Equal("13900000003", Singleton<AccountData>.Instance.phone);

        Click("email_btn");
        Type("account_txt", "dan@example.com");
        Click("BindAccountWin/btn");
        Assert.Equal("email-bound", Alerted());
        BindStep("dan.new@example.com", "secret1");
        // The new email comes in the update before the reply, which closes the window.
        Until(() => Singleton<AccountData>.Instance.email == "dan.new@example.com" && Shown("BindAccountWin") == null);
    }

    [Fact]
    public void ASafetyCodeIsSetWithTheCodeSentToTheBoundEmailAndAskedForBeforeGuardedActions()
    {
        Start();
        RegisterByEmail("ann@example.com", "secret1");
        OpenAccountTab();
        Click("safety_btn");
        Type("account_txt", "4321");
        Click("BindAccountWin/btn");
        string code = CodeSent("ann@example.com", 2);
        Type("verifyCode_text", "000000");
        Click("BindAccountWin/btn");
        Until(() => Alerted() == "verified-code-error");
        Ok();
        Type("verifyCode_text", code);
        Click("BindAccountWin/btn");
        Until(() => Singleton<PlayerData>.Instance.safetyCode);
        Assert.Equal("********", Text("safety_txt"));

        // Renaming the clan in its settings asks for the code first.
        HUD.instance.FindObject<ClanSettingWin>().OnClickRename();
        Assert.Equal("InputWin", MyPage.root.currentPopup.name);
        Click("btn_submit");
        Assert.Equal("password-error", Alerted());
        Type("content_txt", "1234");
        Click("btn_submit");
        Until(() => Alerted() == "safety-code-error");
        Type("content_txt", "4321");
        Click("btn_submit");
        Until(() => MyPage.root.currentPopup.name == "PurchaseWin");
        // Passed once a login, as selling or decomposing check it too.
        int passed = 0;
        Assert.False(Singleton<PlayerData>.Instance.CheckSafetyCode(() => passed++));
        Assert.Equal(1, passed);

        // Asked again after the next login.
        HUD.instance.LeaveLobby();
        Click("btn_start_game");
        Until(() => WebSocketClient.instance.IsConnected && Page == "LobbyPage");
        Assert.True(Singleton<PlayerData>.Instance.CheckSafetyCode(() => passed++));
    }

    [Fact]
    public void AnotherServerChosenInTheListIsKeptForTheNextStart()
    {
        Start("--second-server");
        Click("selectorView/default/btn_login");
        Click("btn_guest");
        Until(() => Shown("btn_server") != null);
        Click("btn_server");
        Click("Local 2");
        Assert.Equal("Local 2", Text("btn_server/lblName"));
        Click("btn_start_game");
        Until(() => WebSocketClient.instance.IsConnected && Page == "LobbyPage");
        Assert.Equal("127.0.0.2:" + Port, WebSocketClient.instance.GetServerHost());

        Restart();
        Until(() => Shown("btn_server") != null && Text("btn_server/lblName") == "Local 2");
        Click("btn_start_game");
        Until(() => WebSocketClient.instance.IsConnected && Page == "LobbyPage");
        Assert.Equal("127.0.0.2:" + Port, WebSocketClient.instance.GetServerHost());
    }

    [Fact]
    public void ASlowPingInTheLobbyLeadsThroughTheSettingsToTheServerList()
    {
        Start();
        Click("selectorView/default/btn_login");
        Click("btn_guest");
        Until(() => WebSocketClient.instance.IsConnected && Page == "LobbyPage");
        // The last round trip to the game server took 600 ms.
        var hosts = (System.Collections.IDictionary)typeof(PingCenter).GetField("hosts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PingCenter.instance);
        object entry = Activator.CreateInstance(typeof(PingCenter).GetNestedType("Entry", BindingFlags.NonPublic));
        entry.GetType().GetField("ms").SetValue(entry, 600L);
        entry.GetType().GetField("time").SetValue(entry, Time.realtimeSinceStartup);
        hosts["127.0.0.1"] = entry;
        Until(() => Alerted() == "tutorial-high-latency-alert");

        Ok();
        Assert.Equal(TutorialSelectServer.TUTORIALID, TutorialManager.Instance.TutorialID);
        Click("config_btn");
        Click("servers_btn");
        Assert.Equal("GameServerListWin", MyPage.root.currentPopup.name);
        Assert.False(TutorialManager.Instance.InTutorial);
        Assert.True(TutorialManager.Instance.IsTutorialFinished(TutorialSelectServer.TUTORIALID));
    }
}
