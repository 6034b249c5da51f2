/*
 * Runs the lobby screen: its buttons play a sound and then open popups, switch pages or start
 * matchmaking through the socket client. Awake wires the button handlers and the localization
 * hook. Start makes sure a friend list panel exists. OnEnter refreshes the hero, chests, friends,
 * activity buttons and wish board, then rejoins an unfinished room or starts an automated test.
 * While the page is enabled, notification-center events drive partial refreshes, and OnChangeView
 * picks which one-time popup to show when the lobby comes to the front. Update polls ping, season
 * state and donate cards every frame.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class LobbyPage : MonoBehaviour {
    public UILabel lag;
    public GameObject flag;
    public UISprite spr_player_icon;
    public LobbyHeroAnim spr_hero;
    public HaloDisplay halo_display;
    public UIButton leaderboard_btn;
    public UIButton shop_btn;
    public UIButton hero_btn2;
    public UIButton troop_btn;
    public UIButton clan_btn;
    public UIButton friend_btn;
    public UIButton freeGold_btn;
    public UIButton free_btn;
    public UIButton private_btn;
    public UIButton embattle_btn;
    public UIButton challenge_btn;
    public UIButton live_btn;
    public UIButton package_btn;
    public UIButton explore_btn;
    public WishBoard wishBoard;
    public UIGrid gridActivity;
    public UIScrollView scrollActivity;
    public ActivityCell activityCell;
    
    /// <summary>
    /// Activity button cells are taken from this container by RefreshActivityView: Reset at the
    /// start, one GetObject/MoveNext per shown button, then UnifyRest at the end.
    /// </summary>
    private ListContainer<ActivityCell> cell_container;

    public FriendList friend_list_panel;
    public Chest[] chests;
    public ChestWin chest_win;
    public PlayerBoard playerboard;

    private static LobbyPage _instance;

    /// <summary>
    /// The page is found through HUD on first access and cached; while FindObject returns null,
    /// every access searches again.
    /// </summary>
    public static LobbyPage instance {
        get {
            if (_instance == null) {
                _instance = HUD.instance.FindObject<LobbyPage>();
            }
            return _instance;
        }
    }

    void Awake() {
        // The flag is a plain GameObject, so it uses UIEventListener, which passes the clicked
        // object; that is why ShowStatus takes an optional GameObject.
        UIEventListener.Get(flag).onClick += ShowStatus;
        shop_btn.onClick.Add(new EventDelegate(ShowShop));
        leaderboard_btn.onClick.Add(new EventDelegate(ShowLeaderboard));
        friend_btn.onClick.Add(new EventDelegate(OnClickFriendButton));
        hero_btn2.onClick.Add(new EventDelegate(ShowTroopInfo));
        troop_btn.onClick.Add(new EventDelegate(ShowTroopArrayView));
        free_btn.onClick.Add(new EventDelegate(FreeBattle));
        private_btn.onClick.Add(new EventDelegate(PrivateBattle));
        embattle_btn.onClick.Add(new EventDelegate(EmbattleGame));
        challenge_btn.onClick.Add(new EventDelegate(ChallengeBattle));
        clan_btn.onClick.Add(new EventDelegate(ShowClan));
        package_btn.onClick.Add(new EventDelegate(ShowPackage));
        explore_btn.onClick.Add(new EventDelegate(Explore));
        live_btn.onClick.Add(new EventDelegate(ShowLive));

        // Built here because OnEnter and OnLocalize both call RefreshActivityView, which needs the
        // container to exist.
        cell_container = new ListContainer<ActivityCell>(activityCell, true, null);

        // Paired with the removal in OnDestroy so a destroyed page no longer receives language
        // changes.
        Localization.onLocalize += OnLocalize;
    }

    void OnDestroy() {
        Localization.onLocalize -= OnLocalize;
    }

    private void Start() {
        // When no panel was assigned, a copy of FriendList.instance is created under this page at
        // x = 3000, and its cover background is hidden.
        if (friend_list_panel == null) {
            friend_list_panel = GameObjectPool.Instantiate<FriendList>(FriendList.instance.gameObject, transform, new Vector3(3000, 0, 0));
            friend_list_panel.cover_bg.gameObject.SetActive(false);
        }
        freeGold_btn.gameObject.SetActive(false);
    }

    void OnEnter() {
        // The chest window is cancelled first so it does not stay open over a freshly entered
        // lobby.
        chest_win.ClickCancel();
        NewPlayerTracking.Event("F_Lobby");

        PlayBGM();
        // Classic-mode changes then restart the lobby music through the same PlayBGM choice.
        SoundManager.onClassicChanged = PlayBGM;

        free_btn.isEnabled = private_btn.isEnabled = true;

        if (PlayerData.instance != null) {
            RefreshHeroIcon();
            // Friend handlers are subscribed only when friendsInfo is loaded, because
            // RefreshFriendCount iterates it directly.
            if (PlayerData.instance.friendsInfo != null) {
                PlayerData.instance.onFriendsChange += RefreshFriendCount;
                PlayerData.instance.onFriendsInfo += RefreshFriendCount;
                RefreshFriendCount();
            }
            SetChest();
        }

        playerboard.OnDataChange();

        RefreshActivityView();
        wishBoard.Refresh();

        RoomPage.RoomSettingInit();

        // A non-empty playingRoom means the player still belongs to a room, so the client rejoins
        // it instead of staying idle in the lobby.
        if (!string.IsNullOrEmpty(PlayerData.instance.playingRoom)) {
            WebSocketClient.instance.JoinRoom(PlayerData.instance.playingRoom);
        } else {
            if (HUD.instance.isAutoTest) {
                // In auto-test mode the third command-line argument (index 2) is read as a
                // GameMode number, and mode 1 is used when it is absent. For example, arguments
                // "app -x 2" give mode 2. A non-numeric value makes Convert.ToInt32 throw.
                int mode = 1;
                string[] cmds = Environment.GetCommandLineArgs();
                if (cmds.Length > 2) {
                    mode = Convert.ToInt32(cmds[2]);
                }
                WebSocketClient.instance.AutoTest((GameMode)mode);
            }
        }
    }

    /// <summary>
    /// Binds each chest slot to the chestList entry with the same index, or to null when the list
    /// is shorter than the slots. It also finds the earliest unlocking time among all slots, to use
    /// for one reminder.
    /// </summary>
    public void SetChest() {
        DateTime lastTime = new DateTime();
        Chest lastChest = null;
        for(int i=0; i<chests.Length; i++) {
            Chest chest = chests[i];
            ChestInfo info = i >= PlayerData.instance.chestList.Count ? null : PlayerData.instance.chestList[i];
            chest.SetChestInfo(info);

            // notification
            DateTime t = chest.GetUnlockingTime();
            // The first chest seeds the minimum, and later chests replace it only if strictly
            // earlier. For example, times 10:00, 09:30 and 11:00 leave 09:30, from the second
            // slot.
            if (lastChest == null || t < lastTime) {
                lastTime = t;
                lastChest = chest;
            }
        }

        // notification
        if (lastTime > DateTime.Now) {
            // Only a time still in the future schedules the reminder, under notification id 1.
            MobileNative.ScheduleLocalNotification(1, Localization.Get("notif-chest-opened"), lastTime);
        }
    }

    /// <summary>
    /// Counts friends whose online flag is set by scanning the friendsInfo values; friendsInfo must
    /// not be null here.
    /// </summary>
    void RefreshFriendCount() {
        int cnt = 0;
        foreach (ServerPlayer p in PlayerData.instance.friendsInfo.Values) {
            if (p.online) {
                cnt++;
            }
        }
    }

    public void FreeBattle() {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        // During the tutorial, choosing free match is announced so the tutorial can react, and
        // matchmaking then continues as usual.
        if (TutorialManager.Instance.InTutorial) {
            NotificationCenter.Instance.Notify(NotificationID.SELECT_FREE_MATCH);
        }

        var range = (int)Grid.GetGameConfig("newhand_battle_range");
        // Players with fewer battles than newhand_battle_range are enlisted straight into 1v1. For
        // example, a range of 5 and 3 battles enlists directly. Others get BattleAndReadyWin in
        // BATTLE mode.
        if(PlayerData.instance.battleNum < range) {
            WebSocketClient.instance.Enlist(GameMode.MODE_1V1);
        } else {
            BattleAndReadyWin w = MyPage.RootPopUp("BattleAndReadyWin").GetComponent<BattleAndReadyWin>();
            if (w != null) {
                w.SetMode(BattleAndReadyWin.Mode.BATTLE);
            }
        }
    }

    public void PrivateBattle() {
        int limit = (int)Grid.GetGameConfig("private_match_level_limit");
        // The level gate runs before the sound, so a blocked player hears nothing and only sees
        // the alert.
        if(PlayerData.instance.lv < limit) {
            Alert.Init(Localization.Format("feature-limit-level", limit));
            return;
        }

        SoundManager.PlaySFX("Sounds/sfx/decide");
        // The popup opens only when the list request reports success, and the callback returns
        // that same flag.
        WebSocketClient.instance.PrivateMatchList((s) => {
            if(s) {
                MyPage.RootPopUp("BattlePrivate");
                return true;
            }
            return false;
        });

    }

    public void EmbattleGame() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        var maxrange = (int)Grid.GetGameConfig("embattle_limit_level");
        // Unlike PrivateBattle, the click sound has already played when this gate blocks.
        if (PlayerData.instance.lv < maxrange) {
            Alert.Init(Localization.Format("feature-limit-level", maxrange));
            return;
        }
        MyPage.RootPopUp("EmbattleStageWin");
    }

    public void ChallengeBattle() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        MyPage.RootPopUp("BattleChallenge");
    }

    public void ShowClan() {
        // The level gate applies only to players with no guild id (zero or below). A player below
        // guild_limit_level gets the limit text plus the clan hint and a tutorial notification,
        // then stops.
        if (PlayerData.instance.guildId <= 0) {
            int limit = (int)Grid.GetGameConfig("guild_limit_level");
            if (PlayerData.instance.lv < limit) {
                SoundManager.PlaySFX("Sounds/sfx/decide");

                Alert.Init(Localization.Format("feature-limit-level", limit)
                    + "\n\n" + Localization.Get("clan-feature-hint")
                );
                NotificationCenter.Instance.Notify(NotificationID.TUTORIAL_ONCLICK_LOBBY_GUILD);
                return;
            }
        }
        SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
        // A maintenance value of 1 blocks both clan pages. Otherwise guild members go to ClanPage
        // and everyone else goes to ClanListPage.
        if(ServerData.instance.guildMaintenance == 1) {
            Alert.Init(Localization.Get("guild-maintenance"));
        } else if(GuildData.instance.InGuild) {
            MyPage.RootSwitchTo("ClanPage");
        } else {
            MyPage.RootSwitchTo("ClanListPage");
        }
    }

    public void ShowPackage() {
        SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
        MyPage.RootSwitchTo("PackagePage");
    }

    public void Explore() {
        SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
        MyPage.RootSwitchTo("ExplorePage");
    }

    public void ShowLive() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        MyPage.RootSwitchTo("LiveWin");
    }

    public void ShowDailyTask() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        DailyTaskPage r = MyPage.RootPopUp("DailyTaskPage").GetComponent<DailyTaskPage>();
    }

    void Update() {

        // The server address is parsed on every frame; a gameServer that is not an absolute URI
        // makes the Uri constructor throw.
        var uri = new Uri(CloudNet.instance.gameServer);
        long ms = PingCenter.instance.GetPing(uri.Host);
        // A negative ping leaves the label showing the last value.
        if(ms >= 0) {
            lag.text = Localization.Format("ping", ms);
        }

        // Outside Chinese builds, a slow ping triggers the ping tutorial check on every frame
        // until that tutorial sequence is finished.
        if(!BuildSettings.instance.IsChinese && WebSocketClient.instance.IsPingSlow()) {
            if(!TutorialManager.Instance.IsTutorialFinished((int)TutorialCtrl.Sequence.PING))
                NotificationCenter.Instance.Notify(NotificationID.TUTORIAL_CHECK, TutorialManager.CONDITION_PING);
        }   

        if (ServerData.instance.isSeasonOver) {
            // The flag is cleared before the request so that one season end sends a single bonus
            // request rather than one per frame.
            ServerData.instance.isSeasonOver = false;
            WebSocketClient.instance.SeasonBonus();
        }

        GuildData.instance.CheckDonateCard(false);
    }

    public void CreateFreeGame(int num) {
        GameMode mode;
        // A count of 2 maps to 1v1, and 4 or any other number maps to 2v2. For example, 3 gives
        // MODE_2V2.
        switch(num) {
            case 2:
                mode = GameMode.MODE_1V1;
                break;
            case 4:
            default:
                mode = GameMode.MODE_2V2;
                break;
        }
        WebSocketClient.instance.Enlist(mode);
    }

    public void CreatePrivateGame(int mode, System.Action onComplete = null) {
        // onComplete is optional and runs only when the server reports success.
        WebSocketClient.instance.CreatePrivateMatch(mode, (s) => {
            if(s) {
                if(onComplete != null)
                    onComplete();
                return true;   
            }
            return false;
        });
    }

    void OnEnable() {
        // Every listener added here is removed in OnDisable, so events reach the page only while
        // it is enabled.
        WebSocketClient.instance.onRewardList += OnRewardList;

        NotificationCenter.Instance.AddListener(NotificationID.ENTER_ACTIVITY_VIEW, OnEnterActivityView);
        NotificationCenter.Instance.AddListener(NotificationID.SNATCH_INFO, OnActivityUpdate);
        NotificationCenter.Instance.AddListener(NotificationID.ACTIVITY, OnActivityUpdate);
        NotificationCenter.Instance.AddListener(NotificationID.VIEW_BRING_TO_FRONT, OnChangeView);
        NotificationCenter.Instance.AddListener(NotificationID.FRIEND_BTN_CHANGE_TO_LAYER, OnChangeFriendBtnLayer);
        NotificationCenter.Instance.AddListener(NotificationID.HALO_INFO_CHANGED, OnHaloInfoChanged);
        NotificationCenter.Instance.AddListener(NotificationID.FRIEND_TAB_CLOSE, OnFriendViewClose);
    }   

    void OnDisable() {
        NotificationCenter.Instance.RemoveListener(NotificationID.ENTER_ACTIVITY_VIEW, OnEnterActivityView);
        NotificationCenter.Instance.RemoveListener(NotificationID.SNATCH_INFO, OnActivityUpdate);
        NotificationCenter.Instance.RemoveListener(NotificationID.ACTIVITY, OnActivityUpdate);
        NotificationCenter.Instance.RemoveListener(NotificationID.VIEW_BRING_TO_FRONT, OnChangeView);
        NotificationCenter.Instance.RemoveListener(NotificationID.FRIEND_BTN_CHANGE_TO_LAYER, OnChangeFriendBtnLayer);
        NotificationCenter.Instance.RemoveListener(NotificationID.HALO_INFO_CHANGED, OnHaloInfoChanged);
        NotificationCenter.Instance.RemoveListener(NotificationID.FRIEND_TAB_CLOSE, OnFriendViewClose);

        // The client is checked for null before unsubscribing from the reward list.
        if(WebSocketClient.instance != null)
            WebSocketClient.instance.onRewardList -= OnRewardList;
    }

    void OnFriendViewClose(Notification no) {
        wishBoard.Refresh();
    }

    void OnHaloInfoChanged(Notification no) {
        RefreshHeroIcon();
    }

    void OnEnterActivityView(Notification no) {
        // Entering the activity view closes the friend panel only if it is open, since CloseView
        // is not called otherwise.
        if(friend_list_panel.IsOpen()) {
            friend_list_panel.CloseView();
        }
    }

    void OnActivityUpdate(Notification no) {
        RefreshActivityView();
    }

    void OnRewardList() {
        // Offline rewards pop up only if some are pending and the lobby, matched by this object's
        // name, is the top view.
        if (PlayerData.instance.rewardList.Count > 0 && MyUtils.IsTopView(gameObject.name)) {
            MyPage.RootPopUp("OfflineRewardWin");
        }
    }

    public void JoinPrivateGame(string roomName) {
        // On success the top popup is closed. On failure the private list is requested again so it
        // reflects the current rooms.
        WebSocketClient.instance.JoinPrivateMatch(roomName, (s) => {
            if(s) {
                MyPage.RootPopDown();
                return true;
            }
            NotificationCenter.Instance.Notify(NotificationID.GET_PRIVATE_LIST);
            return false;
        });
    }

    void PlayBGM() {
        // Classic sound mode picks the sd_title track and any other mode picks 15-wein; the 2 is
        // passed through to PlayBGM.
        SoundManager.PlayBGM("Sounds/bgm/" + (SoundManager.isClassic ? "sd_title" : "15-wein"), 2);
    }

    void LeaveLobby(GameObject go) {
        HUD.instance.LeaveLobby();
    }

    void ShowLeaderboard() {
        SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
        MyPage.RootSwitchTo("LeaderboardPage");
    }

    void OnClickFriendButton() {
        // Toggles the panel, with the off sound when closing and the on sound when opening.
        if (friend_list_panel.IsOpen()){
            friend_list_panel.CloseView();
            SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
        } else {
            friend_list_panel.OpenView();
            NotificationCenter.Instance.Notify(NotificationID.OPEN_FRIEND_LIST);

            SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
        }
    }

    public void ShowNewbiePack() {
        MyPage.RootPopUp("NewhandPackWin");
    }

    public void CheckIn() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        GameObject go = MyPage.RootPopUp("FreeBonusWin");
        FreeBonusWin win = go.GetComponent<FreeBonusWin>();
        if(win != null) {
            // The bonus window opens on its first tab, index 0.
            win.SetInitTab(0);
        }
    }

    public void OnLobbyIdle() {
        // Pending offline rewards take priority. Otherwise the tutorial is checked, and the wish
        // board refreshes only outside the tutorial.
        if(PlayerData.instance.rewardList.Count > 0) {
            MyPage.RootPopUp("OfflineRewardWin");
        } else {
            NotificationCenter.Instance.Notify(NotificationID.TUTORIAL_CHECK);
            if(!TutorialManager.Instance.InTutorial) {
                wishBoard.Refresh();
            }
        }
    }

    void ShowShop() {
        SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
        ShopTabPage win = MyPage.RootPopUp("ShopWin").GetComponent<ShopTabPage>();
        if (win != null) {
            win.SetCurTab(ShopTabPage.TabID.SHOP);
        }
    }

    public void ShowStatus(GameObject go=null) {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // The static isOther flag is cleared before StatusWin opens.
        StatusWin.isOther = false;
        MyPage.RootPopUp("StatusWin");
    }

    // Hero&troop
    public void ShowTroopInfo() {
        // Switches to TroopTabPage first, then sends the hero and troop list notifications.
        SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
        MyPage.RootSwitchTo("TroopTabPage");
        NotificationCenter.Instance.Notify(NotificationID.OPEN_HERO_LIST);
        NotificationCenter.Instance.Notify(NotificationID.OPEN_TROOP_LIST);
    }

    void ShowTroopArrayView() {
        SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
        MyPage.RootSwitchTo("TroopTabPage");
        NotificationCenter.Instance.Notify(NotificationID.OPEN_HERO_LIST);
        NotificationCenter.Instance.Notify(NotificationID.OPEN_TROOP_LIST);
    }

    void CloseAllTabView() {
        friend_list_panel.CloseView();
    }
    

    public void RefreshHeroIcon() {
        // A trial hero with a positive id overrides the current hero for the lobby model and its
        // position, but the round icon always uses currentHero. For example, trial id 7 with
        // current hero 3 shows model 7 and icon "troop_3_circle".
        int heroID = PlayerData.instance.trialHero != null && PlayerData.instance.trialHero.id > 0 ? PlayerData.instance.trialHero.id : PlayerData.instance.currentHero;

        spr_hero.SetHeroID(heroID);
        Vector2 pos = CustomProperty.instance.GetLobbyHeroPos(heroID);
        spr_hero.transform.localPosition = pos;

        // sprite icon
        spr_player_icon.spriteName = String.Format("troop_{0}_circle", PlayerData.instance.currentHero);

        // halo
        HaloInfo haloInfo = PlayerData.instance.selectHaloInfo;
        if(haloInfo != null) {
            HaloEffectData haloData = Singleton<HaloConfig>.Instance.GetConfig(haloInfo.id);
            // The evolve level comes from the halo's energy. Only a level above zero displays a
            // halo prefab; level zero or no selected halo clears the display.
            int evolv = haloData.GetEvoLv(haloInfo.energy);
            if(evolv > 0) {
                string haloPath = HaloConfig.GetHaloPrefabPath((int)haloData.id, evolv);
                halo_display.Display(haloPath);
            } else {
                halo_display.Clear();
            }
        } else {
            halo_display.Clear();
        }
    }

    public void OnClickNewhandPack() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        MyPage.RootPopUp("NewhandPackWin");
    }

    void OnChangeView(Notification no) {
        string name = (string)no.GetInfo(0);
        // Only a front-view change naming this page's object is handled. The checks run in this
        // order: forced rename purchase, red packet, then the popup sequence.
        if (name.Equals(gameObject.name)) {
            if (PlayerData.instance.needRename) {
                NewPlayerTracking.Event("F_NameUI");
                PurchaseWin.Init2((int)ShopID.HERO_RENAME_1, Localization.Get("change-name"), "(rename)", 1);
            } else if (HUD.instance.HasRedpacket()) {
                HUD.instance.ProcessRedpacket();
            } else if (_isMessPopupEnable()) {
                // When popups are allowed, the newbie pack comes first, then check-in, each only
                // if not yet shown, and otherwise the idle handling.
                if (PlayerData.instance.CanNewhandPack() && !PlayerData.instance._has_newbie_shown)
                    ShowNewbiePack();
                else if (PlayerData.CanCheckIn && !PlayerData.instance._has_checkin_shown)
                    CheckIn();
                else
                    OnLobbyIdle();
            } else {
                // When popups are suppressed, both shown flags are set so neither popup appears
                // later in this session.
                PlayerData.instance._has_newbie_shown = true;
                PlayerData.instance._has_checkin_shown = true;
                OnLobbyIdle();
            }
        }
    }

    /// <summary>
    /// Players with no battles get false. Otherwise the key "{id}_ban_mess_popup" holds a ban end
    /// in DateTime ticks. An absent key or an unparsable value allows popups. A reached ban time
    /// deletes the key and allows them, and a future one returns false; for example, a ban ending
    /// at 12:00 checked at 11:00 returns false.
    /// </summary>
    bool _isMessPopupEnable() {
        if(PlayerData.instance.battleNum > 0) {
            string key = string.Format("{0}_ban_mess_popup", PlayerData.instance.id);
            if(PlayerPrefs.HasKey(key)) {
                try {
                    DateTime bantime = new DateTime(long.Parse(PlayerPrefs.GetString(key)));
                    DateTime servertime = ServerData.instance.LocalNow;
                    if(servertime >= bantime) {
                        PlayerPrefs.DeleteKey(key);
                        return true;
                    }
                } catch {
                    return true;
                }
            } else {
                return true;
            }
        }
        return false;
    }

    void OnChangeFriendBtnLayer(Notification no) {
        if (no.id != NotificationID.FRIEND_BTN_CHANGE_TO_LAYER) { return; }

        int depth = (int)no.GetInfo(0);
        // A negative depth returns the friend button to this page. Otherwise the button moves into
        // pan_friend, which takes that depth.
        if (depth < 0) {
            // The objects are switched off and on around each reparent so that the button is
            // re-enabled under its new parent.
            friend_btn.gameObject.SetActive(false);
            friend_btn.transform.SetParent(this.transform);
            friend_btn.gameObject.SetActive(true);
        } else {
            pan_friend.gameObject.SetActive(false);
            pan_friend.depth = depth;
            friend_btn.transform.SetParent(pan_friend.transform);
            pan_friend.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// This panel is the separate layer that OnChangeFriendBtnLayer moves the friend button into.
    /// </summary>
    public UIPanel pan_friend;

    /// <summary>
    /// Walks top button types 0 to 5 and gives each one that passes its checks the next pooled cell
    /// in order. Then it trims the unused cells and re-lays the grid and scroll view for the new
    /// count.
    /// </summary>
    void RefreshActivityView() {
        cell_container.Reset();
        DateTime t = new DateTime();
        for (int i = 0; i < 6; i++) {
            if (i == (int)ActivityCell.TopButtonType.SPECIAL) {
                continue;
            }
            // Index 0 is skipped only when there is no check-in task, no level task, no Alipay
            // activity and no type-18 activity.
            if (i == 0 && !PlayerData.instance.HasCheckinTask() && !PlayerData.instance.HasLevelTask()
                && !ActivityAlipayTab.HasAlipayActivity() && Grid.GetActivityByType(18) == null) {
                continue;
            }
            if (i == 4) {
                ActivityInfo aInfo = Grid.GetActivityByType(12);
                if (aInfo == null) {
                    continue;
                }
                // The activity's value1 holds an "expiry" in minutes, which is added to the
                // player's recorded time. For example, time 10:00 with expiry 90 gives 11:30, and
                // the button is shown while the server time is before 11:30.
                var param = DataParser.DeserializeObject<Dictionary<string, object>>(aInfo.value1);
                int expiry = Convert.ToInt32(param["expiry"]);
                // A player with no entry for this activity does not see the button.
                if (!PlayerData.instance.activity.ContainsKey(aInfo.id)) {
                    continue;
                }
                Dictionary<string, object> act_data = DataParser.ToObject<Dictionary<string, object>>(PlayerData.instance.activity[aInfo.id]);
                t = DataParser.ParseDateTime(act_data["time"]).AddMinutes(expiry);
                if (t < ServerData.instance.Now) {
                    continue;
                }
            }
            if (i == (int)ActivityCell.TopButtonType.NEWPLAYER && !PlayerData.instance.CanNewhandPack()) {
                continue;
            }
            ActivityCell cell = cell_container.GetObject();
            cell_container.MoveNext();
            cell.Initial((ActivityCell.TopButtonType)i);
            // t is assigned only in the index-4 branch, so this cell receives that computed
            // expiry, or the default DateTime if the branch has not run.
            if (i == (int)ActivityCell.TopButtonType.RECHARGE) {
                cell.expiryTime = t;
            }
        }
        cell_container.UnifyRest();
        gridActivity.Reposition();
        scrollActivity.ResetPosition();
    }

    /// <summary>
    /// On a language change, the views whose text comes from Localization are redrawn.
    /// </summary>
    private void OnLocalize()
    {
        playerboard.OnDataChange();
        RefreshActivityView();
        wishBoard.Refresh();
    }
}
