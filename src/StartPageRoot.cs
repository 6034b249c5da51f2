/*
 * Controls the start page: title, version label, settings and single-player buttons, and the
 * choice between the account selector view and the logged-in view. SetInfo is the central switch;
 * both child views and network callbacks feed StartPageInfoIn objects into it, and the last one is
 * kept in curInfo so language changes, server-path downloads and forced upgrades can replay it. A
 * logged-in info with the right entrance leads to EnterLobby, which starts the connection, and the
 * WebSocket onConnect event then moves on to the lobby. Ten quick taps on a hidden button toggle a
 * debug overlay drawn in OnGUI.
 */
using UnityEngine;

public class StartPageRoot : MonoBehaviour
{
    public UISprite spr_title;
    public UILabel lbl_version;
    public UILabel lbl_healthyGaming;
    public UIButton btn_single_game;
    public UIButton btn_setting;
    public UIButton btn_click;
    /// <summary>
    /// Tap counter for the debug toggle, lowered by one each second by ClickCheck.
    /// </summary>
    private int clickNum = 0;

    public StartPageSelector selectorView;
    public StartPageLogged loggedView;

    /// <summary>
    /// Last info passed to SetInfo; null until a view or callback supplies one.
    /// </summary>
    private StartPageInfoIn curInfo;

    public UISprite spr_single_game;
    /// <summary>
    /// Cleared after a failed server-path download so OnEnter stops hiding the single-game button
    /// and retrying on every entry; set again on success.
    /// </summary>
    private bool shouldGetServerPath = true;

    void Awake()
    {
        Singleton<LoginHelper>.Instance.Initial();

        // Child views call back through root, so it is set in Awake before their handlers can run.
        selectorView.root = this;
        loggedView.root = this;

        btn_click.onClick.Add(new EventDelegate(ClickClickBtn));
        btn_setting.onClick.Add(new EventDelegate(OnClickSetting));
        btn_single_game.onClick.Add(new EventDelegate(OnClickSingleGame));
        spr_single_game = btn_single_game.GetComponent<UISprite>();

        // Title sprite depends on the current language string; OnLocalize repeats the same check.
        spr_title.spriteName = Localization.language == "中文" ? "title_cn" : "title";
        lbl_healthyGaming.gameObject.SetActive(BuildSettings.instance.IsChinese);
        Localization.onLocalize += OnLocalize;

        WebSocketClient.instance.onConnect += OnConnect;

        Debug.LogFormat("{0}, {1}, {2}", AccountData.UDID, BuildSettings.instance.Channel, BuildSettings.instance.Commit);
        // ClickCheck runs every second, starting after one second, to decay the tap counter.
        InvokeRepeating("ClickCheck", 1f, 1f);
    }

    void OnDestroy()
    {
        // Both events live outside this object, so handlers are removed to stop calls into a
        // destroyed page.
        Localization.onLocalize -= OnLocalize;
        WebSocketClient.instance.onConnect -= OnConnect;
    }

    void OnLocalize()
    {
        // Only updates while visible; replaying curInfo rebuilds labels in the new language.
        if (gameObject.activeInHierarchy)
        {
            spr_title.spriteName = Localization.language == "中文" ? "title_cn" : "title";
            if (curInfo != null)
            {
                SetInfo(curInfo);
            }
        }
    }

