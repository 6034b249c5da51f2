/*
 * Drives one battle from start to result. Rooms, menus and replays start a match through
 * StartGame, StartEmbattleGame or StartEmbattleRecord, which set the mode, room type, terrain,
 * per-player sync data and troops. While the match runs, Update counts the round clock down in
 * wall-clock seconds and plays countdown sounds. FixedUpdate, only when frame sync is on, takes
 * server frames from RoomData in timestamp order and advances the registered components and both
 * teams in fixed 40-unit steps. Troop deaths reported through EntityDie decide the winner,
 * GameOver slows time and shows the result, and LeaveGame, ResetGame and RemoveTroops tear the
 * state down for the next match.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

public class DFE : MonoBehaviour
{
    public enum GameMode
    {
        Normal_Mode = 0,
        Mono_Troop_Mode = 1,
        Embattle_Mode = 3,
        Embattle_Prepare = 4,
        Embattle_View = 5,
        Manual_Mode = 11
    };

    public enum RoomType
    {
        Preview = -100,
        Tutorial_2 = -11,
        Tutorial_1 = -10,
        Difficult_1 = 1,
        Difficult_2 = 2,
        Difficult_3 = 3,
        Difficult_4 = 4,

        Auto_Search_Game = 5,
        Invite_Game = 6,

        Newhand_Game = 8,

        Challenge_Game = 10,

        GVG_Formation = 20,             // 军团战布阵
        GVG_View_Formation = 21,
        GVG_Embattle = 22,              // 军团战战斗

        Embattle_Level = 100,
    }

    public const float ROUNT_TIME = 30.99f;
    public const float ROUNT_TIME_HAlF = 15.495f;

    static DFE _instance;
    /// <summary>
    /// Finds the scene's DFE on first access and caches it; if the object is destroyed, Unity's
    /// null check makes the next access search again.
    /// </summary>
    public static DFE instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<DFE>();
            return _instance;
        }
    }


    #region Events
    
    public event Action onGameStart;
    public event Action onGameResult;
    public event Action<int> onTroopDie;
    public event Action<int> onTroopRevive;
    public event Action<int, int> onTroopUpdateCustomNum;
    public event Action<bool> onLeaveGame;
    public event Action onRecordUIState;
    public event Action onClearUIRecord;
    public event Action<int, bool> onTroopHint;
    #endregion // Events

    /// <summary>
    /// 等待同步数据
    /// </summary>
    public static bool FRAME_SYNC_ENABLE = false;

    public static bool FRAME_FORCE_ENABLE = false;

    public bool _gameRunning = false;
    /// <summary>
    /// False while paused (_gameRunning false) and also in Embattle_Prepare and Embattle_View.
    /// Because of this, Update and FixedUpdate do nothing while a formation is being edited or
    /// viewed, even though _gameRunning is true.
    /// </summary>
    public bool gameRunning
    {
        get
        {
            return _gameRunning && gameMode != GameMode.Embattle_Prepare && gameMode != GameMode.Embattle_View;
        }
    }
    /// <summary>
    /// Wall-clock seconds added up by Update since the match started. Countdown sounds need more
    /// than 10, and CorrectGameTime reports it to tracking.
    /// </summary>
    public float gametimeSinceStartup = 0f;

    

    /// <summary>
    /// Set by Update while the clock is in (2, 6]. It is cleared only after the cheer sound has
    /// played.
    /// </summary>
    public bool cheerSFXFlag = false;
    public bool editMode
    {
        get
        {
            return this.gameMode == GameMode.Embattle_Prepare;
        }
    }
    public bool viewMode
    {
        get
        {
            return this.gameMode == GameMode.Embattle_View;
        }
    }
    public bool liveMode
    {
        get
        {
            // A watcher of an online room (not a room player) who has a target player to follow.
            return RoomData.isOnlineGame && !RoomData.isRoomPlayer && Singleton<RoomData>.Instance.look_target_id > 0;
        }
    }

    public bool embattleActivity
    {
        // Of the declared room types, only Embattle_Level (100) meets this test.
        get { return (int)this.roomType >= 100; }
    }
    public bool embattleFormation
    {
        get { return this.roomType == RoomType.GVG_Formation; }
    }
    public bool embattleGVG
    {
        get { return this.roomType == RoomType.GVG_Embattle; }
    }

    public bool isMatching
    {
        get
        {
            return this.roomType == RoomType.Auto_Search_Game;
        }
    }

    GameMode _gameMode = GameMode.Normal_Mode;
    /// <summary>
    /// The setter posts GAME_MODE_CHANGED only on a real change, so setting the same mode again
    /// notifies nobody.
    /// </summary>
    public GameMode gameMode
    {
        get
        {
            return this._gameMode;
        }
        set
        {
            if (_gameMode != value)
            {
                _gameMode = value;
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.GAME_MODE_CHANGED, value);
            }
        }
    }

    /// <summary>
    /// A later time than the current clock is logged with the startup time. Resetting
    /// _lastSystemTime makes the next Update measure its delta from this moment, so the new time is
    /// not shortened by the gap since the last frame.
    /// </summary>
    public void CorrectGameTime(float _time)
    {
        if (_time > this.gameTime)
        {
            NewPlayerTracking.EventTime(this.gametimeSinceStartup);
        }
        this.gameTime = _time;
        this._lastSystemTime = DateTime.Now.Ticks;
    }

    public void SetMaxIncome(int value)
    {
        this.incomeLimit = value;
    }
    /// <summary>
    /// Enum order matters: every room type below Auto_Search_Game (Preview, both tutorials,
    /// Difficult_1 to 4) counts as single, and so does each embattle mode in any room.
    /// </summary>
    public bool IsSingleMode()
    {
        return roomType < RoomType.Auto_Search_Game
            || gameMode == GameMode.Embattle_Prepare
            || gameMode == GameMode.Embattle_Mode
            || gameMode == GameMode.Embattle_View;
    }

    /// <summary>
    /// Frame count queued in RoomData and component count, refreshed on every FixedUpdate even when
    /// no step runs.
    /// </summary>
    public int dataCount = 0;
    public int componentCount = 0;
    public List<Troop> teamA = new List<Troop>();
    public List<Troop> teamB = new List<Troop>();

    public int incomeLimit = 8000;
    public int populationLimit = 80;

    /// <summary>
    /// Components stepped by FixedUpdate. Additions and removals wait in _unifyNew and _unifyDel
    /// and are applied only after a step has iterated, because changing a List inside its own
    /// foreach would throw.
    /// </summary>
    static List<IUnifyComponent> _unifyList = new List<IUnifyComponent>();

    static List<IUnifyComponent> _unifyNew = new List<IUnifyComponent>();

    static List<IUnifyComponent> _unifyDel = new List<IUnifyComponent>();


    public float RoundTime = ROUNT_TIME;
    public bool isWin;
    public bool isLeftWin = false;

    /// <summary>
    /// Round clock in seconds, counted down by Update and clamped at 0.
    /// </summary>
    public float gameTime = 5f;

    public int terrainId = 1;
    public int LevelID = -1;
    public ManorInfo LevelManor;

    public RoomType roomType = RoomType.Difficult_1;

    public DFE()
    {
    }

    /// <summary>
    /// Seconds between simulation steps. lastFixedTime counts down by Time.fixedDeltaTime, and a
    /// step runs only when it reaches 0.
    /// </summary>
    public float currentFixedTime = 0.04f;
    public float lastFixedTime = 0.04f;

    /// <summary>
    /// Simulated time in the same units as frame "gameTime". While negative, FixedUpdate runs no
    /// steps.
    /// </summary>
    public int curentTime = -1;
    public int startTime = 0;
    /// <summary>
    /// Extra lead allowed ahead of curentTime when taking frames. FixedUpdate moves it between 0
    /// and 500 depending on how far frames run ahead.
    /// </summary>
    public int buffTime = 0;

    /// <summary>
    /// Timestamp of the newest frame seen plus 100. FixedUpdate compares it with the step horizon
    /// to decide whether to advance curentTime.
    /// </summary>
    public int nextFrameTime = 100;


    /// <summary>
    /// Sync data keyed by playerUserId. _posIndexSyncDataDic caches lookups by seat position and is
    /// cleared along with it.
    /// </summary>
    public Dictionary<int, PlayerSyncData> playerSyncDataDic = new Dictionary<int, PlayerSyncData>();
    public Dictionary<int, PlayerSyncData> _posIndexSyncDataDic = new Dictionary<int, PlayerSyncData>();

    void Awake()
    {
        // Every room join reaches OnJoinRoom, which starts a match unless one is already running.
        RoomClient.instance.onJoinRoom += OnJoinRoom;
    }

    void Start()
    {
        Singleton<TilemapManager>.Instance.Initial();
    }

    private long _lastSystemTime;
	/// <summary>
	/// Uses DateTime ticks instead of Time.deltaTime, so the round clock follows real time whatever
	/// Time.timeScale is. Ticks are 100 ns, so a delta of 250,000 ticks is 0.025 s.
	/// </summary>
	private void Update()
	{
        if (!gameRunning)
            return;

        long deltaTime = DateTime.Now.Ticks - _lastSystemTime;
        float timeSinceLastFrame = deltaTime / 10000000f;
        _lastSystemTime = DateTime.Now.Ticks;
        float lastGameTime = gameTime;
        gameTime -= timeSinceLastFrame;
        gameTime = gameTime < 0f ? 0f : gameTime;
        gametimeSinceStartup += timeSinceLastFrame;

        // Each check fires once, on the frame where the clock crosses a whole second. From 5.02 to
        // 4.98, only the 5 s check passes. A large jump such as 4.5 to 2.5 passes both the 4 and 3
        // checks and plays two sounds in one frame.
        if (gameTime <= 5.0f && 5.0f < lastGameTime)
        {
            if(gametimeSinceStartup > 10f)
                SoundManager.PlaySFX("Sounds/sfx/timer");
        }
        if (gameTime <= 4.0f && 4.0f < lastGameTime)
        {
            if (gametimeSinceStartup > 10f)
                SoundManager.PlaySFX("Sounds/sfx/timer");
        }
        if (gameTime <= 3.0f && 3.0f < lastGameTime)
        {
            if (gametimeSinceStartup > 10f)
                SoundManager.PlaySFX("Sounds/sfx/timer");
        }
        if (gameTime <= 2.0f && 2.0f < lastGameTime)
        {
            if (gametimeSinceStartup > 10f)
                SoundManager.PlaySFX("Sounds/sfx/timer");
        }
        if (gameTime <= 1.0f && 1.0f < lastGameTime)
        {
            if(gametimeSinceStartup > 10f)
                SoundManager.PlaySFX("Sounds/sfx/timer");
        }

        // Arms the cheer when the round is near its end.
        if(gameTime <= 6f && 2f < gameTime)
        {
            cheerSFXFlag = true;
        }

        // Update itself never raises gameTime, so the cheer plays only after CorrectGameTime or
        // another writer sets the clock back to at least 15.495 s while the flag is armed.
        if (cheerSFXFlag && gameTime >= ROUNT_TIME_HAlF)
        {
            SoundManager.PlaySFX("Sounds/sfx/cheer");
            cheerSFXFlag = false;
        }

        // Sync data gets Unity's scaled frame delta, unlike the wall-clock round timer above.
        foreach (KeyValuePair<int, PlayerSyncData> kv in this.playerSyncDataDic)
        {
            kv.Value.TSUpdate(Time.deltaTime);
        }
    }

    void  OnApplicationPause(bool pause)
    {
	    // Only pauses during a running match lead to ChangeMaster. Resuming does nothing here.
	    if (pause) {
            if(instance.gameRunning)
            {
               RoomClient.instance.ChangeMaster();
            }
	    }
    }

    void LateUpdate()
    {
        Singleton<EmbattleRecorder>.Instance.OnUpdateGame();
    }

    protected void FixedUpdate()
    {
        // These counters update before the early returns below, even when sync is off. count2 sets
        // how many steps this tick may try: one per queued frame, and at least one.
        dataCount = Singleton<RoomData>.Instance.frameDataList.Count;
        
        int count2 = 1;
        if (dataCount > 0)
            count2 = dataCount;

        componentCount = _unifyList.Count;

        if (!FRAME_SYNC_ENABLE)
            return;

        if (!gameRunning)
            return;

        if (curentTime < 0)
            return;

        int dt = 40; // timesteps

        // Throttles stepping to currentFixedTime. With 0.02 s fixed updates and 0.04 s steps,
        // every second FixedUpdate runs the loop.
        lastFixedTime -= Time.fixedDeltaTime;
        if (lastFixedTime > 0)
            return;

        lastFixedTime = currentFixedTime;

        for (int i = 0; i < count2; i++)
        {
            // Catch-up steps after the first stop once one frame or fewer is left, so extra steps
            // never empty the queue.
            if (i > 0 && Singleton<RoomData>.Instance.frameDataList.Count <= 1)
                return;

            if (Singleton<RoomData>.Instance.frameDataList.Count > 0)
            {
                //接收command数据  处理服务器发送过来的游戏指令
                var data = Singleton<RoomData>.Instance.frameDataList[0];
                // This local shadows the gameTime field; it is the frame's integer timestamp, not
                // the round clock. nextFrameTime is updated even when the frame is not yet taken.
                var gameTime = Convert.ToInt32(data["gameTime"]);
                nextFrameTime = gameTime + 100;

                // A frame is applied only once it falls within the horizon curentTime + 40 +
                // buffTime. Example: curentTime 1000, buffTime 0, frame at 1020 gives 1020 <=
                // 1040, so it is applied and removed.
                if (gameTime <= curentTime + dt + buffTime)
                {
                    Singleton<RoomData>.Instance.Update2(data);

                    Singleton<RoomData>.Instance.frameDataList.Remove(data);
                }
            }



            // When the newest frame plus 100 is still behind the horizon, curentTime does not
            // advance. On the first pass buffTime grows by 1 up to 500, and the step is skipped
            // only if FRAME_FORCE_ENABLE is set. Later passes stop the loop. Example: frame at
            // 1020 gives nextFrameTime 1120, which is not below 1040, so time advances to 1040.
            if (nextFrameTime < curentTime + dt + buffTime)
            {
                if (i == 0)
                {
                    if (this.buffTime < 500)
                    {
                        this.buffTime++;

                        if (DFE.FRAME_FORCE_ENABLE)
                            return;

                    }
                }
                else
                {

                    return;
                }
            }
            else
            {
                // Catch-up steps that keep up shrink the buffer by 1, down to 0.
                if (i > 0)
                {
                    if (this.buffTime > 0)
                    {
                        this.buffTime--;
                    }
                }
               
                curentTime += dt;
            }



            // The same fixed 40-unit step is turned into the float delta given to every component
            // and troop.
            float time = MyUtils.FixedToFloat(dt);

            // Components run first, then team A, then team B, in list order each step.
            foreach (var c in _unifyList)
            {
                c.UpdateUnify(time);
            }

            foreach (var t in teamA)
            {
                t.FixedUpdate2(time);
            }
            foreach (var t in teamB)
            {
                t.FixedUpdate2(time);
            }

            // Pending removals are applied before pending additions. A component added and removed
            // in the same step is therefore removed from the pending list first, then appended,
            // and stays registered.
            foreach (var c in _unifyDel)
            {
                if (_unifyList.Contains(c))
                    _unifyList.Remove(c);
            }

            _unifyList.AddRange(_unifyNew);
            _unifyNew.Clear();
            _unifyDel.Clear();
        }
    }

    /// <summary>
    /// Ignored while frame sync is off, so components created outside synced play are never
    /// stepped. The component joins _unifyList only at the end of the next step.
    /// </summary>
    public static void addUnify(IUnifyComponent c)
    {
        if (!FRAME_SYNC_ENABLE) return;

        _unifyNew.Add(c);
    }

    /// <summary>
    /// Also ignored while sync is off. A component queued for removal keeps being updated through
    /// the current step.
    /// </summary>
    public static void delUnify(IUnifyComponent c)
    {
        if (!FRAME_SYNC_ENABLE) return;

        _unifyDel.Add(c);
    }

    void OnJoinRoom()
    {
        RoomData roomData = Singleton<RoomData>.Instance;
        // A join during a running match is ignored entirely, including tracking.
        if (gameRunning)
            return;

        StartGame(roomData.type, roomData.mode, roomData.terrain);

        // reset realtime when a new game is starting
        Singleton<Game.GTime.GameTimeMgr>.Instance.Reset();

        bool flag = true;
        // Analytics are skipped when the stored "tracking_game" string equals this room's name.
        if (UnityEngine.PlayerPrefs.HasKey("tracking_game"))
        {
            string str = UnityEngine.PlayerPrefs.GetString("tracking_game");
            if (str.Equals(roomData.name))
            {
                flag = false;
            }
        }

        if (flag)
        {
            if (PlayerSyncData.isPlayer)
            {
                // 6 is the Invite_Game value. The mode cases 0, 1 and 11 match Normal_Mode,
                // Mono_Troop_Mode and Manual_Mode. Other modes send no mode or bet event.
                if (roomData.type == 6)
                {
                    Tracking.Event("GameType", "private_game");
                    Tracking.Event("game_private", roomData.is1V1 ? "1v1" : "2v2");

                    switch (roomData.mode)
                    {
                        case 0:
                            Tracking.Event("game_private_mode", roomData.isMaxIncome ? "normal_max" : "normal");
                            if (roomData.bet > 0)
                            {
                                Tracking.Event("game_private_bet", "normal");
                            }
                            break;

                        case 1:
                            Tracking.Event("game_private_mode", roomData.isMaxIncome ? "mono_troop_max" : "mono_troop");
                            if (roomData.bet > 0)
                            {
                                Tracking.Event("game_private_bet", "mono_troop");
                            }
                            break;

                        case 11:
                            Tracking.Event("game_private_mode", roomData.isMaxIncome ? "manual_max" : "manual");
                            if (roomData.bet > 0)
                            {
                                Tracking.Event("game_private_bet", "manual");
                            }
                            break;
                    }
                }
                else
                {
                    Tracking.Event("GameType", "arena_game");
                    Tracking.Event("game_arena", roomData.is1V1 ? "1v1" : "2v2");
                }
            }
            else
            {
                Tracking.Event("GameType", "watching_game");
            }
        }
    }

    /// <summary>
    /// roomType, gameMode and terrainId are raw ints and are cast to the enums without checks. Old
    /// troops are removed only while the socket is connected.
    /// </summary>
    public void StartGame(int roomType, int gameMode, int terrainId)
    {
        if (WebSocketClient.instance.IsConnected)
            RemoveTroops();

        GameCamera.instance.Reset();
        _gameRunning = true;
        

        RoundTime = ROUNT_TIME;
        // Sets the clock to 6 s and resets the wall-clock baseline.
        CorrectGameTime(6f);
        // Startup time is reset only offline or outside online games. A connected online game
        // keeps its accumulated value.
        if (!WebSocketClient.instance.IsConnected || !RoomData.isOnlineGame)
        {
            gametimeSinceStartup = 0f;
        }

        this.gameMode = (GameMode)gameMode;
        this.roomType = (RoomType)roomType;

        this.terrainId = terrainId;
        // Terrain cycles over three kinds: ids 1, 2, 3, 4 map to 0, 1, 2, 0.
        Singleton<TilemapManager>.Instance.LoadTerrain((TerrainType)((this.terrainId - 1) % 3));

        // Speed hack check
        if (IsSingleMode())
        {
            bool enable = Grid.GetGameConfig<int>("speed_hack_checker", 0) == 1;
            SpeedHackDectecting.DectectEnable(enable);
        }

        // Every embattle mode loads and prepares embattle data and sets the income cap to 0.
        if (this.gameMode == GameMode.Embattle_Mode || this.gameMode == GameMode.Embattle_Prepare || this.gameMode == GameMode.Embattle_View)
        {
            Singleton<EmbattleData>.Instance.FakeData();
            Singleton<EmbattleData>.Instance.PrepareGame();
            SetMaxIncome(0);
        }

        HeroSkillController.ReleaseSkillData();
        HeroSkillController.CreateSkillData();

        // Must run after HeroSkillController rebuilds its data, because CreateUnit reads skill
        // effects.
        if (this.gameMode == GameMode.Embattle_Prepare || this.gameMode == GameMode.Embattle_View)
        {
            createEmbattleUnits();
        }

        if (this.gameMode == GameMode.Embattle_View || this.roomType == RoomType.GVG_Formation || this.roomType == RoomType.GVG_Embattle)
        {
            if (onRecordUIState != null)
                onRecordUIState();
        }
        else
        {
            
            if (onClearUIRecord != null)
                onClearUIRecord();
        }

        Action callback = () =>
        {
            // Compares the int parameter, not the field. Preview rooms load without entering the
            // HUD or firing onGameStart.
            if (roomType != (int)RoomType.Preview)
            {
                HUD.instance.GotoGame();

                if (onGameStart != null)
                    onGameStart();
            }
        };

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.GAME_LOADING, callback);

        // Stops a ResultPage coroutine still waiting from an earlier match.
        StopAllCoroutines();
    }

    /// <summary>
    /// 开始战斗
    /// </summary>
    public void StartEmbattleGame()
    {
        // Works only from formation editing. Moving to Embattle_Mode makes gameRunning true, and
        // both old lists are saved before the start is announced.
        if (gameMode != GameMode.Embattle_Prepare)
            return;

        gameMode = GameMode.Embattle_Mode;
        gameTime = 0f;
        gametimeSinceStartup = 0f;

        Singleton<EmbattleRecorder>.Instance.OnStartGame();
        Singleton<EmbattleData>.Instance.SaveToOldList(true);
        Singleton<EmbattleData>.Instance.SaveToOldList(false);
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.EMBATTLE_GAME_START);

        Tracking.Event("GameType", "embattle_game");
    }

    /// <summary>
    /// playerData needs at least two entries, left then right. Left units take netIds from 1 and
    /// right units from 10001; the bosses take 0 and 10000.
    /// </summary>
    public void StartEmbattleRecord(string lData, string rData, List<List<string>> playerData)
    {
        GameCamera.instance.Reset();
        _gameRunning = true;

        gameTime = 0f;
        gametimeSinceStartup = 0f;
        gameMode = DFE.GameMode.Embattle_Mode;
        roomType = DFE.RoomType.Embattle_Level;
        // Random.Range with ints excludes the upper bound, so terrainId is 1 to 4. The terrain
        // actually loaded comes from LoadRandomTerrain separately.
        terrainId = UnityEngine.Random.Range(1, 5);
        Singleton<TilemapManager>.Instance.LoadRandomTerrain();

        LevelData left = EmbattleConfig.ParseLevelData(lData);
        LevelData right = EmbattleConfig.ParseLevelData(rData);

        ClearSyncData();
        PlayerSyncData p1 = (PlayerSyncData)PlayerSyncData.Obtain();
        p1.InitialData(left.heroInfo, 1, playerData[0], true);
        p1.InitTroopSkillSwitch();
        DFE.instance.playerSyncDataDic[p1.playerUserId] = p1;

        PlayerSyncData p2 = (PlayerSyncData)PlayerSyncData.Obtain();
        p2.InitialData(right.heroInfo, 2, playerData[1], true);
        p2.InitTroopSkillSwitch();
        DFE.instance.playerSyncDataDic[p2.playerUserId] = p2;

        _createEmbattleUnits(p1, left.levelData, true, 1);
        _createEmbattleUnits(p2, right.levelData, false, 10001);

        p1.boss = DFE.instance.CreateUnit(p1, 0, p1.currentHero, p1.heroLv);
        p1.boss.faceDirection = -1;
        p2.boss = DFE.instance.CreateUnit(p2, 10000, p2.currentHero, p2.heroLv);
        p2.boss.faceDirection = -1;
        HUD.instance.GotoGame();
        StopAllCoroutines();

        if (onGameStart != null)
            onGameStart();
    }


    /// <summary>
    /// 暂停游戏
    /// </summary>
    public void PauseGame()
    {
        // Stops both Update and FixedUpdate, since both check gameRunning. Coroutines and
        // Time.timeScale are not affected.
        _gameRunning = false;
    }

    /// <summary>
    /// 恢复游戏
    /// </summary>
    public void ResumeGame()
    {
        _gameRunning = true;
    }

    public bool IsTutorialLevel()
    {
        return roomType == RoomType.Tutorial_1 || roomType == RoomType.Tutorial_2;
    }

    /// <summary>
    /// 离开游戏
    /// </summary>
    public void LeaveGame(bool showAd = true)
    {
        // Restores global state that a match may have changed: time scale, income cap, game time
        // and playback.
        SpeedHackDectecting.DectectEnable(false);
        gametimeSinceStartup = 0f;
        Time.timeScale = 1f;
        incomeLimit = 8000;

		Singleton<Game.GTime.GameTimeMgr>.Instance.Reset();

		GamePlayback.Quit();

		SingleGameManager.instance.enabled = false;

        HeroSkillController.ReleaseSkillData();
        HeroSkillController.CreateCurrentSkillData();

        // The flag is computed before ResetGame sets the mode back to Normal_Mode, so leaving from
        // formation editing or viewing reports false.
        if (onLeaveGame != null)
            onLeaveGame(showAd && gameMode != GameMode.Embattle_Prepare && gameMode != GameMode.Embattle_View);

        ResetGame();

        Singleton<TilemapManager>.Instance.Hide();

    }

    /// <summary>
    /// Room data is cleared right away. LeaveGame and the caller's callback run only when the
    /// socket's leave reply arrives, and the reply handler always returns false.
    /// </summary>
    public void RoomLeave(Action callback = null)
    {
        Singleton<RoomData>.Instance.Reset();

        WebSocketClient.instance.RoomLeave((bool b) =>
        {
            LeaveGame();

            if (callback != null)
                callback();

            return false;
        });
    }

    public void ResetGame()
    {
        _gameRunning = false;
        // The reset state is Auto_Search_Game and Normal_Mode. If the mode changes,
        // GAME_MODE_CHANGED is posted.
        roomType = RoomType.Auto_Search_Game;
        gameMode = GameMode.Normal_Mode;
        LevelID = -1;

        ClearSyncData();
        RemoveTroops();

        // Pending lists are cleared too, so components queued during the last match are not added
        // in the next one.
        _unifyList.Clear();
        _unifyNew.Clear();
        _unifyDel.Clear();

        // Turns sync off last. From here addUnify and delUnify ignore calls until something turns
        // it on again.
        DFE.FRAME_SYNC_ENABLE = false;
    }

    public void RemoveTroops()
    {
        // Destroy takes effect at the end of the frame, so the child scan below still finds
        // objects under these troops.
        foreach (Troop troop in teamA)
        {
            troop.reset();
            Destroy(troop.gameObject);
        }
        foreach (Troop troop in teamB)
        {
            troop.reset();
            Destroy(troop.gameObject);
        }
        teamA.Clear();
        teamB.Clear();

        // Includes this object's own Transform and all active descendants. Names are checked in
        // order, so a name containing both "AnimObj" and "Attack" is handled only as AnimObj.
        // Other objects are left alone.
        Transform[] transforms = transform.GetComponentsInChildren<Transform>();
        foreach (Transform trans in transforms)
        {
            string name = trans.name;

            if (name.Contains("AnimObj"))
            {
                AnimObj avar = trans.GetComponent<AnimObj>();
                if (avar != null)
                {
                    avar.DestroyObject();
                }

            }
            else if (name.Contains("Attack"))
            {
                Attack atk = trans.GetComponent<Attack>();
                if (atk != null)
                {
                    atk.Release();
                }

            }
            else if (name.Contains("Particles"))
            {
                Destroy(trans.gameObject);
            }


        }
    }

    /// <summary>
    /// Same cleanup as RemoveTroops, except troops flagged isBoss stay in their team lists in their
    /// original order.
    /// </summary>
    public void RemoveTroopsWithoutHero()
    {

        List<Troop> oldTroops = new List<Troop>();

        foreach (Troop troop in teamA)
        {
            if (troop.isBoss)
            {

                oldTroops.Add(troop);
                continue;
            }

            troop.reset();
            Destroy(troop.gameObject);
        }
        teamA.Clear();
        teamA.AddRange(oldTroops);

        oldTroops.Clear();
        foreach (Troop troop in teamB)
        {
            if (troop.isBoss)
            {
                oldTroops.Add(troop);
                continue;
            }

            troop.reset();
            Destroy(troop.gameObject);
        }
        teamB.Clear();
        teamB.AddRange(oldTroops);

        Transform[] transforms = transform.GetComponentsInChildren<Transform>();
        foreach (Transform trans in transforms)
        {
            string name = trans.name;

            if (name.Contains("AnimObj"))
            {
                AnimObj avar = trans.GetComponent<AnimObj>();
                if (avar != null)
                {
                    avar.DestroyObject();
                }

            }
            else if (name.Contains("Attack"))
            {
                Attack atk = trans.GetComponent<Attack>();
                if (atk != null)
                {
                    atk.Release();
                }

            }
            else if (name.Contains("Particles"))
            {
                Destroy(trans.gameObject);
            }


        }
    }

    public void ClearSyncData()
    {

        // Each entry is released before the maps are cleared, so references held elsewhere must
        // not be used afterwards. The position cache is cleared too, so stale seat lookups do not
        // survive.
        foreach (KeyValuePair<int, PlayerSyncData> kv in this.playerSyncDataDic)
        {
            kv.Value.Release();
        }
        playerSyncDataDic.Clear();
        _posIndexSyncDataDic.Clear();
    }


    public PlayerSyncData GetPlayerSyncData(int id)
    {
        if (playerSyncDataDic.ContainsKey(id))
        {
            return playerSyncDataDic[id];
        }
        return null;
    }

    /// <summary>
    /// Caches the result of a linear search by seat, including null. A seat looked up before its
    /// player is added keeps returning null until ClearSyncData.
    /// </summary>
    public PlayerSyncData GetPlayerSyncDataByPos(int posID)
    {
        if (_posIndexSyncDataDic.ContainsKey(posID))
        {
            return _posIndexSyncDataDic[posID];
        }

        PlayerSyncData retV = null;
        foreach (var kv in playerSyncDataDic)
        {
            if (kv.Value.pos == posID)
            {
                retV = kv.Value;
                break;
            }
        }

        _posIndexSyncDataDic[posID] = retV;
        return retV;
    }

    public PlayerSyncData GetTeammateSyncData(int selfID)
    {
        var selfV = GetPlayerSyncData(selfID);
        if (selfV == null)
            return null;

        // Pairs seats 1 with 3 and 2 with 4. Example: pos 2 gives ((2+1)%4)+1 = 4, and pos 3 gives
        // (4%4)+1 = 1.
        int teamPosID = ((selfV.pos + 1) % 4) + 1;
        return GetPlayerSyncDataByPos(teamPosID);
    }

    /// <summary>
    /// Players with a negative id get no unit. base_ei holds unmodified stats (hero stats by
    /// level), and ei holds the player's battle-adjusted stats. The originalDamage values come from
    /// base_ei.
    /// </summary>
    public Troop CreateUnit(PlayerSyncData player, int netId, int troopId, int level = 1)
    {
        if (player.playerUserId < 0)
            return null;

        EnetityInfo base_ei = EnetityInfo.IsHero(troopId) ? Singleton<HeroUpgradeProperty>.Instance.GetHeroEnetityWithLV(troopId, level) : Grid.GetEnetityInfoByID(troopId);
        EnetityInfo ei = Grid.GetBattleEnetityInfo(player.playerUserId, troopId, level);
        return CreateUnit(player, netId, base_ei, ei, level);
    }

    /// <summary>
    /// Uses the given info as both base and battle stats. Returns null for an unknown player id.
    /// </summary>
    public Troop CreateUnit(int playerID, int netId, EnetityInfo info, int level = 1)
    {
        PlayerSyncData player = GetPlayerSyncData(playerID);
        if (player == null) return null;

        return CreateUnit(player, netId, info, info, level);
    }

    public Troop CreateUnit(PlayerSyncData player, int netId, EnetityInfo base_ei, EnetityInfo ei, int level = 1)
    {
        if (player.playerUserId < 0)
            return null;


        // Heroes spawn exactly at the player position. Other units get an offset and raise
        // onTroopHint.
        int troopId = (int)ei.id;
        Vector3 position_next = player.position;
        if (!ei.IsHero())
        {
            if (RoomData.isOnlineGame)
            {
                // Online offsets depend only on the room's created value, netId and troopId, with
                // no shared random state, so the same inputs always give the same spot. Each axis
                // gets up to 500 fixed-point units added in fixed-point form, then converted back
                // to float.
                int seed = UnityEngine.Mathf.CeilToInt((Singleton<RoomData>.Instance.created + netId * netId + netId) / (netId + troopId + 1) * (troopId + 1));
                RandomIns rins = new RandomIns(seed);
                int x = rins.Range(-500, 500);
                int y = rins.Range(-500, 500);
                int z = rins.Range(-500, 500);
                position_next.x = MyUtils.FixedToFloat(MyUtils.FloatToFixed(position_next.x) + x);
                position_next.y = MyUtils.FixedToFloat(MyUtils.FloatToFixed(position_next.y) + y);
                position_next.z = MyUtils.FixedToFloat(MyUtils.FloatToFixed(position_next.z) + z);
            }
            else
            {
                // Offline games use Unity's random generator: a point within 0.5 in x and y, with
                // z left unchanged.
                position_next += (Vector3)(UnityEngine.Random.insideUnitCircle * 0.5f);
            }


            if (onTroopHint != null)
                onTroopHint(troopId, player.isLeft);

        }

        
		Troop troop = GameObjectPool.Instantiate<Troop>("Prefabs/Troop", transform, position_next);
        


        troop.playerID = player.playerUserId;
        troop.skillLv = player.activeSkillLv;
        troop.playerPosID = player.pos;

        troop.name = ei.name;
        troop.netId = netId;
        troop.troopId = troopId;

        // The library may arrive later through the callback. If it is not found, the empty library
        // is set so the animator still has one.
        bool isFind = AnimationLibrary.LoadAnimationLibrary(ei.name, (tk2dSpriteAnimation lib) =>
        {
            troop.anim.Library = lib;
            if (troop.isBoss)
            {
                troop.play("idle");
                troop.GetComponent<MeshRenderer>().sharedMaterial.shader = Shader.Find("tk2d/BlendAdditiveVertexColor");
            }
        });

        if (!isFind)
        {
            troop.anim.Library = AnimationLibrary.emptyLib;
        }

        troop.isBoss = ei.IsHero();
        troop.x = position_next.x;
        troop.y = position_next.y;
        troop.z = 0;
        troop.antiType = (int)ei.antiType;
        troop.SetInitPosition(position_next.x, position_next.y);
        troop.moveSpeed = (float)ei.moveSpeed * Grid.GetGameConfig("entity_move_spd_factor");
        // Stores the time between attacks, the inverse of the scaled rate. Example: weaponSpeed 2
        // with factor 1 gives 0.5.
        troop.weaponSpeed = 1f / ((float)ei.weaponSpeed * Grid.GetGameConfig("entity_attack_spd_factor"));
        troop.critical = ei.critical;
        float get_dodge_factor = Grid.GetGameConfig<float>("entity_dodge_factor", 1f);
        troop.dodge = (float)ei.dodge * get_dodge_factor;
        troop.anti_cri = ei.anti_cri;
        troop.anti_dodge = ei.anti_dodge;
        troop.anti_cri_damage = ei.anti_cri_damage;
        troop.damage1 = ei.damage1;
        troop.damage2 = ei.damage2;

        troop.originalDamage1 = base_ei.damage1;
        troop.originalDamage2 = base_ei.damage2;

        troop.level = level;
        troop.armor = ei.armor;
        troop.armorTypeID = ei.armorTypeID;

        int hp = (int)ei.hp;
        troop.hp = (float)hp;
        troop.maxHp = (float)hp;
        troop.wss = ei.wss;
        troop.hwss = ei.hwss;
        troop.population = ei.population;

        //单位的散射范围
        troop.fireRangeX = (float)ei.range * 0.3f;
        //Troop星球的攻击范围
        troop.range = (float)ei.range;

        troop.fireRangeXInt = MyUtils.FloatToFixed(troop.fireRangeX);

        troop.transform.parent = transform;

        troop.anti_attack = 0f;
        troop.scale = 1f;

        troop.crtDamageType = (Troop.DamageType)(int)ei.damageType;

        troop.dieSFX = string.IsNullOrEmpty(ei.dieSFX) ? "Sounds/sfx/die" : string.Format("Sounds/sfx/{0}", ei.dieSFX);

        int specialAttkId = ei.GetSpecailAttakID();
        troop.crtAttackType = specialAttkId > 0 ? ((Troop.AttackType)specialAttkId) : Troop.AttackType.Normal;

        // One pooled FloatVector is reused for every skill query, boxed into data and passed by
        // ref. Its value is set to 0 before each query so one result cannot leak into the next,
        // and it is released after the last read.
        FloatVector floatVector = FloatVector.Obtain();
        floatVector.value = 0f;
        object data = floatVector;

        HeroSkillController.DoEffect((int)troop.playerID, troopId,
          typeof(HeroSkillRuntimeValue), HeroSkillBase.SkillType.Increase_Damage_To_Hero, ref data);

        troop.attack_to_hero_factor = (data as FloatVector).value;

        floatVector.value = 0f;

        // Only heroes receive the reduction of damage taken from hero attacks. Other units keep
        // anti_attack_to_hero_factor unchanged.
        if (ei.IsHero())
        {
            HeroSkillController.DoEffect((int)troop.playerID, troopId,
                typeof(HeroSkillRuntimeValue), HeroSkillBase.SkillType.Decrease_Damage_To_Hero, ref data);

            troop.anti_attack_to_hero_factor = (data as FloatVector).value;
        }

        floatVector.value = 0f;

        HeroSkillController.DoEffect((int)troop.playerID, troopId,
            typeof(HeroSkillRuntimeValue), HeroSkillBase.SkillType.Increase_Damage_Value, ref data);

        // The generic damage bonus is the skill effect plus the glyph bonus. The light and heavy
        // bonuses come from glyphs only.
        troop.attack_factor = (data as FloatVector).value;

        floatVector.value = 0f;

        HeroSkillController.DoGlyphs((int)troop.playerID, troopId,
            HeroSkillBase.SkillType.Increase_Damage_Value, ref data);

        troop.attack_factor += (data as FloatVector).value;

        floatVector.value = 0f;

        HeroSkillController.DoGlyphs((int)troop.playerID, troopId,
            HeroSkillBase.SkillType.Increase_Damage_Lite_Value, ref data);

        troop.attack_lite_factor = (data as FloatVector).value;

        floatVector.value = 0f;

        HeroSkillController.DoGlyphs((int)troop.playerID, troopId,
            HeroSkillBase.SkillType.Increase_Damage_Heavy_Value, ref data);

        troop.attack_heavy_factor = (data as FloatVector).value;
        floatVector.value = 0f;

        HeroSkillController.DoEffect((int)troop.playerID, troopId,
            typeof(HeroSkillRuntimeValue), HeroSkillBase.SkillType.Decrease_Hurt_Value, ref data);

        troop.hurt_factor = (data as FloatVector).value;
        floatVector.Release();

        troop.isLeft = player.isLeft;
        // flagList is the unit's own team and targetList the enemy team. Team A is the left side.
        troop.flagList = player.isLeft ? teamA : teamB;
        troop.targetList = player.isLeft ? teamB : teamA;

        troop.yingzi.spriteId = troop.yingzi.GetSpriteIdByName(player.isLeft ? "yingzi_red" : "yingzi_blue");

        troop.flagList.Add(troop);
        troop.Init(ei, player);
        // Only for the local player's own units whose sync data has no network player.
        if (PlayerSyncData.isPlayer && troop.playerID == PlayerSyncData.self.playerUserId && player.netPlayer == null)
        {
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.TROOP_SIGN_SCALE);
        }

        // data is reused to pass the troop itself to the heal effect below.
        data = troop;
        if (EnetityInfo.IsHero(troop.troopId))
        {
            // Whichever hero is created last becomes the player's boss. The silence applies only
            // to the local player's hero.
            player.boss = troop;

            // Silence the active skill
            if (player.playerUserId == Singleton<PlayerData>.Instance.id && player.silenceTime > 0f)
            {
                HeroActiveSkillHelper.SkillSilence(troop, player.silenceTime);
            }
        }
        else
        {
            troop.scale = 1f;
            HeroSkillController.DoEffect(player.playerUserId, (int)troop.troopId,
                typeof(HeroSkillHeal), HeroSkillBase.SkillType.Heal, ref data);
        }

        // Left units face -1 and right units face 1. Callers may override this after creation.
        troop.faceDirection = player.isLeft ? -1 : 1;

        // Grid coordinates come from the transform position after spawning; later changes to x and
        // y by callers do not update them.
        Singleton<TroopGrid.TroopGrid>.Instance.GetCoord(troop.transform.position, out troop.grid_x, out troop.grid_y);

        return troop;
    }

    /// <summary>
    /// 创建编辑单位
    /// </summary>
    void createEmbattleUnits()
    {
        // Start point of the grid used when the opponent has no saved list. Example: startY = -0.3
        // * 5.5 + 0.7 = -0.95.
        float offX = 0.3f;
        float offY = 0.3f;
        float startX = 4f;
        float startY = -offY * 5.5f + 0.7f;

        // Create boss
        PlayerSyncData ps1 = GetPlayerSyncDataByPos(1);
        PlayerSyncData ps2 = GetPlayerSyncDataByPos(2);

        ps1.boss = DFE.instance.CreateUnit(ps1, 0, ps1.currentHero, ps1.heroLv);
        ps1.boss.faceDirection = -1;

        // In view mode the saved left army is rebuilt, and its total cost and population are
        // subtracted from seat 1's money and population.
        if (viewMode)
        {
            _createEmbattleUnits(ps1, Singleton<EmbattleData>.Instance.dataList, true);

            int cost = 0;
            int population = 0;

            for (int i = 0; i < teamA.Count; i++)
            {
                Troop troop = teamA[i];
                EnetityInfo ei = Grid.GetEnetityInfoByID((int)troop.troopId);
                cost += (int)ei.cost;
                population += (int)ei.population;
            }

            ps1.money -= cost;
            ps1.population -= population;
        }

        if (ps2 != null)
        {
            // An empty saved list makes the opponent use the slot-based layout in otherBattleDic.
            // Otherwise the saved list is placed mirrored on the right with netIds from 10001.
            if (Singleton<EmbattleData>.Instance.dataList.Count == 0)
                _createEmbattleUnits(ps2, Singleton<EmbattleData>.Instance.otherBattleDic, startX, startY, offX, offY);
            else
                _createEmbattleUnits(ps2, Singleton<EmbattleData>.Instance.dataList, false, 10001);

            ps2.boss = DFE.instance.CreateUnit(ps2, 1, ps2.currentHero, ps2.heroLv);
            ps2.boss.faceDirection = 1f;
        }

    }

    /// <summary>
    /// Each key is a slot on a grid four rows high: row posID % 4, column posID / 4 (already
    /// integer division). Every slot is 3 steps wide and tall. Example: posID 5 gives row 1, column
    /// 1, and starts at x = 4 + 0.9 = 4.9, y = -0.95 + 0.9 = -0.05.
    /// </summary>
    void _createEmbattleUnits(PlayerSyncData syncData, Dictionary<int, int[]> data, float startX, float startY, float offX, float offY)
    {
        Dictionary<int, int[]>.Enumerator enumerator = data.GetEnumerator();
        while (enumerator.MoveNext())
        {
            KeyValuePair<int, int[]> pair = enumerator.Current;
            int posID = pair.Key;
            int[] ids = pair.Value;
            if (ids == null)  continue;

            int posY = posID % 4;
            int posX = Mathf.FloorToInt(posID / 4);
            float _startX = startX + offX * 3 * posX;
            float _startY = startY + offY * 3 * posY;

            // Units fill a slot three per column, going up by offY. After every third unit the
            // next column starts offX to the right and 3 * offY lower. All units here get netId 0
            // and keep default facing.
            for (int i = 0; i < ids.Length; i++)
            {
                Troop troop = CreateUnit(syncData, 0, ids[i], 1);
                troop.x = _startX;
                troop.y = _startY;
                _startY += offY;
                if (i % 3 == 2)
                {
                    _startX += offX;
                    _startY -= offY * 3;
                }
            }
        }
    }

    /// <summary>
    /// The left side uses stored x as given and the right side uses -x, so the two formations
    /// mirror each other. netIds rise by one per unit from the starting value.
    /// </summary>
    void _createEmbattleUnits (PlayerSyncData syncData, List<TroopData> dataList, bool isLeft = false, int netID = 0)
    {
        for (int i = 0; i < dataList.Count; i++)
        {
            TroopData t = dataList[i];
            Troop troop = CreateUnit(syncData, 0, (int)t.id, 1);
            troop.x = isLeft ? t.x : -t.x;
            troop.y = t.y;
            troop.SetInitPosition(troop._x, troop._y);
            troop.faceDirection = isLeft ? -1f : 1f;
            troop.netId = netID++;
        }
    }

    /// <summary>
    /// 部队被复活
    /// </summary>
    /// <param name="troop"></param>
    public void EntityRevive(Troop troop)
    {
        if (onTroopRevive != null)
            onTroopRevive((int)troop.netId);
    }

    /// <summary>
    /// 部队被尝试杀死
    /// </summary>
    /// <param name="troop"></param>
    public void TryTroopDie(Troop troop)
    {
        if (onTroopDie != null)
            onTroopDie((int)troop.netId);
    }
    /// <summary>
    /// 部队被杀死
    /// </summary>
    /// <param name="troop"></param>
    public void EntityDie(Troop troop)
    {
        if (DFE.FRAME_SYNC_ENABLE == false)
        {
            if (onTroopDie != null)
                onTroopDie((int)troop.netId);
        }

        // Both flags start true. Outside embattle, each living player clears the flag of the
        // opposing side.
        bool leftWin = true;
        bool rightWin = true;

        if (gameMode == GameMode.Embattle_Mode)
        {
            leftWin = false;
            rightWin = false;

            // In embattle, a boss death gives the win to the other side. Otherwise an empty team A
            // gives the win to the right and an empty team B gives it to the left.
            if (troop.isBoss)
            {
                if (troop.isLeft)
                {
                    rightWin = true;
                }
                else {
                    leftWin = true;
                }
            }
            else if (teamA.Count <= 0)
            {
                rightWin = true;
            }
            else if (teamB.Count <= 0)
            {
                leftWin = true;
            }
            else if (teamA.Count == 1 && teamB.Count == 1)
            {
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.EMBATTLE_FADE_IN, OnEmbattleFadeIn);
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.EMBATTLE_FADE_OUT, OnEmbattleFadeOut);
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.FADE_IN_AND_OUT, 0.1f, 0.05f, 0.1f);
            }

            Singleton<EmbattleRecorder>.Instance.OnDeadTroop(troop);
            if (leftWin || rightWin)
            {
                Singleton<EmbattleRecorder>.Instance.OnFinishGame();
            }
        }
        else
        {
            // Outside embattle, only hero deaths can end the match.
            if (!EnetityInfo.IsHero(troop.troopId))
                return;

            Dictionary<int, PlayerSyncData>.Enumerator enumerator = playerSyncDataDic.GetEnumerator();
            while (enumerator.MoveNext())
            {
                PlayerSyncData syncData = enumerator.Current.Value;
                if (syncData.hp > 0)
                {
                    if (syncData.isLeft)
                    {
                        rightWin = false;
                    }
                    else {
                        leftWin = false;
                    }
                }
            }
        }

        // If both sides have no living player, the left side is declared the winner.
        if (leftWin)
        {
            GameOver(true, troop);
        }
        else if (rightWin)
        {
            GameOver(false, troop);
        }
    }

    public void EntityUpdateCustomNum(Troop troop, int customValue)
    {
        if (this.onTroopUpdateCustomNum != null)
            this.onTroopUpdateCustomNum((int)troop.netId, customValue);
    }

    /// <summary>
    /// 游戏是否结束
    /// </summary>
    public bool isOver
    {
        get
        {
            bool leftLive = false;
            bool rightLive = false;

            Dictionary<int, PlayerSyncData>.Enumerator enumerator = playerSyncDataDic.GetEnumerator();
            while (enumerator.MoveNext())
            {
                PlayerSyncData syncData = enumerator.Current.Value;
                if (syncData.hp > 0)
                {
                    if (syncData.isLeft)
                    {
                        leftLive = true;
                    }
                    else {
                        rightLive = true;
                    }
                }
            }

            return !leftLive || !rightLive;
        }
    }

    void GameOver(bool leftWin, Troop lastDie)
    {
        // Slow motion of 0.2 also stretches ResultPage's scaled waits. Its first 0.35 s wait lasts
        // about 1.75 real seconds.
        Time.timeScale = 0.2f;

        GameCamera.instance.LookCare(lastDie.transform.position);

        isLeftWin = leftWin;

        SoundManager.StopBGM(stopTime: 0.0f);

        // Win or loss is judged from the side the camera is on, not from the side that won.
        if ((leftWin && GameCamera.instance.isLeft) || (!leftWin && !GameCamera.instance.isLeft))
        {
            isWin = true;
            SoundManager.PlaySFX("Sounds/sfx/32-win-01");
        }
        else
        {
            isWin = false;
            SoundManager.PlaySFX("Sounds/sfx/34-lose-01");
        }
        

        Singleton<NotificationCenter>.Instance.Notify(NotificationID.BATTLE_GAME_OVER);

        StartCoroutine(ResultPage());
    }

    IEnumerator ResultPage()
    {
        yield return new WaitForSeconds(0.35f);
        Time.timeScale = 1f;

        // Waits while the match is paused or in an editing or viewing mode, then marks the match
        // stopped so Update and FixedUpdate halt before the result is shown.
        while (!gameRunning)
        {
            yield return new WaitForSeconds(0.5f);
        }

        _gameRunning = false;

        // Online room players also wait for the server result flag, then consume it for the next
        // match; a playback of their own battle gets none.
        if (RoomData.isOnlineGame && RoomData.isRoomPlayer && !GamePlayback.IsPlayback())
        {
            while (!RoomClient.instance.hasResult)
            {
                yield return new WaitForSeconds(0.5f);
            }
            RoomClient.instance.hasResult = false;
        }

        yield return new WaitForSeconds(0.1f);

        if (onGameResult != null)
            onGameResult();
    }

    void OnEmbattleFadeIn(Notification no)
    {
        // Sets up the last-two-units duel: pauses the simulation, places the two survivors 0.34
        // apart around the center, and centers the camera with a fixed pixels-per-meter of 330.
        SoundManager.PlayBGM("Sounds/bgm/40-duel", 2f, 0f, loop: true);
        PauseGame();
        teamA[0].x = -0.17f;
        teamB[0].x = 0.17f;

        GameCamera.instance.targetPosition = new Vector3(0, 1, 0);
        GameCamera.instance.logic_position = new Vector3(0, 1, 0);
        GameCamera.instance.transform.position = new Vector3(0, 1, 0);
        GameCamera.instance.SetPPM(330);

        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.EMBATTLE_FADE_IN, OnEmbattleFadeIn);
    }

    void OnEmbattleFadeOut(Notification no)
    {
        // Resumes the simulation that the fade-in paused and clears the canvas.
        ResumeGame();
        TutorialCanvas.DoCommand(TutorialCanvas.TCommand.CLEAR_CANVAS);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.EMBATTLE_FADE_OUT, OnEmbattleFadeOut);
    }
}
