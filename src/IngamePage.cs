/*
 * Drives the in-battle HUD. On entry it lays out the troop buttons, resource labels, skill button,
 * chat bar, sounds and camera for the current game mode and for whether the local user is a
 * player, a viewer or a live watcher. Each frame it updates the round timer, selection sign,
 * resources, playback bar and manual-mode push line. Awake builds the buttons and wires clicks
 * once, OnEnable/OnDisable pair notification and reconnect handlers, and OnEnter/OnExit pair chat
 * and skill subscriptions. Chat goes out through the room client with rate limits and comes back
 * through MsgOutput as pooled scrolling labels or stamps.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections;
using System;
using System.Text.RegularExpressions;
using System.Linq;

/// <summary>
/// Awake publishes the one live instance through Instance. troopSelected maps each button slot to a
/// troop ID and is shared by OnEnter, Update and the click handlers, so it must be set by OnEnter
/// before Update reads it.
/// </summary>
public class IngamePage : MonoBehaviour
{
    public UILabel time_txt;
    public UILabel time_total_txt;
    public UISprite time_circle;
    /// <summary>
    /// OnEnter indexes this in parallel with hero_health_bars by seat position minus one, so both
    /// arrays need one entry per seat.
    /// </summary>
    public PlayerHUDInfo[] playerHeads;
    public IngameHeroInfo heroConfigPanel;
    public TroopTip tip;
    public UIInput input;
    public UIButton emoji_btn;
    public GameObject emoji_bar;
    public GameObject chat;
    public GameObject chat_team;
    public UIWidget chat_bg;
    public GameObject[] emojis;
    /// <summary>
    /// Element 0 is the parent lane for scrolling text messages. The other elements are stamp
    /// anchors indexed directly by the sender's seat position, and OnExit recycles the children of
    /// every element except the first.
    /// </summary>
    public Transform[] msgPos;
    /// <summary>
    /// Template button. Awake keeps it as slot 0 and clones it under the same parent for the other
    /// fifteen slots.
    /// </summary>
    public IngameTroopBtn tempBtn;
    /// <summary>
    /// Rebuilt in Awake rather than serialized. Slot i shows troopSelected[i], and slots past the
    /// selection get troop ID -1.
    /// </summary>
    [NonSerialized]
    [HideInInspector]
    public IngameTroopBtn[] btnz;
    public UIButton[] btn_gift;
    public IconBase[] icon_gift;
    public UISprite bottom_bar_spr;
    public UISlider record_progress;
    public UILabel time_now;
    public UILabel time_all;
    public GameObject gift_bar;

    /// <summary>
    /// Ordered troop IDs the local side can deploy. It comes from player data online, from saved
    /// preferences or a default offline, or from a tutorial preset. Array.IndexOf on it turns a
    /// selected troop ID into the slot the sign sits over.
    /// </summary>
    private int[] troopSelected;
	public UILabel selfMoney;
    public UILabel selfIncome;
    public UILabel selfPopulation;
    public UISprite sign;
    /// <summary>
    /// Stays null when sign has no ScaleSelf, in which case ScaleTroopSign does nothing.
    /// </summary>
    private ScaleSelf signScale;
    public UIButton gameWinResult;
    public UIButton gameLoseResult;
    public ParticleVector particleWin;
    public ParticleVector particleLose;
    public Transform resultShadow;
    public GiftConfirmView giftConfirmView;
    public GameObject gameStart;
    public UILabel arena_txt;
    public UITexture miniMap;
    public SkillHUD skill_hud;
    public SkillBtn btn_skill;
    public IngameLiveBoard liveBoard;

    // 人物按钮区域背景框、游戏设置按钮、游戏设置面板
    public UISprite spr_btnz_bg;
    public UIButton config_btn;
    public GameObject configPanelObj;
    public UIButton config_close_btn;
    public UIButton config_close_screen;
    public UIButton camera_set_btn;
    public UIButton game_quit_btn;
    public UILabel camera_set_lbl;

    // 阵形编辑所需控件
    public UIButton start_game_btn;
    public UILabel start_game_lbl;
    public UISprite remove_troop_spr;
    public UILabel embattle_hint_txt;

    // 放置范围相关
    public tk2dSprite range_texture;
    /// <summary>
    /// Pool of placement-area sprites cloned from range_texture. ScaleEmbattleRange hands one out
    /// per rectangle, and leftovers are deactivated through MoveAway.
    /// </summary>
    private ListContainer<tk2dSprite> range_container;

    // 手动推进线相关
    public tk2dSprite self_line;
    /// <summary>
    /// Per-frame step of the push line in Update, not scaled by frame time. For a left-side camera
    /// a rightward move steps by this value and a leftward move by twice it; a right-side camera
    /// swaps the two.
    /// </summary>
    public float line_speed = 0.02f;
    /// <summary>
    /// With a left-side camera the target never drops below the left limit; with a right-side
    /// camera it never exceeds the right limit. OnEnter also starts the line at its own side's
    /// limit.
    /// </summary>
    public float left_line_limit_X = -5f;
    public float right_line_limit_X = 5f;
    /// <summary>
    /// Target x for self_line, pushed by troop positions in Update. The drawn line eases toward it.
    /// </summary>
    private float linePosX;

    // 血条
    public HeroHealthBar[] hero_health_bars;

    /// <summary>
    /// Senders listed here are dropped by MsgOutput before any other check.
    /// </summary>
    public System.Collections.Generic.List<int> silentUserIDs = new System.Collections.Generic.List<int>();

    private System.Random random = new System.Random();

    /// <summary>
    /// Last values written to the resource labels. Update rewrites a label only when the live value
    /// differs, and OnEnter zeroes these so the first differing value forces a refresh.
    /// </summary>
    private float _last_income = 0;
    private int _last_money = 0;
	private int _last_population = 0;
    public bool noWatchers { get; set; }    // 不设置默认为false，只有特训自我测试时使用
    public bool noGiftInfo { get; set; }    // 不设置默认为false，只有特训自我测试时使用

    /// <summary>
    /// Minimum seconds between sent emojis; typed chat needs five. Both compare Time.time with the
    /// last send, which OnEnter resets to 0 so the first send is not held back once the game clock
    /// has passed the interval.
    /// </summary>
    private const float EMOJI_INTERVAL = 0.15f;
	private float lastPopEmojiTime;
	private const float CHAT_INTERVAL = 5f;
	private float lastChatTime;

    private static IngamePage _instance;

    public static IngamePage Instance {
        get {
            return _instance;
        }
    }

    /// <summary>
    /// The format and the pattern round-trip a stamp as a chat message: EmojiPop sends "[emoji:3]"
    /// for stamp 3. MsgOutput matches the whole message, and the pattern accepts exactly one digit,
    /// so only stamps 0 to 9 are recognised.
    /// </summary>
    public static readonly string EMOJI_FORMAT = "[emoji:{0}]";
    public static readonly Regex EMOJI_PATTERN = new Regex(@"^\[emoji:(\d)\]$");

    /// <summary>
    /// These values are sent as the channel number in RoomChat and compared as integers in
    /// MsgOutput, where 1 marks a team message.
    /// </summary>
    enum ChatChannel
    {
        All = 0,
        Team = 1,
    }

    /// <summary>
    /// Channel for the next typed message. OnChat and OnChatTeam set it, and it persists between
    /// sends.
    /// </summary>
    ChatChannel chatChannel = ChatChannel.All;

    /// <summary>
    /// Handle of the running ReconnectRoom coroutine, kept so that a new connect or OnDisable can
    /// stop it.
    /// </summary>
    private Coroutine rejoinRoom;

    /// <summary>
    /// Runs once per component. It publishes the instance, clones the 16 troop buttons and
    /// registers the engine, room and UI handlers that OnEnter and the clicks depend on.
    /// </summary>
    void Awake()
    {
        _instance = this;
        btnz = new IngameTroopBtn[16];
        btnz[0] = tempBtn;
		// Clones share the template's parent. OnEnter gives each one an explicit local position
		// afterwards.
		for (int i = 1; i < btnz.Length; i++) {
			var go = Instantiate(tempBtn.gameObject, tempBtn.transform.parent);
            var btn = go.GetComponent<IngameTroopBtn>();
			btnz[i] = btn;
		}
        if (sign != null)
        {
            signScale = sign.GetComponent<ScaleSelf>();
        }

		// Result, start and second-part-of-join events are subscribed here, once, rather than per
		// game in OnEnter.
		DFE.instance.onGameResult += OnGameResult;
        DFE.instance.onGameStart += OnGameStart;
        RoomClient.instance.onJoinRoomSecPart += ShowAttention;

        range_container = new ListContainer<tk2dSprite>(range_texture, true, null);

        emoji_btn.onClick.Add(new EventDelegate(ShowEmojiBar));

        gameWinResult.onClick.Add(new EventDelegate(OnClickResult));
		gameLoseResult.onClick.Add(new EventDelegate(OnClickResult));

		input.onSubmit.Add(new EventDelegate(MsgInput));

        start_game_btn.onClick.Add(new EventDelegate(ClickStartEmbattleGame));
        UIEventListener.Get(remove_troop_spr.gameObject).onClick += SwitchRemoveMode;

        EventDelegate.Add(config_btn.onClick, ShowConfigPanel);

        foreach (var item in playerHeads)
        {
            UIEventListener.Get(item.gameObject).onClick += OnClickHead;
        }

		// Removing before adding keeps exactly one OnClickTroopIcon registration per button, even
		// if the listener already carried it.
		for (int i = 0; i < btnz.Length; i++) {
            var listener = UIEventListener.Get(btnz[i].gameObject);
            listener.onClick -= OnClickTroopIcon;
            listener.onClick += OnClickTroopIcon;
		}

        for (int i = 0; i < btn_gift.Length; i++) {
            UIEventListener.Get(btn_gift[i].gameObject).onClick += OnClickGiftIcon;
        }

        foreach (var item in emojis)
		{
			UIEventListener.Get(item).onClick += EmojiPop;
		}

        UIEventListener.Get(chat).onClick += OnChat;
        UIEventListener.Get(chat_team).onClick += OnChatTeam;

        // When the start banner's scale tween finishes, OnFinishStartTween hides the banner.
        // OnEnter rewinds and replays the tween each game.
        var startTween = gameStart.GetComponent<TweenScale>();
        startTween.SetOnFinished(OnFinishStartTween);

    }

    /// <summary>
    /// Resets and lays out the HUD for a new game. OnEmbattleGameStart also re-runs it after
    /// OnExit. It reads the game mode, connection state, playback state and player role, so these
    /// must already be set when it runs.
    /// </summary>
    void OnEnter()
    {
        MonoSingleton<TestComponent>.Instance.Initial();

        GameCamera.instance.gameObject.SetActive(true);

        // Clears the old tooltip and leftover text messages and resets the message-height tracker,
        // so messages from a previous game do not carry over.
        HideTooltip();
        MsgClear();
        Singleton<MsgPosGetter>.Instance.Reset();

        giftConfirmView.gameObject.SetActive(false);

        var pos = emoji_bar.transform.localPosition;
        // More than two players means teams. The team chat button then appears, the chat
        // background widens from 814 to 884 and the emoji bar moves from x 502 to 475.
        if (DFE.instance.playerSyncDataDic.Count > 2)
        {
            chat_team.gameObject.SetActive(true);
            chat_bg.width = 884;
            pos.x = 475;
        }
        else
        {
            chat_team.gameObject.SetActive(false);
            chat_bg.width = 814;
            pos.x = 502;
        }
        emoji_bar.transform.localPosition = pos;

        // Added here and removed in OnExit, keeping one registration per game.
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TROOP_SIGN_SCALE, ScaleTroopSign);

        // In manual mode the push line starts at its own side's limit, which is x -5 for a
        // left-side camera and x 5 otherwise with the default fields.
        if (DFE.instance.gameMode == DFE.GameMode.Manual_Mode)
        {
            linePosX = GameCamera.instance.isLeft ? left_line_limit_X : right_line_limit_X;
            self_line.transform.position = new Vector3(linePosX, self_line.transform.position.y, self_line.transform.position.z);
            self_line.gameObject.SetActive(true);
        }
        else
        {
            self_line.gameObject.SetActive(false);
        }

        record_progress.gameObject.SetActive(GamePlayback.IsPlayback());
        if (GamePlayback.IsPlayback())
        {
            time_all.text = GetTimeString(GamePlayback.instance.durationTime);
        }

        TutorialCanvas.Enable(true);
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS, null);
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.ENABLE_SKIP, false);

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_CHECK, TutorialManager.CONDITION_IN_GAME);

        // Embattle_Mode only plays a cheer. Otherwise classic sound plays one fixed track, while
        // the newer set picks the BGM by terrain and skips the start and terrain effects while
        // preparing or viewing an embattle. In those two modes PlayBGM gets 0.5 as its third
        // argument, and 3 otherwise. Terrains other than castle, town and snow get no BGM here.
        if (DFE.instance.gameMode != DFE.GameMode.Embattle_Mode)
        {
            if (SoundManager.isClassic)
            {
                SoundManager.PlayBGM("Sounds/bgm/sd_game", 2f, 0f);
            } else
            {
                if (DFE.instance.gameMode != DFE.GameMode.Embattle_Prepare && DFE.instance.gameMode != DFE.GameMode.Embattle_View)
                {
                    SoundManager.PlaySFX("Sounds/sfx/23-field-start");
                }
                float bgmStart = DFE.instance.gameMode == DFE.GameMode.Embattle_Prepare || DFE.instance.gameMode == DFE.GameMode.Embattle_View ? 0.5f : 3f;
                if (Singleton<TilemapManager>.Instance.TerrainID == TerrainType.castle)
                {
                    SoundManager.PlayBGM("Sounds/bgm/29-castle", 3f, bgmStart);
                    if (DFE.instance.gameMode != DFE.GameMode.Embattle_Prepare && DFE.instance.gameMode != DFE.GameMode.Embattle_View)
                    {
                        SoundManager.PlaySFX("Sounds/sfx/Fcastle");
                    }
                }
                else if (Singleton<TilemapManager>.Instance.TerrainID == TerrainType.town)
                {
                    SoundManager.PlayBGM("Sounds/bgm/26-grass-land", 3f, bgmStart);
                    if (DFE.instance.gameMode != DFE.GameMode.Embattle_Prepare && DFE.instance.gameMode != DFE.GameMode.Embattle_View)
                    {
                        SoundManager.PlaySFX("Sounds/sfx/Fgrass");
                    }
                }
                else if(Singleton<TilemapManager>.Instance.TerrainID == TerrainType.snow)
                {
                    SoundManager.PlayBGM("Sounds/bgm/28-snow-land", 3f, bgmStart);
                    if (DFE.instance.gameMode != DFE.GameMode.Embattle_Prepare && DFE.instance.gameMode != DFE.GameMode.Embattle_View)
                    {
                        SoundManager.PlaySFX("Sounds/sfx/Fsnow");
                    }
                }
            }
        }
        else
        {
            SoundManager.PlaySFX("Sounds/sfx/cheer");
        }

        IngameHint.HideAll();
        btn_skill.state = SkillBtn.State.DISABLE;

		//由此本地决定阵形编辑环节超出数量的加载阵形数目的选中数目
		if  (WebSocketClient.instance.IsConnected) {
			troopSelected = Singleton<PlayerData>.Instance.troopSelected;
		}
		else
		{
            if (PlayerPrefs.HasKey("offline_troop_array"))
            {
                string troopStr = PlayerPrefs.GetString("offline_troop_array");
                try
                {
                    troopSelected = DataParser.DeserializeObject<int[]>(troopStr);
                }
                catch
                {
                    troopSelected = GlobalConfig.DEFAULT_TROOP_SELECTED;
                }
            } else
            {
                troopSelected = GlobalConfig.DEFAULT_TROOP_SELECTED;
            }
		}

        // 教学关卡指定阵型
        if (DFE.instance.IsTutorialLevel())
        {
            // Tutorial 1002 takes the second preset and every other tutorial the first, replacing
            // whatever was loaded above.
            if (TutorialManager.Instance.TutorialID == 1002)
            {
                troopSelected = GlobalConfig.TUTORIAL_TROOP_SELECTED_2;
            } else
            {
                troopSelected = GlobalConfig.TUTORIAL_TROOP_SELECTED_1;
            }
        }
        // The gift bar and live board start hidden and empty; only the live-mode path below
        // restores them.
        gift_bar.gameObject.SetActive(false);
		liveBoard.Clear();

        spr_btnz_bg.gameObject.SetActive(false);
        
        // Player branch. It lays out one button per selected troop and shows resources and the
        // skill button; in edit mode it also shows the formation editing controls.
        if (PlayerSyncData.isPlayer) {
	        spr_btnz_bg.gameObject.SetActive(true);
            // 人物按钮区由于按钮(见TroopCard.prefab)需要预留一定的空间进行旋转，从Card(158)挤成Card(75)
			float distance = 75f;
			// Buttons are centred on x 0. With 6 troops spaced 75 apart, x starts at
			// -75*6*0.5+37.5 = -187.5 and the last button lands at 187.5.
			float x = -distance * troopSelected.Length * 0.5f + distance * 0.5f;
			float y = btnz[0].transform.localPosition.y;
			float z = btnz[0].transform.localPosition.z;
			for (int i = 0; i < troopSelected.Length; i++)
			{
				btnz[i].SetTroopID(troopSelected[i]);
				EnetityInfo info = Grid.GetBattleEnetityInfo(Singleton<PlayerData>.Instance.id, troopSelected[i]);
				btnz[i].SetDetail(info);
				btnz[i].transform.localPosition = new Vector3(x, y, z);
				x += distance;
                btnz[i].OnIncomeChanged(PlayerSyncData.self.income);
			}

            // Slots past the selection are blanked with ID -1.
            for (int i = troopSelected.Length; i < btnz.Length; i++)
            {
                btnz[i].SetTroopID(-1);
            }

            // The first selection is player data's first troop online and ID 0 offline. Edit mode
            // overrides it to -1 further down.
            PlayerSyncData.self.selectedId = WebSocketClient.instance.IsConnected ? Singleton<PlayerData>.Instance.troopSelected[0] : 0;

	        bottom_bar_spr.alpha = 1f;

			var pdata = PlayerSyncData.self;

			// 内存和界面的资源钱不同步时，用于强制刷新，以自己内存中的资源为准
	        _last_income = 0;
	        _last_money = 0;
			_last_population = 0;
            selfMoney.gameObject.SetActive(true);
            selfIncome.gameObject.SetActive(true);
            selfPopulation.gameObject.SetActive(true);
	        selfMoney.text = pdata.money.ToString();
	        selfIncome.text = pdata.income.ToString();
			selfPopulation.text = pdata.population.ToString();
			
			sign.gameObject.SetActive(true);

            // Online non-tutorial, non-activity games start the skill on cooldown when uses
            // remain, and inactive otherwise. With IsDev set outside activities, the player gets
            // 100 uses, elapsed time is set to 300 s and the button is active. Every other case
            // disables the button.
            if (WebSocketClient.instance.IsConnected && !DFE.instance.IsTutorialLevel() && !DFE.instance.embattleActivity)
            {
                if (pdata.skillTimes > 0)
                {
                    btn_skill.state = SkillBtn.State.COOLDOWN;
                }
                else
                {
                    btn_skill.state = SkillBtn.State.INACTIVE;
                }
            }
            else if (CloudNet.instance.IsDev && !DFE.instance.embattleActivity)
            {
                pdata.skillTimes = 100;
                DFE.instance.gametimeSinceStartup = 300f;
                btn_skill.state = SkillBtn.State.ACTIVE;
            }
            else
            {
                btn_skill.state = SkillBtn.State.DISABLE;
            }

            ActiveSkillInfo heroSkill = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill(pdata.currentHero);
            btn_skill.SetSkillSprite(heroSkill.icon);

            // Room type 5 below the configured unlock arena forces the button inactive, overriding
            // the choice made above.
            var unlockArena = (int)Grid.GetGameConfig("skill_unlock_at_arena");
            if (Singleton<RoomData>.Instance.type == 5 && Singleton<RoomData>.Instance.arena < unlockArena) {
                btn_skill.state = SkillBtn.State.INACTIVE;
            }

            // 阵形编辑按钮
            if (DFE.instance.editMode)
            {
                PlayerSyncData.self.selectedId = -1;
                EmbattleHelper.RemoveTroopMode = false;
                start_game_btn.gameObject.SetActive(true);
                start_game_lbl.text = DFE.instance.roomType == DFE.RoomType.GVG_Embattle || DFE.instance.roomType == DFE.RoomType.Embattle_Level ? Localization.Get("battle-start") : Localization.Get("save");
                remove_troop_spr.gameObject.SetActive(true);
                remove_troop_spr.spriteName = "btn_ingame_rubber";
                emoji_btn.gameObject.SetActive(false);
                time_txt.transform.parent.gameObject.SetActive(false);
                ScaleEmbattleRange();
                embattle_hint_txt.gameObject.SetActive(true);
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.CONTROL_EMBATTLE_HINT, 0);
            }
            else 
            {
				// Outside edit mode, the emoji button needs a connection, a game that is not
				// single mode and no playback. The timer is hidden only in Embattle_Mode, and
				// leftover range sprites are reset and hidden.
				bool isEmbattleMode = DFE.instance.gameMode == DFE.GameMode.Embattle_Mode;
                emoji_btn.gameObject.SetActive(WebSocketClient.instance.IsConnected && !DFE.instance.IsSingleMode() && !GamePlayback.IsPlayback());
                time_txt.transform.parent.gameObject.SetActive(!isEmbattleMode);
                start_game_btn.gameObject.SetActive(false);
                remove_troop_spr.gameObject.SetActive(false);
                range_container.Reset();
                range_container.UnifyRest(MoveAway);
                embattle_hint_txt.gameObject.SetActive(false);
            }

            // Among players, only single-mode games get the quit button; the non-player branch
            // below turns it on unconditionally.
            game_quit_btn.gameObject.SetActive(DFE.instance.IsSingleMode());

            // 游戏设置相关
            bool isUpSide = !pdata.isLeft;
            AutoHintManager.instance.Initial(isUpSide);
            AdjustResourceBarPos();
        }
		else
		{
			// Viewers and watchers get blank troop buttons. Resources show only in view mode, and
			// live mode fills the gift bar with the stock of each gift.
			for (int i = 0; i < btnz.Length; i++) {
				btnz[i].SetTroopID(-1);
			}
            _last_income = _last_money = _last_population = 0;
            if (DFE.instance.viewMode)
            {
                selfMoney.gameObject.SetActive(true);
                selfIncome.gameObject.SetActive(true);
                selfPopulation.gameObject.SetActive(true);
                AdjustResourceBarPos();
            }
            else
            {
                selfMoney.gameObject.SetActive(false);
                selfIncome.gameObject.SetActive(false);
                selfPopulation.gameObject.SetActive(false);
            }

			if (DFE.instance.liveMode) {
				liveBoard.Refresh();

				// the follow used for gift when live mode
				gift_bar.gameObject.SetActive(true);
				for (int i = 0; i < icon_gift.Length; i++) {
					IngameGiftBtn giftBtn = icon_gift[i].GetComponent<IngameGiftBtn>();
					giftBtn.check = false;
					ItemProperty ip = Singleton<ItemConfig>.Instance.GetItemProperty((int)giftBtn.id);
					int num = Singleton<PlayerData>.Instance.GetItemNum(giftBtn.id);
					icon_gift[i].SetItemInfo(ip, num, (int)ip.level);
				}
			}

            game_quit_btn.gameObject.SetActive(true);
            sign.gameObject.SetActive(false);
            btn_skill.state = SkillBtn.State.DISABLE;

            // 阵形编辑相关物体移除
            start_game_btn.gameObject.SetActive(false);
            remove_troop_spr.gameObject.SetActive(false);
            range_container.Reset();
            range_container.UnifyRest(MoveAway);
            embattle_hint_txt.gameObject.SetActive(false);

			// Non-players keep the emoji button, but ShowEmojiBar turns its click into opening
			// all-channel text input.
			emoji_btn.gameObject.SetActive(true);
			time_txt.transform.parent.gameObject.SetActive(true);
		}

        // Hiding the config panel here also plays its cancel sound and posts
        // ON_HIDE_INGAME_CONFIG.
        HideConfigPanel();
        gameWinResult.gameObject.SetActive(false);
        gameLoseResult.transform.parent.gameObject.SetActive(false);
        resultShadow.gameObject.SetActive(false);
        miniMap.enabled = false;
        emoji_bar.SetActive(false);

        lastPopEmojiTime = 0;
        lastChatTime = 0;

	    enableShowTip = true;
        skill_hud.Hide();

		// Removed in OnExit. Without that pairing, each extra OnEnter would deliver every chat and
		// skill event one more time.
		RoomData.onRoomChat += MsgOutput;
        Singleton<RoomData>.Instance.onRoomSkill += onRoomSkill;
        Singleton<RoomData>.Instance.onRoomSkillEntity += onRoomSkillEntity;
        RoomClient.instance.onRoomSkill += onRoomSkill;
        RoomClient.instance.onRoomSkillEntity += onRoomSkillEntity;

        heroConfigPanel.gameObject.SetActive(false);

        config_btn.gameObject.SetActive(!DFE.instance.IsTutorialLevel());

        if (PlayerSyncData.isPlayer) {
            GameCamera.instance.SkillForceUnlockCamera();

            // Players get a 2 s camera lock, except while preparing or in an embattle game where
            // the lock is 0. The camera targets their base, shifted 1.5 to the right while
            // preparing.
            GameCamera.instance.lockTime = (DFE.instance.gameMode != DFE.GameMode.Embattle_Prepare && DFE.instance.gameMode != DFE.GameMode.Embattle_Mode) ? 2f : 0f;
            if(DFE.instance.gameMode == DFE.GameMode.Embattle_Prepare)
            {
                GameCamera.instance.targetPosition = PlayerSyncData.self.position + Vector3.right * 1.5f;
            } else
            {
                GameCamera.instance.targetPosition = PlayerSyncData.self.position;
                if(DFE.instance.IsSingleMode())
                {
                    ShowAttention();
                }
            }

            if (DFE.instance.IsTutorialLevel())
            {
                arena_txt.text = string.Empty;
            }
            else if (DFE.instance.IsSingleMode())
            {
                // Single-mode room types of 100 or more share the mode1 label; lower types use
                // their own number, so type 3 reads mode3.
                var type = (int)DFE.instance.roomType >= 100 ? 1 : (int)DFE.instance.roomType;
                arena_txt.text = Localization.Get(string.Format("mode{0}", type));
            } else if (DFE.instance.roomType == DFE.RoomType.Invite_Game) {
                if (DFE.instance.gameMode == DFE.GameMode.Normal_Mode) {
                    arena_txt.text = Localization.Get("normal-mode");
                } else if (DFE.instance.gameMode == DFE.GameMode.Mono_Troop_Mode) {
                    arena_txt.text = Localization.Get("mono-troop-mode");
                }
            } else
            {
                // The arena label uses the localized config name, or the raw arena number when
                // there is no config.
                var config = Grid.GetArenaConfig(Singleton<RoomData>.Instance.arena);
                if (config != null)
                {
                    arena_txt.text = Localization.Format("arena-level", Localization.Get(config.name));
                } else
                {
                    arena_txt.text = Localization.Format("arena-level", Singleton<RoomData>.Instance.arena);
                }
            }

            // The start banner replays after a 0.3 s delay, except while preparing or in an
            // embattle game.
            if (DFE.instance.gameMode != DFE.GameMode.Embattle_Prepare && DFE.instance.gameMode != DFE.GameMode.Embattle_Mode)
            {
                gameStart.SetActive(true);
                var tween = gameStart.GetComponent<TweenScale>();
                tween.delay = 0.3f;
                tween.ResetToBeginning();
                tween.PlayForward();
            } else
            {
                gameStart.SetActive(false);
            }

        } else if(DFE.instance.viewMode)
        {
            // Viewers look at the seat-1 player's base, shifted right, with no camera lock.
            GameCamera.instance.lockTime = 0f;
            GameCamera.instance.targetPosition = DFE.instance.GetPlayerSyncDataByPos(1).position + Vector3.right * 1.5f;
            gameStart.SetActive(false);
        }
        else {
            gameStart.SetActive(false);
        }

        // Seats run from 1 to the player count. A missing seat is skipped, leaving its slot as it
        // was, and slots from the player count upward are hidden. With 2 players, slots 0 and 1
        // are filled and the rest are hidden.
        for (int i = 0; i < DFE.instance.playerSyncDataDic.Count; i++)
        {
            var pdata = DFE.instance.GetPlayerSyncDataByPos(i + 1);
            if (pdata == null) continue;
            hero_health_bars[i].gameObject.SetActive(true);
            playerHeads[i].gameObject.SetActive(true);
            hero_health_bars[i].Initial(pdata);
            playerHeads[i].Initial(pdata);
        }

        for (int i = DFE.instance.playerSyncDataDic.Count; i < hero_health_bars.Length; i++)
        {
            hero_health_bars[i].gameObject.SetActive(false);
            playerHeads[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Raises the money, income and population labels from y 53 to 91 when any button in slots 6 to
    /// 9 has a skill. Each label keeps its x, and its z becomes 0.
    /// </summary>
    private void AdjustResourceBarPos()
    {
        bool adjust = false;
        for(int i = 6; i < 10; i++)
        {
            if(btnz[i].hasSkill)
            {
                adjust = true;
                break;
            }
        }
        float posY = adjust ? 91f : 53f;
        var vMoney = new Vector3(selfMoney.transform.localPosition.x, posY);
        var vIncome = new Vector3(selfIncome.transform.localPosition.x, posY);
        var vPop = new Vector3(selfPopulation.transform.localPosition.x, posY);
        selfMoney.transform.localPosition = vMoney;
        selfIncome.transform.localPosition = vIncome;
        selfPopulation.transform.localPosition = vPop;
    }

    /// <summary>
    /// Recentres the camera on the player's base. Within the first 3 s of game time, outside
    /// embattle games and while a boss exists, it also plays the boss's attention animation after
    /// an idle clip, with 2.8 as the time setting. Troop IDs 1010, 1009 and 1011 use idle2 instead
    /// of idle. Awake also subscribes it to the second part of room joining.
    /// </summary>
    public void ShowAttention()
    {
        if (PlayerSyncData.isPlayer)
        {
            GameCamera.instance.SkillForceUnlockCamera();

            GameCamera.instance.lockTime = (DFE.instance.gameMode != DFE.GameMode.Embattle_Prepare && DFE.instance.gameMode != DFE.GameMode.Embattle_Mode) ? 2f : 0f;
            if(DFE.instance.gameMode != DFE.GameMode.Embattle_Prepare)
            {
                GameCamera.instance.targetPosition = PlayerSyncData.self.position;
                if (PlayerSyncData.self.boss != null && DFE.instance.gameMode != DFE.GameMode.Embattle_Mode && DFE.instance.gametimeSinceStartup < 3f)
                {
                    // Obtain can return null, and a fresh AnimState covers that case.
                    var anim = (AnimState)StateBase.Obtain(typeof(AnimState));
                    if (anim == null)
                    {
                        anim = new AnimState();
                    }
                    var boss = PlayerSyncData.self.boss;
                    if(boss.troopId == 1010 || boss.troopId == 1009 || boss.troopId == 1011)
                    {
                        anim.Init(PlayerSyncData.self.boss, new string[] { "idle2", "attention" }); ;
                    }
                    else
                    {
                        anim.Init(PlayerSyncData.self.boss, new string[] { "idle", "attention" }); ;
                    }
                    anim.SetTime(new float[] { 2.8f });
                    PlayerSyncData.self.boss.SwitchState(anim);
                }
            }
        }
    }

    /// <summary>
    /// 创建角色见面时以及载入角色信息环节调用，清理阵形编辑环节用到的对象
    /// </summary>
    public void ClearUnused()
    {
        self_line.gameObject.SetActive(false);
        range_container.Reset();
        range_container.UnifyRest(MoveAway);
        embattle_hint_txt.gameObject.SetActive(false);
    }

    /// <summary>
    /// The listeners added here are removed in OnDisable. The ENABLE_SHOW_TIP handler is a lambda
    /// that cannot be named later, so OnDisable removes it by notification ID alone.
    /// </summary>
    void OnEnable()
	{
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SKILL_SILENCE, OnSilenceSkill);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.SKILL_NUMBER_CHANGED, OnSkillNumChanged);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.EMBATTLE_GAME_START, OnEmbattleGameStart);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.LOOK_TARGET_CHANGED, OnLookTargetChanged);

        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ENABLE_SHOW_TIP, (no) =>
        {
            enableShowTip = (bool)no.GetInfo(0);
        });

        WebSocketClient.instance.onConnect += OnConnect;
	}

	void OnDisable()
	{
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SKILL_SILENCE, OnSilenceSkill);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.SKILL_NUMBER_CHANGED, OnSkillNumChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.EMBATTLE_GAME_START, OnEmbattleGameStart);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.LOOK_TARGET_CHANGED, OnLookTargetChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ENABLE_SHOW_TIP);
        WebSocketClient.instance.onConnect -= OnConnect;

        // Stops any pending rejoin loop, so it does not keep running while the page is disabled.
        if(rejoinRoom != null)
        {
            StopCoroutine(rejoinRoom);
            rejoinRoom = null;
        }

        TutorialCanvas.Enable(false);
	}

    /// <summary>
    /// After a reconnect, if player data still names a room in progress, it restarts ReconnectRoom.
    /// Any earlier run is stopped first, so only one retry loop runs at a time.
    /// </summary>
    private void OnConnect()
    {
        if(!string.IsNullOrEmpty(Singleton<PlayerData>.Instance.playingRoom))
        {
            if(rejoinRoom != null)
            {
                StopCoroutine(rejoinRoom);
                rejoinRoom = null;
            }
            rejoinRoom = StartCoroutine(ReconnectRoom());
        }
    }

    /// <summary>
    /// Keeps sending JoinRoom until playingRoom is cleared. Each attempt waits frame by frame until
    /// its callback fires: success clears playingRoom and ends the outer loop, while failure lets
    /// the loop send another join. needRetry is declared inside the loop, so every attempt has its
    /// own flag.
    /// </summary>
    private IEnumerator ReconnectRoom()
    {
        while (!string.IsNullOrEmpty(Singleton<PlayerData>.Instance.playingRoom))
        {
            bool needRetry = false;
            WebSocketClient.instance.JoinRoom(Singleton<PlayerData>.Instance.playingRoom, (s) => {
                if (s) {
                    Singleton<PlayerData>.Instance.playingRoom = null;
                }
                needRetry = true;
                return true;
            });
            while(!needRetry)
            {
                yield return -1;
            }
        }
    }

    /// <summary>
    /// Live watchers get a refreshed board and gift counts, and the camera follow point moves to
    /// the watched player's position. Otherwise the board is cleared and the gift bar hidden. This
    /// mirrors the live-mode block in OnEnter.
    /// </summary>
    private void OnLookTargetChanged(Notification no)
    {
        if (DFE.instance.liveMode)
        {
            liveBoard.Refresh();

            // the follow used for gift when live mode
            gift_bar.gameObject.SetActive(true);
            for (int i = 0; i < icon_gift.Length; i++)
            {
                IngameGiftBtn giftBtn = icon_gift[i].GetComponent<IngameGiftBtn>();
                giftBtn.check = false;
                ItemProperty ip = Singleton<ItemConfig>.Instance.GetItemProperty((int)giftBtn.id);
                int num = Singleton<PlayerData>.Instance.GetItemNum(giftBtn.id);
                icon_gift[i].SetItemInfo(ip, num, (int)ip.level);
            }
            var byWho = DFE.instance.GetPlayerSyncData(Singleton<RoomData>.Instance.look_target_id);
            if (byWho != null)
            {
                GameCamera.instance.followPos = byWho.pos;
            }
        }
        else
        {
            liveBoard.Clear();
            gift_bar.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds the HUD in place for the embattle game. OnExit runs first so the chat and skill
    /// subscriptions from the earlier OnEnter are removed before OnEnter adds them again.
    /// </summary>
    private void OnEmbattleGameStart(Notification no)
    {
        OnExit();
        OnEnter();
    }

    /// <summary>
    /// Only the local player's ID matters. Lifting silence on a living boss restores active or
    /// inactive depending on the remaining uses; silence, or a dead or missing boss, shows the
    /// silenced state.
    /// </summary>
    private void OnSilenceSkill(Notification no)
    {
        // Info 0 arrives as an ObscuredInt and the cast unwraps it to int.
        int id = (ObscuredInt)no.GetInfo(0);
        bool silence = (bool)no.GetInfo(1);
        if(Singleton<PlayerData>.Instance.id.Equals(id))
        {
            PlayerSyncData playerSyncData = DFE.instance.GetPlayerSyncData(id);
            if (!silence && playerSyncData.boss != null && playerSyncData.boss.isAlive)
            {
                if (playerSyncData.skillTimes > 0)
                {
                    btn_skill.state = SkillBtn.State.ACTIVE;
                }
                else
                {
                    btn_skill.state = SkillBtn.State.INACTIVE;
                }
            }
            else
            {
                btn_skill.state = SkillBtn.State.SILENCE;
            }
        }
    }

    /// <summary>
    /// Only moves the button to inactive when uses run out; it never reactivates it.
    /// </summary>
    private void OnSkillNumChanged(Notification no)
    {
        var pdata = PlayerSyncData.self;
        if (pdata.skillTimes <= 0)
        {
            btn_skill.state = SkillBtn.State.INACTIVE;
        }
    }

    void OnFinishStartTween()
    {
        gameStart.SetActive(false);
    }

    /// <summary>
    /// Undoes OnEnter's chat, skill and sign-scale subscriptions and recycles the stamps under
    /// msgPos[1] onward. Text messages under msgPos[0] are cleared by MsgClear in the next OnEnter.
    /// </summary>
    void OnExit()
	{
		RoomData.onRoomChat -= MsgOutput;
        Singleton<RoomData>.Instance.onRoomSkill -= onRoomSkill;
        Singleton<RoomData>.Instance.onRoomSkillEntity -= onRoomSkillEntity;
        RoomClient.instance.onRoomSkill -= onRoomSkill;
        RoomClient.instance.onRoomSkillEntity -= onRoomSkillEntity;

        for (int i = 1; i < msgPos.Length; i++)
        {
            GameObjectPool.RecycleChildren(msgPos[i].gameObject);
        }
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TROOP_SIGN_SCALE, ScaleTroopSign);
    }

	/// <summary>
	/// Before the game runs, only edit or view mode does work. The sign follows the selected
	/// troop's button, the labels mirror the edited player or the seat-1 player with income fixed
	/// at "0", and a click hides the tooltip. While the game runs it updates the timer, resources,
	/// sign, playback bar and push line.
	/// </summary>
	void Update()
	{
        if (!DFE.instance.gameRunning)
        {
            if (DFE.instance.editMode || DFE.instance.viewMode)
            {
                var pdata = DFE.instance.editMode ? PlayerSyncData.self : DFE.instance.GetPlayerSyncDataByPos(1);
                // A selected ID that is not in troopSelected, such as -1 after deselecting, parks
                // the sign off-screen at 10000 on every axis.
                int pos = Array.IndexOf(troopSelected, pdata.selectedId);
                if (pos < 0)
                {
                    sign.transform.position = Vector3.one * 10000f;
                } else
                {
                    sign.transform.position = btnz[pos].transform.position;
                }
                // 由此，更新阵形编辑阶段剩余资原和收益
                selfMoney.text = pdata.money.ToString();
                selfPopulation.text = pdata.population.ToString();
                selfIncome.text = "0";
                if (Input.GetMouseButtonDown(0))
                {
                    HideTooltip();
                }
            }
            return;
        }

        // The shown second counts from 1 and wraps once it passes RoundTime. With RoundTime 30 and
        // gameTime 30.4, 31.4 becomes 1.4 and the label shows 1.
        float gameTime = DFE.instance.gameTime + 1;
		gameTime = gameTime > DFE.instance.RoundTime ? gameTime - DFE.instance.RoundTime : gameTime;
		this.time_txt.text = ((int)gameTime).ToString();
		// The ring fill maps elapsed time from 0.94 down to 0.06. It is 0.94 at gameTime 0, 0.5
		// halfway through a 30 s round and 0.06 at the end.
		this.time_circle.fillAmount = (1f - DFE.instance.gameTime / Mathf.FloorToInt(DFE.instance.RoundTime)) * 0.88f + 0.06f;

		foreach (var item in emojis)
		{
			item.SetActive(PlayerSyncData.isPlayer);
		}

        // Total elapsed time is shown only while offline; online the label is blanked.
        if (!WebSocketClient.instance.IsConnected)
        {
            time_total_txt.text = Localization.Format("game-time", TimeDisplay(DFE.instance.gametimeSinceStartup));
        } else
        {
            time_total_txt.text = string.Empty;
        }

        if (PlayerSyncData.isPlayer)
		{
            var pdata = PlayerSyncData.self;

            // The sign shows only while the player has something selected.
            sign.gameObject.SetActive(pdata.selected);
            EnetityInfo info = Grid.GetEnetityInfoByID(pdata.troopOutId);

			// 单一选择界面防呆，建造了替代品后无法用原有选择，如轻步兵，会使资源负值
			if (DFE.instance.gameMode == DFE.GameMode.Mono_Troop_Mode && pdata.population > (int)(info.population) && pdata.money > (int)(info.cost))
			{
				sign.alpha = 0.5f;
				var pos = Array.IndexOf(troopSelected, pdata.lastSelectedId);
				sign.transform.position = btnz[pos].transform.position;
			}
			else
			{
		        sign.alpha = 1;
		        // An unknown selection snaps back to the first troop, so the sign has a button to
		        // sit on.
		        int pos = Array.IndexOf(troopSelected, pdata.selectedId);
                if (pos < 0)
                {
                    pdata.selectedId = troopSelected[0];
                    pos = 0;
                }
		        sign.transform.position = btnz[pos].transform.position;
			}

	        if (_last_money != pdata.money)
	        {
	            selfMoney.text = pdata.money.ToString();
	            _last_money = pdata.money;
	        }
	        // An income change is also pushed to every troop button, since OnEnter only passed
	        // them the starting income.
	        if (_last_income != pdata.income)
	        {
	            selfIncome.text = pdata.income.ToString();
	            _last_income = pdata.income;

	            for (int i = 0; i < btnz.Length; i++)
	            {
	                btnz[i].OnIncomeChanged(_last_income);
	            }
	        }
			if (_last_population != pdata.population)
			{
				selfPopulation.text = pdata.population.ToString();
				_last_population = pdata.population;
			}
		}

		
		if (Input.GetMouseButtonDown(0))
		{
			HideTooltip();
		}

        // 录像播放轨
		float t = Time.time - GamePlayback.instance.startTime;
		// This runs every frame even outside playback, where the bar is hidden. Progress is
		// seconds since the playback start divided by the total duration.
		record_progress.value = t / GamePlayback.instance.durationTime;
		time_now.text = GetTimeString(t);

        // 手动推进模式
        if(DFE.instance.gameMode == DFE.GameMode.Manual_Mode)
        {
            // With a left-side camera the target rises to the largest teamA x and then falls to
            // any smaller teamB x, but never below the left limit. A right-side camera mirrors
            // this with the teams and limit swapped. Example: target 0, teamA at 2 and teamB at 1
            // gives 2, then 1.
            float curLinePos = 0f;
            if(GameCamera.instance.isLeft)
            {
                foreach(var troop in DFE.instance.teamA)
                {
                    if (troop.gameObject.transform.position.x > linePosX)
                    {
                        linePosX = troop.gameObject.transform.position.x;
                    }
                }
                foreach(var troop in DFE.instance.teamB)
                {
                    if(troop.gameObject.transform.position.x < linePosX)
                    {
                        linePosX = troop.gameObject.transform.position.x;
                    }
                }
                if(linePosX < left_line_limit_X)
                {
                    linePosX = left_line_limit_X;
                }
            } else
            {
                foreach (var troop in DFE.instance.teamB)
                {
                    if (troop.gameObject.transform.position.x < linePosX)
                    {
                        linePosX = troop.gameObject.transform.position.x;
                    }
                }
                foreach (var troop in DFE.instance.teamA)
                {
                    if (troop.gameObject.transform.position.x > linePosX)
                    {
                        linePosX = troop.gameObject.transform.position.x;
                    }
                }
                if (linePosX > right_line_limit_X)
                {
                    linePosX = right_line_limit_X;
                }
            }

            // The line steps toward the target by a fixed amount each frame and stops exactly on
            // it. At 0.99 with target 1 and step 0.02 it would reach 1.01, so it is clamped to 1.
            if(self_line.transform.position.x < linePosX)
            {
                curLinePos = self_line.transform.position.x + (GameCamera.instance.isLeft ? line_speed : line_speed * 2f);
                if (linePosX < curLinePos)
                {
                    curLinePos = linePosX;
                }
                self_line.transform.position = new Vector3(curLinePos, self_line.transform.position.y, self_line.transform.position.z);
            } else if(self_line.transform.position.x > linePosX)
            {
                curLinePos = self_line.transform.position.x - (GameCamera.instance.isLeft ? line_speed * 2f : line_speed);
                if (linePosX > curLinePos)
                {
                    curLinePos = linePosX;
                }
                self_line.transform.position = new Vector3(curLinePos, self_line.transform.position.y, self_line.transform.position.z);
            }
        }

    }

    /// <summary>
    /// Minutes and seconds, two digits each, so 125.7 s gives 02:05.
    /// </summary>
    string GetTimeString(float t)
    {
        int min = (int)(t / 60);
        int sec = ((int)t) % 60;
        return string.Format("{0:D2}:{1:D2}", min, sec);
    }

    /// <summary>
    /// Non-players have no emoji bar, so the button opens all-channel text input for them. Players
    /// toggle the bar instead.
    /// </summary>
    void ShowEmojiBar()
    {
        if (!PlayerSyncData.isPlayer)
        {
            OnChat(null);
            return;
        }

		emoji_bar.SetActive(!emoji_bar.activeInHierarchy);
    }

    void CloseEmojiBar()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        emoji_bar.SetActive(false);
    }

    // 阵形编辑开始游戏按钮
    void ClickStartEmbattleGame()
    {
        SoundManager.PlaySFX("Sounds/sfx/map_stage_detail");
        // With at most one entity on team A the start is refused: hint 1 is posted and the camera
        // recentres near the base.
        if (DFE.instance.teamA.Count <= 1)
        {
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.CONTROL_EMBATTLE_HINT, 1);
            GameCamera.instance.targetPosition = PlayerSyncData.self.position + Vector3.right * 1.5f;
        } else
        {
            // Guild formation rooms serialize team A, compress it to base64 and upload it with the
            // hero and glyph page, and leave the game once the upload succeeds. Other rooms start
            // the embattle game locally, first turning a negative selection into 0.
            if(DFE.instance.roomType == DFE.RoomType.GVG_Formation)
            {
                string embattleData = EmbattleRecorder.StreamEmbattleData(DFE.instance.teamA);

                string base64 = MyUtils.CompressStringToBase64String(embattleData);
                Debug.LogError(base64);
                WebSocketClient.instance.GuildSetFormation(Singleton<PlayerData>.Instance.currentHero, Singleton<PlayerData>.Instance.glyphsPage, base64, (s) =>
                {
                    if(s)
                    {
                        DFE.instance.LeaveGame();
                    }
                    return false;
                });
            } else
            {
				if (PlayerSyncData.self.selectedId < 0) {
					PlayerSyncData.self.selectedId = 0;
				}
                DFE.instance.StartEmbattleGame();
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.CONTROL_EMBATTLE_HINT, -1);
            }
        }
    }

    /// <summary>
    /// Toggles the shared remove mode and swaps the rubber sprite to match. The argument is
    /// ignored, so OnClickTroopIcon can pass null.
    /// </summary>
    void SwitchRemoveMode(GameObject go)
    {
        EmbattleHelper.RemoveTroopMode = !EmbattleHelper.RemoveTroopMode;
        remove_troop_spr.spriteName = EmbattleHelper.RemoveTroopMode ? "btn_ingame_rubber_in_use" : "btn_ingame_rubber";
    }

    /// <summary>
    /// Opens the player info panel for the clicked head, using the player data stored on that head.
    /// </summary>
    void OnClickHead(GameObject go)
    {
        var heroInfo = go.GetComponent<PlayerHUDInfo>();
        SoundManager.PlaySFX("Sounds/sfx/decide");
        heroConfigPanel.SetHeroInfo(heroInfo.playerData);
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.ON_SHOW_INGAME_PLAYER_INFO);
    }

    /// <summary>
    /// Maps the clicked object back to its button and selects its troop. In edit mode, a second
    /// click on the same troop clears the selection to -1, and any click leaves remove mode. The
    /// choice is broadcast as CHOOSE_TROOP with the troop ID.
    /// </summary>
    void OnClickTroopIcon(GameObject go)
    {
        if (PlayerSyncData.self == null)
        {
            return;
        }
        var btn = GetTroopIcon(go);
		var id = btn.ID;

        if (DFE.instance.editMode)
        {
            // 二次点击自动取消已选兵种
            PlayerSyncData.self.selectedId = (PlayerSyncData.self.selectedId == id) ? -1 : id;   

            // 拆除模式下，点击放置的兵种之后相当于取消拆除模式
            if(EmbattleHelper.RemoveTroopMode)
            {
                SwitchRemoveMode(null);
            }

        } else
        {
            PlayerSyncData.self.selectedId = id;
        }
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.CHOOSE_TROOP, id);
    }

    /// <summary>
    /// With none of the gift in stock and the confirm box not yet opted out, it shows a purchase
    /// confirmation. The confirm callback stores the box's toggle on the button, so later clicks
    /// skip the box, and then sends. In every other case it sends directly.
    /// </summary>
    void OnClickGiftIcon(GameObject go) {
        var giftBtn = go.GetComponent<IngameGiftBtn>();
        if (!giftBtn.check && Singleton<PlayerData>.Instance.GetItemNum(giftBtn.id) <= 0)
        {
            var product = Grid.GetProduct((int)giftBtn.id);
            string count = string.Empty;
            // The price uses the crystal cost when it is above zero and the gold cost otherwise,
            // tagged (c) or (g) for the purchase-cost text.
            if (product.crystal > 0)
            {
                count = "(c)" + product.crystal;
            }
            else
            {
                count = "(g)" + product.gold;
            }

            // The morale value is read only for items typed gift and defaults to 0. It fills the
            // placeholder in the product description.
            int mp = 0;
            var specplusp = Singleton<ItemConfig>.Instance.GetItemProperty((int)giftBtn.id);
            if (specplusp.type == "gift")
            {
                mp = specplusp.GetValue<int>("morale", 0);
            }
            string name = string.Format("{0}\n{1}: {2}", Localization.Format("send-to", liveBoard.nickname), Localization.Get(product.card), Localization.Format(product.desc, mp));
            string purchaseCost = Localization.Format("purchase-cost", count);
            giftConfirmView.Show((int)giftBtn.id, 
                                  name, 
                                  purchaseCost,
                                  delegate {
                                      giftBtn.check = giftConfirmView.hint_toggle.value;
                                      _sendGift(giftBtn);
                                  });
        }
        else
        {
            _sendGift(giftBtn);
        }
    }

    /// <summary>
    /// With stock, it sends with a callback that refreshes this button's icon count on success.
    /// With none, it sends without a callback, so the icon is not refreshed here.
    /// </summary>
    void _sendGift(IngameGiftBtn giftBtn)
    {
        if (giftBtn == null) return;
        var num = Singleton<PlayerData>.Instance.GetItemNum(giftBtn.id);
        if (num > 0)
        {
            WebSocketClient.instance.SendGift(giftBtn.id, (s) => {
                if (s) {
                    IconBase icon_gift = giftBtn.GetComponent<IconBase>();
                    ItemProperty ip = Singleton<ItemConfig>.Instance.GetItemProperty((int)giftBtn.id);
                    int num2 = Singleton<PlayerData>.Instance.GetItemNum(giftBtn.id);
                    icon_gift.SetItemInfo(ip, num2, (int)ip.level);
                    return true;
                }
                return false;
            });
        }
        else
        {
            WebSocketClient.instance.SendGift(giftBtn.id);
        }
    }

    /// <summary>
    /// Linear search over the 16 slots; returns null when the object is not a troop button.
    /// </summary>
    IngameTroopBtn GetTroopIcon(GameObject go)
    {
        for (int i = 0; i < btnz.Length; i++)
        {
            if (go == btnz[i].gameObject)
            {
                return btnz[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Set by the ENABLE_SHOW_TIP notification and reset to true by OnEnter. While it is false,
    /// ShowTooltip and HideTooltip do nothing unless forced.
    /// </summary>
    bool enableShowTip = true;

    /// <summary>
    /// Online non-hint tips use the local player's stats for the troop. Auto hints, and any tip
    /// while offline, use the stats under player 0.
    /// </summary>
    void SetTooltip(int id, bool isAutoHint)
    {
        EnetityInfo info;
        
        if (WebSocketClient.instance.IsConnected && !isAutoHint)
        {
            info = Grid.GetBattleEnetityInfo(Singleton<PlayerData>.Instance.id, id);
        }
        else
        {
            info = Grid.GetBattleEnetityInfo(0, id);
        }
        tip.ShowInfo(info, isAutoHint);
    }

    /// <summary>
    /// Auto hints sit at y 52, moved half the tip's width toward the centre, and slide 20 units
    /// inward. Manual tips clamp x and slide up 20 from below. Both fade in over 0.2 s, and troopID
    /// is also posted as VIEW_TROOP_INFO.
    /// </summary>
    public void ShowTooltip(int troopID, Vector3 basePos, bool isAutoHint = false, bool force = false)
	{
        if(!force && !enableShowTip)
        {
            return;
        }
		int index = troopID;

        SetTooltip(index, isAutoHint);

        // Boundary
		Vector3 pos = basePos;
        float adjustX = tip.Width * 0.5f;
		float screenRight = 560;
		if (isAutoHint)
		{
			pos.y = 52;
			if (basePos.x > 0)
			{
				pos.x = basePos.x - adjustX;
				tip.transform.localPosition = pos + new Vector3(20, 0, 0);
			}
			else
			{
				pos.x = basePos.x + adjustX;
				tip.transform.localPosition = pos - new Vector3(20, 0, 0);
			}
			tip.alpha = 0f;
		}
		else
		{
			// With a 200-wide tip, x stays within -460 to 460, so the tip's edges stay inside
			// ±560.
			pos.x = Mathf.Clamp(pos.x, adjustX - screenRight, screenRight - adjustX);
			tip.alpha = 0f;
			tip.transform.localPosition = pos - new Vector3(0, 20, 0);
		}

		TweenAlpha.Begin(tip.gameObject, 0.2f, 1);
		TweenPosition.Begin(tip.gameObject, 0.2f, pos);

		Singleton<NotificationCenter>.Instance.Notify(NotificationID.VIEW_TROOP_INFO, index);

	}

	/// <summary>
	/// Hides the tip by setting zero alpha and parking it at 1000 on every axis.
	/// </summary>
	public void HideTooltip(bool force = false)
	{
        if(!force && !enableShowTip)
        {
            return;
        }
		tip.alpha = 0f;
        tip.transform.localPosition = Vector3.one * 1000;
	}

    /// <summary>
    /// Picks the channel for the next MsgInput and focuses the input. The argument is ignored, so
    /// ShowEmojiBar can pass null.
    /// </summary>
    void OnChat(GameObject emoji)
    {
        chatChannel = ChatChannel.All;
        input.isSelected = true;
    }

    void OnChatTeam(GameObject go)
    {
        chatChannel = ChatChannel.Team;
        input.isSelected = true;
    }   
    
    /// <summary>
    /// The stamp number is the single character at index 5 of the clicked object's name, parsed
    /// with int.Parse. Stamps always go out on channel 0.
    /// </summary>
    void EmojiPop(GameObject emoji)
    {
        if (Time.time - lastPopEmojiTime >= EMOJI_INTERVAL)
        {
            // emoji_x,pop,EmojiPop
            int type = int.Parse(emoji.name.Substring(5, 1));
            RoomClient.instance.RoomChat(0, string.Format(EMOJI_FORMAT, type));
            lastPopEmojiTime = Time.time;
        }
    }

	/// <summary>
	/// Sends at most once every 5 s. The text is cut to 53 characters, and empty text is ignored
	/// without using up the interval. The nickname prefix is added after the cut.
	/// </summary>
	void MsgInput()
	{
		if (Time.time - lastChatTime >= CHAT_INTERVAL)
		{
			string text = input.value.Length > 53 ? input.value.Substring(0, 53) : input.value;
			if (text.Length > 0)
			{
				text = Singleton<PlayerData>.Instance.nickname + ": " + text;
			    RoomClient.instance.RoomChat((int)chatChannel, text);
                input.value = string.Empty;
			    lastChatTime = Time.time;
			}
		}
	}

	/// <summary>
	/// Filters a message, then displays it. Muted senders are dropped. Team messages from others
	/// pass only when the sender is the local teammate. With noWatchers set, the sender must be the
	/// local user or appear in the room's player list.
	/// </summary>
	public void MsgOutput(int senderId, string msg, int channelId)
	{
		if (silentUserIDs.Contains(senderId))
		{
			return;
		}

		if (channelId == 1 && senderId != Singleton<PlayerData>.Instance.id)
		{
			var teammate = DFE.instance.GetTeammateSyncData(Singleton<PlayerData>.Instance.id);
			if (teammate == null || teammate.playerUserId != senderId) {
				return; //如果是team消息且不是我自己的消息或不是我队友的消息
			}
		}

        // 控制接收聊天信息的人只接收特定人物的消息
        if(noWatchers)
        {
            if(senderId != Singleton<PlayerData>.Instance.id && !Singleton<RoomData>.Instance.players.Exists(p => p.id == senderId) && senderId != Singleton<PlayerData>.Instance.id)
            {
                return;
            }
        }
        
        // 播放频道消息提示音
        SoundManager.PlaySFX("Sounds/sfx/se_stamp");

		if (EMOJI_PATTERN.IsMatch(msg))
		{ 
			// The sender's seat position indexes msgPos directly, so seat 2 uses msgPos[2]; index
			// 0 is the text lane.
			var pos = msgPos[DFE.instance.GetPlayerSyncData(senderId).pos];
			if (pos == null)
			{
				return;
			}

			// The third argument, also used for the text label's start point below, gets a random
			// y from -60 to 59, since Next excludes its upper bound.
			var emoji = GameObjectPool.Instantiate<EmojiMsg>("Prefabs/MsgEmoji", pos, new Vector3(0, random.Next(-60, 60), 0));  // on hit effect
			emoji.transform.localScale = Vector3.zero;
			var type = int.Parse(EMOJI_PATTERN.Match(msg).Groups[1].Value);
			emoji.sprite.spriteName = "stamp" + type;
		}
		else {
            // Text starts half the root's manual width right of centre, at a height from
            // MsgPosGetter. It tweens over 14 s to x -(left + label width), past the left edge,
            // and is recycled when the tween finishes. Team messages get a dark red background and
            // others a faint black one.
            float left = UIRoot.list[0].manualWidth / 2;
            float top = Singleton<MsgPosGetter>.Instance.GetPosY(msg);
            var label = GameObjectPool.Instantiate<UILabel>("Prefabs/MsgText", msgPos[0], new Vector3(left, top));
			label.text = msg;
			var bg = label.GetComponentInChildren<UISprite>();
			if (bg != null)
			{
				bg.color = channelId == (int)ChatChannel.Team ? new Color(0.32f, 0.055f, 0.055f, 0.48f) : new Color(0, 0, 0, 0.122f);
			}
			
			TweenPosition pos = TweenPosition.Begin(label.gameObject, 14f, new Vector3(-(left + label.width), label.transform.localPosition.y, 0));
			pos.AddOnFinished(delegate() {
				GameObjectPool.Recycle(label.gameObject);
			});
		}
	}

    /// <summary>
    /// Recycles every direct child of msgPos[0] whose name lacks "msgPos". GetComponentsInChildren
    /// also returns the root and deeper descendants, which the parent check skips.
    /// </summary>
    void MsgClear()
    {
        if(msgPos == null || msgPos.Length == 0)
        {
            return;
        }
        var msgPosTransform = msgPos[0].transform;
        Transform[] transforms = msgPosTransform.GetComponentsInChildren<Transform>();
        foreach(var _transform in transforms)
        {
            if(_transform.name.Contains("msgPos") || _transform.parent != msgPosTransform)
            {
                continue;
            }
            GameObjectPool.Recycle(_transform.gameObject);
        }
    }

    /// <summary>
    /// Handles a skill cast by any player. The local player's remaining uses drop by one and
    /// SKILL_NUMBER_CHANGED is posted, then the caster's boss performs the skill. OnEnter registers
    /// it on both the RoomData and RoomClient events.
    /// </summary>
    public void onRoomSkill(int id)
    {
        PlayerSyncData playerSyncData = DFE.instance.GetPlayerSyncData(id);
        
        if (id == Singleton<PlayerData>.Instance.id)
        {
            playerSyncData.skillTimes--;
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.SKILL_NUMBER_CHANGED);
        }
        var skillOwner = playerSyncData.boss;
        HeroActiveSkillHelper.DoActiveSkill(skillOwner);
    }

    /// <summary>
    /// Passes skill entity sync data straight to HeroActiveSkillHelper.
    /// </summary>
    void onRoomSkillEntity(int id, int[] targets, int[] troopList, float[] parameters)
    {
        HeroActiveSkillHelper.SyncSkillEntity(id, targets, troopList, parameters);
    }

	/// <summary>
	/// Online multiplayer users who are not room players see a neutral finish label on the win
	/// panel. Everyone else sees win or lose from the engine's result. The config panel, hero panel
	/// and hints close before the result appears.
	/// </summary>
	void OnGameResult()
	{
        if(skill_hud != null)
        {
            skill_hud.Hide();
        }

	    bool isWin;
        if (!DFE.instance.IsSingleMode() && !RoomData.isRoomPlayer && WebSocketClient.instance.IsConnected && !DFE.instance.embattleActivity)
        {
            gameWinResult.GetComponentInChildren<UILabel>(true).text = Localization.Get("result-finish");
            isWin = true;
        }
        else
        {
            isWin = DFE.instance.isWin;
            if (isWin)
            {
                gameWinResult.GetComponentInChildren<UILabel>(true).text = Localization.Get("result-win"); 
            }
            else
            {
                gameLoseResult.GetComponentInChildren<UILabel>(true).text = Localization.Get("result-lose");
            }
        }

        configPanelObj.SetActive(false);
        heroConfigPanel.gameObject.SetActive(false);

        IngameHint.HideAll();

        ShowGameResult(isWin);
	}

	/// <summary>
	/// In auto test it leaves the room and the game at once. While the player has played five
	/// battles or fewer, it logs a tracking event with the outcome, 1v1 or 2v2, and the battle
	/// count. It then shows the shadow and the panel for the outcome.
	/// </summary>
	void ShowGameResult(bool isWin)
	{
        if (HUD.instance.isAutoTest)
        {
            // for test
            WebSocketClient.instance.RoomLeave((_) =>
            {
                Singleton<RoomData>.Instance.Reset();
                DFE.instance.LeaveGame();
                return false;
            });
            return;
        }

        if (Singleton<PlayerData>.Instance.battleNum <= 5)
        {
            var param = new List<object>();
            param.Add("isWin");
            param.Add(isWin);
            param.Add("type");
            param.Add(Singleton<RoomData>.Instance.is1V1 ? "1v1" : "2v2");
            param.Add("num");
            param.Add(Singleton<PlayerData>.Instance.battleNum);
            NewPlayerTracking.Event("F_BattleResult", param);
        }

        resultShadow.gameObject.SetActive(true);
        gameWinResult.gameObject.SetActive(false);
        gameLoseResult.transform.parent.gameObject.SetActive(false);

        if (isWin)
        {
            gameWinResult.gameObject.SetActive(true);
            if (particleWin != null)
            {
                particleWin.gameObject.SetActive(true);
                particleWin.Play();
            }
            if (particleLose != null)
            {
                particleLose.gameObject.SetActive(true);
            }
        } else
        {
            gameLoseResult.transform.parent.gameObject.SetActive(true);
            if (particleWin != null)
            {
                particleWin.gameObject.SetActive(false);
            }
            if (particleLose != null)
            {
                particleLose.gameObject.SetActive(true);
                particleLose.Play();
            }
        }
	}

	void OnGameStart()
	{

	}

	/// <summary>
	/// Single-mode games outside Embattle_Mode leave and recheck tutorials. When online, playback
	/// leaves and resets the room, activities and guild battles take the branches below, room
	/// players go to results, and anyone else clears playingRoom and leaves the room. When offline,
	/// it simply leaves the game.
	/// </summary>
	void OnClickResult()
	{
        NewPlayerTracking.Event("F_GameOverButton");
        SoundManager.PlaySFX("Sounds/sfx/decide");
        if (DFE.instance.gameMode != DFE.GameMode.Embattle_Mode && DFE.instance.IsSingleMode())
        {
            DFE.instance.LeaveGame();
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_CHECK);
        }
        else if (WebSocketClient.instance.IsConnected)
        {
            if (GamePlayback.IsPlayback())
            {
                DFE.instance.LeaveGame();
                Singleton<RoomData>.Instance.Reset();
            }
            else if (DFE.instance.embattleActivity)
            {
                if (DFE.instance.isLeftWin) {
                    int levelID = DFE.instance.LevelID;
                    // A left-side win claims the level reward only if the level is not yet
                    // finished or not yet rewarded; otherwise results open directly.
                    if (!Singleton<PlayerData>.Instance.IsLevelFinished(levelID) || !Singleton<PlayerData>.Instance.IsLevelRewarded(levelID)) {
                        // Gold is captured before LevelFinish so the result page shows the
                        // difference: 1200 before and 1500 afterwards pushes a gold reward of 300.
                        int tmp = Singleton<PlayerData>.Instance.gold;
                        WebSocketClient.instance.LevelFinish(levelID, (s) => {
                            if (s) {
                                var rp = HUD.instance.GotoResult();
                                rp.GetComponent<ResultPage>().PushReward("gold", Singleton<PlayerData>.Instance.gold - tmp);
                            }
                            return false;
                        });
                    } else {
                        HUD.instance.GotoResult();
                    }
                } else {
                    HUD.instance.GotoResult();
                    Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_CHECK);
                }
            }
            else if (DFE.instance.embattleGVG)
            {
                if (DFE.instance.isLeftWin)
                {
                    int index = -1;
                    List<ManorInfo> buildings = Singleton<GuildData>.Instance.crtBattleData.manorList;
                    // If several manors match the player ID, the last match wins. Index -1 means
                    // none matched, and results open without a report.
                    for (int i = 0; i < buildings.Count; i++)
                    {
                        var mInfo = buildings[i];
                        if (mInfo != null && mInfo.playerID.Equals(DFE.instance.LevelManor.playerID)) {
							index = i;
						}
                    }

                    if (index >= 0)
                    {
                        string embattleData = Singleton<EmbattleRecorder>.Instance.LatestRecord;
                        string base64 = MyUtils.CompressStringToBase64String(embattleData);
                        WebSocketClient.instance.GuildFightResult(index, base64, s => {
                            if (s)
                            {
                                HUD.instance.GotoResult();
                            }
                            return false;
                        });
                    } else
                    {
                        HUD.instance.GotoResult();
                    }
                }
                else
                {
                    HUD.instance.GotoResult();
                }
            }
			else if (Singleton<RoomData>.Instance.players.Exists(p => p.id == Singleton<PlayerData>.Instance.id))
			{
				HUD.instance.GotoResult();
				Singleton<MatchingData>.Instance.Reset();
			}
			else {
                Singleton<PlayerData>.Instance.playingRoom = null;
                DFE.instance.RoomLeave();
			}
        }
        else
        {
            DFE.instance.LeaveGame();
        }
	}

    /// <summary>
    /// Gives the same mm:ss form as GetTimeString for non-negative times, so 75.9 gives 01:15.
    /// Minutes above 99 show more digits.
    /// </summary>
    string TimeDisplay(float s)
    {
        int time = (int)s;
        int miao = time % 60;
        int fen = time / 60;
        string miaoStr = miao < 10 ? "0" + miao : miao.ToString();
        string fenStr = fen < 10 ? "0" + fen : fen.ToString();
        return fenStr + ":" + miaoStr;
    }

    void ShowConfigPanel()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        configPanelObj.SetActive(true);
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.ON_SHOW_INGAME_CONFIG);
    }

    void HideConfigPanel()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        configPanelObj.SetActive(false);
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.ON_HIDE_INGAME_CONFIG);
    }

    /// <summary>
    /// Draws each placement rectangle and registers it with EmbattleHelper, clearing both first. A
    /// negative LevelID uses the default list. Each entry is [left, right, down, up], shifted by
    /// -7.5 in x and +0.7 in y. For example, [0, 3, 0, 2] becomes a 3 by 2 sprite centred at (-6.0,
    /// 1.7, 40).
    /// </summary>
    void ScaleEmbattleRange()
    {
        range_container.Reset();
        EmbattleHelper.ClearEmbattleRange();
        List<List<double>> rect_list = null;
        if(DFE.instance.LevelID < 0)
        {
            rect_list = EmbattleConfig.DefaultRangeList;
        } else
        {
            var levelData = Singleton<EmbattleConfig>.Instance.GetLevelData(DFE.instance.LevelID);
            rect_list = levelData.range_list;
        }
        for (int i = 0; i < rect_list.Count; i++)
        {
            var rects = rect_list[i];
            var range = range_container.GetObject();
            range_container.MoveNext();
            range.transform.localScale = Vector3.one;
            float left = -7.5f + (float)rects[0];
            float right = -7.5f + (float)rects[1];
            float down = 0.7f + (float)rects[2];
            float up = 0.7f + (float)rects[3];
            float posX = (left + right) * 0.5f;
            float posY = (up + down) * 0.5f;
            float width = right - left;
            float height = up - down; 
            range.transform.position = new Vector3(posX, posY, 40f);
            range.scale = new Vector3(width, height, 1f);
            range.gameObject.SetActive(true);
            EmbattleHelper.PushEmbattleRange(left, right, down, up);
        }
        // Sprites left over from an earlier, larger layout are deactivated here.
        range_container.UnifyRest(MoveAway);
    }

    /// <summary>
    /// Deactivates a pooled object that is not used this pass. Each UnifyRest call here passes it.
    /// </summary>
    void MoveAway(MonoBehaviour unused)
    {
        unused.gameObject.SetActive(false);
    }

    /// <summary>
    /// Responds to TROOP_SIGN_SCALE, which is registered in OnEnter and removed in OnExit, by
    /// setting the sign's ScaleSelf size to 66.
    /// </summary>
    public void ScaleTroopSign(Notification no)
    {
        if (signScale != null)
        {
            signScale.size = 66f;
        }
    }
}
