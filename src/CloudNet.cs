/*
 * Talks to the game's backend over HTTP through a single scene CloudNet object. GetServerPath
 * first asks the launcher for the account, IAP, game and tracking server URLs, caches them for 60
 * seconds and reports through static success and failure callbacks, with a retry alert or an
 * upgrade prompt on other status codes. The account and user request methods each build a form
 * with a cmd field and run it through Routine. Routine posts to the account server and routes the
 * reply to success or error by the STATUS response header. ServerPath and LobbyServer are the JSON
 * shapes read from those replies.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

public class CloudNet : MonoBehaviour
{
    //--------------------------------------------------------------------------
    public enum LaumcherType { production, test, dev, local };
    public LaumcherType launcherType = LaumcherType.dev;
    /// <summary>
    /// Overwritten by ServerPathCoroutine for every launcher type except dev, which keeps a value
    /// set here unless it is empty.
    /// </summary>
    public string launcher = "https://api.launcher.example/";
    /// <summary>
    /// These URLs come from the launcher reply in ParseServerPath; Routine posts to accountServer
    /// when no url is given.
    /// </summary>
    public string accountServer = string.Empty;
    public string iapServer = string.Empty;
    public string gameServer = string.Empty;
    public string trackingServer = string.Empty;
    public int mapID = -1;
    public float embattleGridSize = 0.1f;
    private static CloudNet _instance;
    /// <summary>
    /// Static callbacks of the latest GetServerPath call; a call made while a request is in flight
    /// replaces them, and the pending result reports to the new ones.
    /// </summary>
    private static System.Action onServerPathSuccess;
    private static System.Action onServerPathFailed;
    private static bool showServerPathError;
    /// <summary>
    /// DateTime.MinValue marks that no launcher reply has ever been parsed successfully.
    /// </summary>
    private DateTime lastLoadServerPath = DateTime.MinValue;

    public static CloudNet instance
    {
        get
        {
            if (_instance == null)
            {
                // Found lazily in the scene and cached; returns null while no CloudNet exists.
                _instance = FindObjectOfType<CloudNet>();
            }
            return _instance;
        }
    }
    public bool hasServerPath
    {
        // True for 60 seconds after the last successful parse: loaded at 10:00:00, it is still
        // true at 10:00:59 and false at 10:01:00, when GetServerPath asks the launcher again.
        get { return (DateTime.Now - lastLoadServerPath).TotalSeconds < 60; }
    }
    public bool hasServerData
    {
        // Stays true once any launcher reply has succeeded, even after hasServerPath expires.
        get { return lastLoadServerPath > DateTime.MinValue; }
    }

    //---------------------------------------------------------------------------
    public bool IsDev
    {
        get { return launcherType == LaumcherType.dev || launcherType == LaumcherType.local; }
    }

    /// <summary>
    /// Sent as the relogin query value: false on the first launcher request of this object, true on
    /// every later one.
    /// </summary>
    private bool isRelogin = false;

    //---------------------------------------------------------------------------
    //test
    public bool showText = false;
    public int heroID = 0;
    public int income = 0;
    public int skillLV = 0;
    public bool embattleInGrid = false;
    public bool showSkillDamageSize = false;

    static string upgradeJson;
    public static bool UpgradeTest(string newVersion = "99.9")
    {
        // Needs upgradeJson from a status 600 launcher reply; without it no prompt is shown and
        // the method returns false.
        if (string.IsNullOrEmpty(upgradeJson)) return false;
        string NewestBuild;
        string PatchBuild = string.Empty;
        string version;
        try
        {
            var msg = JsonConvert.DeserializeObject<Dictionary<string, string>>(upgradeJson);
            version = msg["version"];
            NewestBuild = msg["build"];
            if (msg.ContainsKey("patch")) PatchBuild = msg["patch"];
        }
        catch
        {
            // A reply that is not a flat string map, or that lacks version or build, shows a
            // network alert and returns true.
            Debug.LogWarning("UpgradeTest JsonConvert Error:" + upgradeJson);
            Alert.Init(Localization.Get("network-error"));
            return true;
        }
        string desc = Localization.Format("upgrade-popup", version);
        string yesMsg = Localization.Get("btn-yes");
        string noMsg = Localization.Get("btn-no");
        Debug.Log("MobileNative.UpgradeTest::" + upgradeJson);
        // Chooses the patch URL only when it contains the current bundle version in parentheses.
        // With version 1.4.2 the patch must contain "(1.4.2)"; otherwise the newest build URL is
        // used.
        string appendPatch = string.Format("({0})", BuildSettings.instance.BundleVersion);
        string upgradeUrl = PatchBuild.Contains(appendPatch) ? PatchBuild : NewestBuild;
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.FORCE_UPGRADE_APP);
        return MobileNative.UpgradeTest(string.Empty, desc, yesMsg, noMsg, newVersion, upgradeUrl, (me)=> {
            
            // When the prompt's callback runs after a patch URL was offered, the newest build is
            // also shown if one exists.
            if (upgradeUrl == PatchBuild && !string.IsNullOrEmpty(NewestBuild))
                MobileNative.ShowApp(NewestBuild);
        });
    }
    //--------------------------------------------------------------------------
    // 伺服器位置
    public static void GetServerPath(System.Action onSuccess = null, System.Action onFailed = null, bool showError = true)
    {
        onServerPathSuccess = onSuccess;
        onServerPathFailed = onFailed;
        showServerPathError = showError;

        // A cached result from the last minute answers at once without a request. Otherwise a
        // request starts only if none is running, so repeated calls share one coroutine.
        if(instance.hasServerPath){
            if(onServerPathSuccess != null){
                onServerPathSuccess();
            }
        }else if(ServerPathProcessing == null) {
            ServerPathProcessing = instance.StartCoroutine(ServerPathCoroutine());
        }
    }
    private static Coroutine ServerPathProcessing;
    // The request's coroutine ends with its CloudNet, so a new one may ask the launcher again.
    void OnDestroy()
    {
        ServerPathProcessing = null;
    }
    static IEnumerator ServerPathCoroutine()
    {
        Loading.Show();
        // Yielding a plain value waits one frame, letting the loading indicator appear before the
        // request is built.
        yield return -1;

        var bs = BuildSettings.instance;
        if (instance.launcherType == LaumcherType.production)
            instance.launcher = "https://api.launcher.example/";
        else if (instance.launcherType == LaumcherType.test)
            instance.launcher = "http://203.0.113.10:8080/";

        else if (instance.launcherType == LaumcherType.dev)
        {
            // Only dev keeps a launcher set in the inspector; production, test and local always
            // replace it.
            if (instance.launcher == string.Empty)
            {
                instance.launcher = "http://10.0.0.105:8080/";
            }
        }
        else if (instance.launcherType == LaumcherType.local)
            instance.launcher = "http://127.0.0.1:8080/";

        // The tz value is the whole-hour part of the local UTC offset, so +8:00 sends 8 and +5:30
        // sends 5. The relogin value is read before it is set to true below.
        string url = string.Format("{0}?id={1}&channel={2}&version={3}&lang={4}&tz={5}&platform={6}&relogin={7}",
            instance.launcher, bs.BraneVioID, bs.Channel, bs.BundleVersion, Application.systemLanguage, System.TimeZone.CurrentTimeZone.GetUtcOffset(System.DateTime.Now).Hours, Application.platform, instance.isRelogin);
        
        instance.isRelogin = true;
        if (instance.showText) print(url);

        var www = new WWW(url);
        yield return www;
        
        Loading.Hide();
        if (!string.IsNullOrEmpty(www.error)) Debug.LogWarning("GetServerPath error: " + www.error);
        if (instance.showText) print(www.text);
        // Cleared before the callbacks run, so that a retry or a callback may start a new request.
        ServerPathProcessing = null;

        // The STATUS header is matched by substring, so any status text containing 200 or 600
        // takes those branches; a missing header is handled as a failure.
        if (www.responseHeaders != null && www.responseHeaders.ContainsKey("STATUS"))
        {
            string status = www.responseHeaders["STATUS"];
            if (status.Contains("200"))
            {
                if (ParseServerPath(www.text))
                {
                    if (onServerPathSuccess != null)
                    {
                        onServerPathSuccess();
                    }
                }
                else
                {
                    if (onServerPathFailed != null)
                    {
                        onServerPathFailed();
                    }
                }
            }
            else if (status.Contains("600"))
            {
                // Status 600 stores the body as upgrade information, shows the upgrade prompt, and
                // then still reports failure.
                upgradeJson = www.text;
                CloudNet.UpgradeTest();

                if (onServerPathFailed != null)
                {
                    onServerPathFailed();
                }
            }
            else
            {
                ServerPathError();
            }
        }
        else
        {
            ServerPathError();
        }
    }

    private static void ServerPathError()
    {
        BraneVioConfig.ParseJson(string.Empty); // 使用預設設定遊玩
        // With showError, one alert action retries with the same callbacks and the other reports
        // failure; without it, failure is reported at once.
        if(showServerPathError){
            Alert.Init(Localization.Get("network-error"), () => {
                GetServerPath(onServerPathSuccess, onServerPathFailed, showServerPathError);
            }, () => {
                if(onServerPathFailed != null){
                    onServerPathFailed();
                }
            });
        }else if(onServerPathFailed != null){
            onServerPathFailed();
        }
    }

    private static bool ParseServerPath(string response)
    {
        bool result = false;

        try
        {
            var msg = JsonConvert.DeserializeObject<ServerPath>(response);
            // Command "0" is success and "1" is maintenance. Any other command shows the server's
            // message or a generic network alert, and every case except success returns false.
            if (msg.Command == "0")
            {
                // Production and test take every URL from the reply; dev and local keep URLs
                // already set on the object and fill only the empty ones.
                if (instance.launcherType != LaumcherType.dev && instance.launcherType != LaumcherType.local)
                {
                    instance.accountServer = msg.AccountServer;
                    instance.iapServer = msg.IAPServer;
                    instance.gameServer = msg.GameServer;
                    instance.trackingServer = msg.TrackingServer;
                }
                else
                {
                    if (instance.accountServer == string.Empty) instance.accountServer = msg.AccountServer;
                    if (instance.iapServer == string.Empty) instance.iapServer = msg.IAPServer;
                    if (instance.gameServer == string.Empty) instance.gameServer = msg.GameServer;
                    if (instance.trackingServer == string.Empty) instance.trackingServer = msg.TrackingServer;
                }

                BraneVioConfig.ParseJson(response);
                GameServerListWin.LoadGameServer();
                // The payment bridge reaches the IAP server named here, for this game's id.
                if (PurchaseBridge.instance != null) PurchaseBridge.Init(instance.iapServer, instance.gameServer, BuildSettings.instance.BraneVioID);

                result = true;
                // Marking the time here starts the 60-second window of hasServerPath.
                instance.lastLoadServerPath = DateTime.Now;
                
                //Tracking的遊戲日期
                string trackingDate = Grid.GetGameConfig<string>("tracking_ui_start_date", "2018-06-05");
                // The tracking start date comes from game config, with a fixed fallback when the
                // key is absent.
                MyTracking.instance.SetTrackUIDate(DataParser.ParseDateTime(trackingDate));
            }
            else if (msg.Command == "1")
            {
                Alert.Init(Localization.Get("server-maintain"));
            }
            else if (!string.IsNullOrEmpty(msg.Message))
            {
                Alert.Init(msg.Message);
            }
            else
            {
                Alert.Init(Localization.Get("network-error"));
            }
        }
        catch (System.Exception e)
        {
            // Malformed JSON or a failure in the steps above is logged and shown as a network
            // alert instead of propagating.
            Debug.LogError(e);
            Alert.Init(Localization.Get("network-error"));
        }

        return result;
    }

    //--------------------------------------------------------------------------
    // 寄送請求
    static IEnumerator Routine(WWWForm form, System.Action<string> success, System.Action<string> error, bool inQueue = false, string url = null)
    {
        // inQueue shows a loading indicator for the request's duration; every account and user
        // method in this class passes true.
        if (inQueue)
        {
            Loading.Show();
        }

        if (url == null)
        {
            url = instance.accountServer;
        }

        WWW www = new WWW(url, form);
        yield return www;

        if (inQueue)
        {
            Loading.Hide();
        }

        if (!string.IsNullOrEmpty(www.error)) Debug.LogWarning("CloudNet error: " + www.error);
        if (instance.showText) print(www.text);

        // Routes by the STATUS header: a value containing 200 passes the body to success, and any
        // other value passes the body to error. A missing header passes the string network-error
        // instead of a body.
        if (www.responseHeaders.ContainsKey("STATUS"))
        {
            string status = www.responseHeaders["STATUS"];
            if (status.Contains("200"))
            {
                if (success != null) success(www.text);
            }
            else
            {
                if (error != null) error(www.text);
            }
        }
        else if (error != null)
        {
            error("network-error");
        }
    }

    public static void Login(string account, string password, System.Action<string> success = null, System.Action<string> error = null)
    {
        // 加密密碼
        password = MyUtils.Encrypt(password);

        WWWForm form = new WWWForm();
        form.AddField("cmd", "account=>login");
        form.AddField("account", account);
        form.AddField("password", password);
        // Ties the login to this install's id from AccountData.UDID, which is created and stored
        // on first use.
        form.AddField("deviceid", AccountData.UDID);
        instance.StartCoroutine(Routine(form, success, error, true));
    }



    // 檢查 E-mail
    public static void CheckEmail(string email, System.Action<string> success = null, System.Action<string> error = null)
    {
        WWWForm form = new WWWForm();
        form.AddField("cmd", "account=>check_email");
        form.AddField("email", email);
        instance.StartCoroutine(Routine(form, success, error, true));
    }

    // 檢查手機
    public static void CheckPhone(string phone, System.Action<string> success = null, System.Action<string> error = null)
    {
        WWWForm form = new WWWForm();
        form.AddField("cmd", "account=>check_phone");
        form.AddField("phone", phone);
        instance.StartCoroutine(Routine(form, success, error, true));
    }

    public static void RegisterByEmail(
        string email, string password, string emailCode,
        System.Action<string> success = null,
        System.Action<string> error = null)
    {
        // 加密密碼
        password = MyUtils.Encrypt(password);

        // 伺服器註冊
        WWWForm form = new WWWForm();
        form.AddField("cmd", "account=>register_by_email");
        form.AddField("email", email);
        form.AddField("password", password);
        form.AddField("email_code", emailCode);
        form.AddField("deviceId", AccountData.UDID);
        instance.StartCoroutine(Routine(form, success, error, true));
    }

    public static void RegisterByPhone(
        string phone, string password, string smsCode,
        System.Action<string> success = null,
        System.Action<string> error = null)
    {
        // 加密密碼
        password = MyUtils.Encrypt(password);

        // 伺服器註冊
        WWWForm form = new WWWForm();
        form.AddField("cmd", "account=>register_by_phone");
        form.AddField("phone", phone);
        form.AddField("password", password);
        form.AddField("sms_code", smsCode);
        form.AddField("deviceId", AccountData.UDID);
        instance.StartCoroutine(Routine(form, success, error, true));
    }

    // 要求註冊驗證碼
    public static void RequestSmsCode(
        string phone,
        System.Action<string> success = null,
        System.Action<string> error = null)
    {
        WWWForm form = new WWWForm();
        form.AddField("cmd", "account=>request_sms_code");
        form.AddField("phone", phone);
        instance.StartCoroutine(Routine(form, success, error, true));
    }

    // 要求註冊驗證碼
    public static void RequestEmailCode(
        string email,
        System.Action<string> success = null,
        System.Action<string> error = null)
    {
        WWWForm form = new WWWForm();
        form.AddField("cmd", "account=>request_email_code");
        form.AddField("email", email);
        instance.StartCoroutine(Routine(form, success, error, true));
    }

    // 修改密碼
    public static void ResetPasswordByPhone(
        string phone, string password, string smsCode,
        System.Action<string> success = null,
        System.Action<string> error = null)
    {
        // 加密密碼
        password = MyUtils.Encrypt(password);

        WWWForm form = new WWWForm();
        form.AddField("cmd", "account=>reset_password_by_phone");
        form.AddField("phone", phone);
        form.AddField("password", password);
        form.AddField("sms_code", smsCode);
        form.AddField("deviceId", AccountData.UDID);
        instance.StartCoroutine(Routine(form, success, error, true));
    }

    public static void ResetPasswordByEmail(
        string email, string password, string emailCode,
        System.Action<string> success = null,
        System.Action<string> error = null)
    {
        // 加密密碼
        password = MyUtils.Encrypt(password);

        WWWForm form = new WWWForm();
        form.AddField("cmd", "account=>reset_password_by_email");
        form.AddField("email", email);
        form.AddField("password", password);
        form.AddField("email_code", emailCode);
        form.AddField("deviceId", AccountData.UDID);
        instance.StartCoroutine(Routine(form, success, error, true));
    }

    // 綁定手機號碼
    public static void BindPhone(
        string phone, string password, string smsCode,
        System.Action<string> success = null,
        System.Action<string> error = null)
    {
        // 加密密碼
        password = MyUtils.Encrypt(password);

        WWWForm form = new WWWForm();
        form.AddField("cmd", "user=>bind_phone");
        // The user=> commands identify the account by the stored AccountData.Account, so they
        // expect a completed login; with none, the id field is empty.
        form.AddField("id", AccountData.Account);
        form.AddField("phone", phone);
        form.AddField("sms_code", smsCode);
        form.AddField("password", password);
        instance.StartCoroutine(Routine(form, success, error, true));
    }

    // 修改 E-mail
    public static void ModifyEmail(
        string email, string password, string emailCode,
        System.Action<string> success = null,
        System.Action<string> error = null)
    {
        // 加密密碼
        password = MyUtils.Encrypt(password);

        WWWForm form = new WWWForm();
        form.AddField("cmd", "user=>modify_email");
        form.AddField("id", AccountData.Account);
        form.AddField("email", email);
        form.AddField("password", password);
        form.AddField("email_code", emailCode);
        instance.StartCoroutine(Routine(form, success, error, true));
    }

    // 修改密碼
    public static void ModifyPassword(
        string oldPassword, string newPassword,
        System.Action<string> success = null,
        System.Action<string> error = null)
    {
        // 加密密碼
        oldPassword = MyUtils.Encrypt(oldPassword);
        // Both passwords pass through the same MyUtils.Encrypt step used by every other password
        // field in this class.
        newPassword = MyUtils.Encrypt(newPassword);

        WWWForm form = new WWWForm();
        form.AddField("cmd", "user=>modify_password");
        form.AddField("id", AccountData.Account);
        form.AddField("old_password", oldPassword);
        form.AddField("new_password", newPassword);
        instance.StartCoroutine(Routine(form, success, error, true));
    }
    
}

//--------------------------------------------------------------------------
// server path
public class ServerPath
{
    /// <summary>
    /// Command is a string code: "0" is success and "1" is maintenance, both handled in
    /// ParseServerPath.
    /// </summary>
    public string Command;
    public string Message;
    public string AccountServer;
    public string GameServer;
    public string IAPServer;
    public string TrackingServer;
    public string Upgrade;
}

//--------------------------------------------------------------------------
// game server list
public class LobbyServer
{
    public string remote;
    public int num;
    public int max;
    public int ping;

    /// <summary>
    /// JsonIgnore keeps the derived ip out of serialized JSON.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public string ip
    {
        get
        {
            int start = remote.IndexOf("//") + 2;
            int end = remote.IndexOf(":", start);
            return remote.Substring(start, end - start);
        }
    }
}
