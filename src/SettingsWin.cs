/*
 * Settings popup offering language choice, game server choice, a support contact, the build
 * version and an upgrade button. Awake caches the labels under the language and server buttons and
 * wires the handlers; Start builds one language button per known language from a template;
 * OnEnable decides which of the quit, server and upgrade controls appear each time the window
 * opens. Localized texts are refreshed through Localization.onLocalize for as long as the window
 * exists.
 */
using System;
using System.Linq;
using UnityEngine;

public class SettingsWin : MonoBehaviour
{
    public UIButton close_btn;
    public UIButton quit_btn;
    public UIButton language_btn;
    public GameObject languages;
    public UISprite languagesBG;
    public UIGrid languagesGrid;
    public GameObject language_template;
    public GameObject servers;
    public UIButton servers_btn;
    public UILabel email;
    public UISprite sprFlag;
    public UILabel versionLabel;
    public UIButton upgradeBtn;

    UILabel language_txt;
    UILabel server_txt;

    public static SettingsWin _instance;

    void Awake()
    {
        _instance = this;
        // Each button's first child must carry the UILabel it displays.
        language_txt = language_btn.transform.GetChild(0).GetComponent<UILabel>();
        server_txt = servers_btn.transform.GetChild(0).GetComponent<UILabel>();

        close_btn.onClick.Add(new EventDelegate(CloseBtn));
        quit_btn.onClick.Add(new EventDelegate(QuitBtn));
        EventDelegate.Add(language_btn.onClick, OnClickLanguages);
        UIEventListener.Get(languagesBG.gameObject).onClick += OnClickLanguagesBG;
        EventDelegate.Add(servers_btn.onClick, OnClickServers);
        EventDelegate.Add(upgradeBtn.onClick, OnClickUpgrade);
        Localization.onLocalize += OnLocalize;
        // Run once directly so the texts are filled before any language change happens.
        OnLocalize();
    }

    void OnLocalize()
    {
        email.text = Localization.Get("email") + ": support@studio.example";
        versionLabel.text = Localization.Format("current-version", BuildSettings.instance.BundleVersion);
    }

    void OnDestroy()
    {
        Localization.onLocalize -= OnLocalize;
    }

    void OnEnable()
    {
        // Quitting is offered only while connected and when the current page is not the room page.
        quit_btn.gameObject.SetActive(WebSocketClient.instance.IsConnected
                                      && MyPage.root.currentPage.gameObject.name != nameof(RoomPage));
        languages.gameObject.SetActive(false);
        language_txt.text = Localization.language;

        // Server choice is hidden on Chinese builds unless debugUI is on, and whenever the socket
        // is not connected.
        if ((BuildSettings.instance.IsChinese && !AdBridge.instance.debugUI) || !WebSocketClient.instance.IsConnected)
        {
            servers.SetActive(false);
        }
        else
        {
            servers.SetActive(true);
            ShowServer();
        }

        upgradeBtn.gameObject.SetActive(false);
        try
        {
            string buildVersion = BuildSettings.instance.BundleVersion;
            Version build = new Version(buildVersion);
            // The remote value defaults to the build's own version, so an unset key yields equal
            // versions and no button: build 1.2.0 against remote 1.3.0 shows it, 1.3.0 against
            // 1.3.0 does not. A malformed version string throws in the Version constructor and is
            // only logged, leaving the button hidden.
            string remote = BraneVioConfig.GetString("upgrade", buildVersion);
            Version remote_ = string.IsNullOrEmpty(remote) ? build : new Version(remote);
            if (build < remote_)
            {
                upgradeBtn.gameObject.SetActive(true);
                upgradeBtn.transform.GetChild(0).GetComponent<UILabel>().text = Localization.Format("upgrade-version", remote_);
            }
        }
        catch (Exception exp)
        {
            Debug.LogException(exp);
        }
    }

    void Start()
    {
        // The template goes back to the pool and serves only as the source for copies; each copy
        // is named after its language so OnClickLanguageBtn can read the choice from go.name.
        GameObjectPool.Recycle(language_template.gameObject);
        for (int i = 0; i < Localization.knownLanguages.Length; ++i)
        {
            string lang = Localization.knownLanguages[i];
            var go = GameObjectPool.Instantiate(language_template.gameObject, languagesGrid.transform, Vector3.zero);
            go.transform.GetChild(0).GetComponent<UILabel>().text = lang;
            go.name = lang;
            UIEventListener.Get(go.gameObject).onClick += OnClickLanguageBtn;
        }
        languagesGrid.Reposition();
    }

    void OnEnter()
    {
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.OPEN_SETTING);
    }

    void CloseBtn()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        MyPage.RootPopDown();
    }

    void QuitBtn()
    {
        CloseBtn();
        HUD.instance.LeaveLobby();
    }

    void OnClickLanguages()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        languages.gameObject.SetActive(true);
        var languageButtons = languagesGrid.GetChildList();
        for (int i = 0; i < languageButtons.Count; ++i)
        {
            var lang = languageButtons[i].GetComponent<UIButton>();
            // The button for the current language is disabled so it cannot be picked again.
            lang.isEnabled = lang.name != Localization.language;
        }
    }

    void OnClickLanguagesBG(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        languages.gameObject.SetActive(false);
    }

    void OnClickLanguageBtn(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        language_txt.text = Localization.language = go.name;
        languages.gameObject.SetActive(false);
    }

    void OnClickUpgrade()
    {
        var url = BraneVioConfig.GetString("build", string.Empty);
        if (!string.IsNullOrEmpty(url))
        {
            MobileNative.ShowApp(url);
        }
    }

    void ShowServer()
    {
        // A configured server tag wins; otherwise the connected socket's host is looked up in the
        // server list for its tag, and if that fails the label shows a choose-server prompt with
        // no flag.
        string serverTag = BraneVioConfig.GameServer;
        bool autoTag = true;
        var servers = GameServerListWin.ServerList;
        if (servers != null && string.IsNullOrEmpty(serverTag))
        {
            bool hasTag = false;
            // Load from previous connection
            if (WebSocketClient.instance.IsConnected)
            {
                var host = WebSocketClient.instance.GetServerHost();
                GameServerInfo info = null;
                if (!string.IsNullOrEmpty(host) && servers.TryGetValue(host, out info))
                {
                    serverTag = info.tag;
                    hasTag = true;
                }
            }

            if (!hasTag)
            {
                serverTag = Localization.Get("btn-choose-server");
                autoTag = false;
            }
        }
        if (autoTag)
        {
            sprFlag.gameObject.SetActive(true);
            // The flag comes from the first server whose tag matches.
            var info = servers?.Values.FirstOrDefault(info_ => info_.tag == serverTag);
            sprFlag.spriteName = MyUtils.GetCountrySprite(info?.flag);
        }
        else
        {
            sprFlag.gameObject.SetActive(false);
        }
        server_txt.text = serverTag;
    }

    void OnClickServers()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        var servers = MyPage.RootPopUp(nameof(GameServerListWin)).GetComponent<GameServerListWin>();
        // The label is refreshed through ShowServer once the server list window completes.
        servers.onComplete = ShowServer;
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.OPEN_SELECT_SERVER);
    }
}