    void OnEnter()
    {
        // Entry sequence: music and version, then SetInfo(null) hides both child views and shows
        // only the large offline button until real info arrives through view callbacks or
        // OnGetServerPathSuccess.
        PlayBGM();
        RefreshVersion();
        //防止刚登陆到了这个页面，SettingInfo竟然还没有下载下来
        SetInfo(null);
        //如未下载服务器路径  则进入按钮不可以点击
        if (!CloudNet.instance.hasServerPath && shouldGetServerPath)
        {
            //setInfo调用前	我们应该先禁用掉点击进入下一虚拟页面的功能
            //而setInfo完成后	点击进入下一页按钮被启用
            //此处只禁用了单机版，未禁用重新登录按钮
            //正常情况下获取服务器路径很快  但是在弱网情况下 很有可能会锁定游戏进程
            //禁用进入虚拟页面的按钮之前  SettingsInfo有两种状态 1.完成下载  2.未完成下载
            //如果是第一种情况 那么可以放心的点击　不会出现崩溃情况　此时HUD重连回调函数会被调用
            //如果是第二种情况 则正常等待SettingInfo下载完成
            btn_single_game.gameObject.SetActive(false);
            // On failure the button comes back and automatic fetches stop; on success
            // OnGetServerPathSuccess shows it again and replays curInfo.
            CloudNet.GetServerPath(OnGetServerPathSuccess, () => {
                shouldGetServerPath = false;
                btn_single_game.gameObject.SetActive(true);
            }, true);
        }
    }
    void OnEnable()
    {
        // Assigned, not added, so this page replaces any earlier classic-mode handler.
        SoundManager.onClassicChanged = PlayBGM;
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.FORCE_UPGRADE_APP, OnForceUpgradeApp);
    }
    
    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.FORCE_UPGRADE_APP, OnForceUpgradeApp);
    }

    public void SetInfo(StartPageInfoIn info)
    {
        curInfo = info;

        // Resets the single-game button to the server button's spot; loggedView.SetInfo may move
        // it again afterwards.
        btn_single_game.transform.localPosition = loggedView.btn_server.transform.localPosition;

        // Offline-only layout when there is no info, when no upgrade is pending and server data is
        // missing, or when multiplayer is off. A pending upgrade lets the flow continue without
        // server data.
        if (info == null || (!info.needVersionUpgrade && !CloudNet.instance.hasServerData) || !BraneVioConfig.Multi)
        {
            selectorView.gameObject.SetActive(false);
            loggedView.gameObject.SetActive(false);

            SetOfflineButtonSize(true);
            return;
        }

        SetOfflineButtonSize(false);

        if (info.isLogged)
        {
            // Goes to the lobby for a selector login that needs no server pick, or for any info
            // from the logged view's start button; otherwise the logged view is shown so a server
            // can be chosen.
            if ((info.entrance.Equals("StartPageSelector") && !info.needServerSelector) || info.entrance.Equals("StartPageLogged"))
            {
                EnterLobby(info.isGuest);
                return;
            }
            else
            {
                selectorView.gameObject.SetActive(false);
                loggedView.SetInfo(info);
                // changePos false keeps the position loggedView.SetInfo just set.
                SetOfflineButtonSize(false, false);
            }
        }
        else
        {
            loggedView.gameObject.SetActive(false);
            selectorView.SetInfo(info);

            // If no selector ended up visible, for example with multiplayer off, the offline
            // button becomes the main large button.
            if (!selectorView.active)
            {
                SetOfflineButtonSize(true);
                return;
            }
            else
            {
                SetOfflineButtonSize(false);
            }
        }
    }

    /// <summary>
    /// Large style is 444x122, white, at y -200; small is 424x102, gray 0.71, at y -107. The sprite
    /// sits on the button's own object, so moving it moves the button.
    /// </summary>
    void SetOfflineButtonSize(bool isLarge, bool changePos = true)
    {
        if (spr_single_game == null)
        {
            // Fetched again in case this runs before Awake has stored it.
            spr_single_game = btn_single_game.gameObject.GetComponent<UISprite>();
        }

        if (isLarge)
        {
            spr_single_game.width = 444;
            spr_single_game.height = 122;
            btn_single_game.defaultColor = Color.white;
            spr_single_game.color = Color.white;

            if (changePos)
            {
                spr_single_game.transform.localPosition = new Vector3(0f, -200f, 0f);
            }
        }
        else
        {
            spr_single_game.width = 424;
            spr_single_game.height = 102;
            var gray = new Color(0.71f, 0.71f, 0.71f);
            btn_single_game.defaultColor = gray;
            spr_single_game.color = gray;

            if (changePos)
            {
                spr_single_game.transform.localPosition = new Vector3(0f, -107f, 0f);
            }
        }
    }

    void OnClickSingleGame()
    {
        // Stops here when the upgrade test call returns true, so no sound or popup follows.
        if (CloudNet.UpgradeTest("99.9")) return;

        SoundManager.PlaySFX("Sounds/sfx/decide");

        if (BraneVioConfig.ShowAds)
        {
            AdBridge.instance.init(BraneVioConfig.GetString("ads", string.Empty));
        }

        // 最终新手教程到了战斗部分
        if (TutorialManager.Instance.GetUnfinishedTutorial(TutorialManager.CONDITION_BATTLE) != null)
        {
            // 「最终教程」或「3-3首通教程」没有完成时的处理
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_CHECK, TutorialManager.CONDITION_BATTLE);
        }
        // 没有做实名认证的情况下，打開验证窗口
        else if (BraneVioConfig.ShowRealname && !RealnameWin.isDone)
        {
            MyPage.RootPopUp("RealnameWin");
        }
        else
        {
            MyPage.RootPopUp("BattleSingle");
        }

        //如果之前下载服务器路径失败了 当玩家点击了单机游戏　则说明玩家愿意离线 此时需要再次请求服务器路径数据
        //如果下载成功 则SetInfo会被回调 完成必要的游戏初始化
        if (!CloudNet.instance.hasServerPath)
        {
            // Third argument is false here, unlike the fetches in OnEnter.
            CloudNet.GetServerPath(OnGetServerPathSuccess, null, false);
        }
    }

    void OnClickSetting()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        MyPage.RootPopUp("SettingsWin");
    }

	// 每秒减少一次点击次数
	void ClickCheck()
	{
		// Floors at zero.
		if (clickNum > 0) {
			clickNum--;
		}
	}
	void ClickClickBtn()
    {
		clickNum++;

		// Needs exactly ten: the counter rises by one per tap and falls by one per second, so ten
		// taps within about a second reach it, while two taps per second gain one net per second
		// and reach ten after about ten seconds. Both flags are set to the inverse of AdBridge's
		// current value, so they stay in step.
		if (clickNum == 10) {
			clickNum = 0;
			HUD.instance.debugUI = AdBridge.instance.debugUI = !AdBridge.instance.debugUI;
		}
    }

    void PlayBGM()
    {
        // Track depends on classic sound mode; reapplied through onClassicChanged.
        SoundManager.PlayBGM("Sounds/bgm/" + (SoundManager.isClassic ? "sd_title" : "01-main-theme"));
    }

    void RefreshVersion()
    {
        // Label is bundle version plus a space, then test-mode text and commit for the test
        // channel, or in Chinese builds a channel suffix for channels other than the two excluded
        // ones.
        lbl_version.text = BuildSettings.instance.BundleVersion;
        lbl_version.text += " ";
        if (BuildSettings.instance.Channel == "test")
        {
            lbl_version.text += string.Format("{0} {1}", Localization.Get("test-mode"), BuildSettings.instance.Commit);
        }
        else if (BuildSettings.instance.IsChinese)
        {
            //标记如果是官方打出来或者内部打出来的包
            if (BuildSettings.instance.Channel != "googleplay" && BuildSettings.instance.Channel != "appstore")
            {
                //标记分包
                if (BuildSettings.instance.Channel == "elvivia")
                {
                    lbl_version.text += "官方版";
                }
                else if (BuildSettings.instance.Channel == "baidu")
                {
                    lbl_version.text += "百度版";
                }
                else if (BuildSettings.instance.Channel == "qq")
                {
                    lbl_version.text += "腾讯版";
                }
                else if (BuildSettings.instance.Channel == "360")
                {
                    lbl_version.text += "360版";
                }
                else if (BuildSettings.instance.Channel == "xiaomi")
                {
                    lbl_version.text += "小米版";
                }
                else
                {
                    // Unlisted channels get their channel name plus the same suffix.
                    lbl_version.text += BuildSettings.instance.Channel + "版";
                }
            }

        }
    }

    /// <summary>
    /// createUser receives the info's isGuest flag. Device is set to UDID, tutorial state is reset
    /// and the server list loaded before HUD connects; the result returns through OnConnect.
    /// </summary>
    void EnterLobby(bool createUser)
    {
        if (BraneVioConfig.ShowAds)
        {
            AdBridge.instance.init(BraneVioConfig.GetString("ads", string.Empty));
        }

        AccountData.Device = AccountData.UDID;
        TutorialManager.Instance.Reset();
        GameServerListWin.LoadGameServer();
        HUD.instance.DoConnect(createUser);
    }

    void OnGetServerPathSuccess()
    {
        // Restores both the retry flag and the button hidden by OnEnter.
        shouldGetServerPath = true;
        btn_single_game.gameObject.SetActive(true);

        //测试模式下默认手动以未登录的游客模式登录
        if (HUD.instance.isAutoTest && curInfo != null)
        {
            // Auto test mode forces a logged-in guest with the logged view as entrance, so SetInfo
            // goes straight to the lobby; this applies only when curInfo is set.
            curInfo.isGuest = true;
            curInfo.isLogged = true;
            curInfo.entrance = "StartPageLogged";
        }

        SetInfo(curInfo);
        // After the replay, a logged multiplayer info that needs a server pick gets its server
        // cell refreshed now that path data exists.
        if (BraneVioConfig.Multi && curInfo != null && curInfo.isLogged && curInfo.needServerSelector)
        {
            loggedView.RefreshServerFlag();
        }
    }

    private void OnForceUpgradeApp(Notification no)
    {
        // Ignores notifications with other ids.
        if (no.id != NotificationID.FORCE_UPGRADE_APP) return;

        if (curInfo != null)
        {
            // The flag lets SetInfo pass its server-data check before the success path replays
            // curInfo; with curInfo null, SetInfo still shows only the offline button.
            curInfo.needVersionUpgrade = true;
        }
        OnGetServerPathSuccess();
    }

    void OnConnect()
    {
        // 设备唯一标识被提升为账号ID后，尝试开始新手玩家追踪
        NewPlayerTracking.Init();

        // 没有正在进行的房间游戏时，直接进入Lobby界面
        if (!(DFE.instance.gameRunning && Singleton<PlayerData>.Instance.playingRoom != null))
        {
            HUD.instance.GotoLobby();
        }
    }

    void OnGUI()
    {
        // Debug overlay; the first button shows device, account, session and channel, and logs out
        // when pressed.
        if (HUD.instance.debugUI)
        {
            if (GUI.Button(new Rect(0, 150, 320, 80),
                "device:" + AccountData.Device 
                + "\naccount:" + AccountData.Account + " session: " + AccountData.Session
                + "\nchannel:" + BuildSettings.instance.Channel
                ))
            {
                AccountData.Logout();
            }

            if (GUI.Button(new Rect(0, 250, 100, 50), "DeleteAll"))
            {
                // Clears every saved preference.
                PlayerPrefs.DeleteAll();
            }

            if (GUI.Button(new Rect(0, 300, 100, 50), "tChangeServer"))
            {
                PlayerPrefs.DeleteKey("Offline_2001");
            }

            if (GUI.Button(new Rect(0, 400, 100, 50), "Event"))
            {
                // Android-only: calls methods on the current activity's Application object through
                // JNI, which only works if that class defines them.
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject javaObj = jo.Call<AndroidJavaObject>("getApplication");
                javaObj.Call("trackEvent", "test");
            }

            if (GUI.Button(new Rect(0, 450, 100, 50), "Crash"))
            {
                AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject javaObj = jo.Call<AndroidJavaObject>("getApplication");
                javaObj.Call("crash");
            }
        }
    }
}
