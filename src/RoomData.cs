/*
 * Keeps the client's copy of one multiplayer room and applies the server's room messages to it.
 * Update takes each message as a dictionary of optional keys. It always applies per-gamer money,
 * income and population through Update3 first. When frame sync is on and the message carries
 * gameTime but no player list, it only buffers the frame in frameDataList; otherwise Update2
 * applies room fields, builds the player list, applies troop-skill, hp, troop, chat and skill
 * data, and raises the static and instance events listeners subscribe to. Reset clears room state,
 * so the next player list is parsed again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Game.GTime;

[System.Serializable]
public class RoomData : Singleton<RoomData>
{
    /// <summary>
    /// Room state codes stored in state; isOnlineGame and Reset compare against EMPTY.
    /// </summary>
    public static int EMPTY = 0;
    public static int PREPARE = 1;
    public static int PLAYING = 2;
    public static int FINISH = 3;

    /// <summary>
    /// Raised by Update2 with the new value whenever a message carries "time".
    /// </summary>
    public static event System.Action<float> onGameTime;
    /// <summary>
    /// Receives a full troop snapshot, used when the "troops" payload has fewer than two lists.
    /// </summary>
    public static event System.Action<dfList<ServerTroop>, Dictionary<int, ServerRoomGamer>> onGameInfo;
    /// <summary>
    /// Receives four buffers in the order new, dead, revived, custom, plus the gamers dictionary.
    /// </summary>
    public static event System.Action<dfList<ServerTroop>[], Dictionary<int, ServerRoomGamer>> onGameDeltaInfo;
    /// <summary>
    /// Arguments are the chat entry's id, msg and channel values, in that order.
    /// </summary>
    public static event System.Action<int, string, int> onRoomChat;
    public event System.Action<int> onRoomSkill;
    public event System.Action<int, int[], int[], float[]> onRoomSkillEntity;

    /// <summary>
    /// A positive value means a player is being looked at; isLooking and IsLook both read this
    /// field.
    /// </summary>
    public int look_target_id = 0;
    /// <summary>
    /// Counts player slots with a positive id; true only when exactly two are filled, e.g. ids 5,
    /// 0, 9 give 2 and return true.
    /// </summary>
    public bool is1V1 { get { int nr_player = 0; for (int i = 0; i < players.Count; i++) { if (players[i].id > 0) { nr_player ++; } } return nr_player == 2; } }
    public bool IsLook(int playerID) { return playerID == look_target_id; }
    public bool isLooking { get { return look_target_id > 0; } }
    public string name;
    public int created;
    public int state = EMPTY;
    public int mode;
    public int type = 0;
    public int bet = 0;
    public int arena = 0;
    public int terrain = 0;
    /// <summary>
    /// Compared with the local player's id in isRoomMaster.
    /// </summary>
    public int master = 0; //当前房间房主
    public List<ServerRoomPlayer> players = new List<ServerRoomPlayer>();
    /// <summary>
    /// Keyed by server player id; an entry is created the first time an id appears under "gamers".
    /// Reset does not clear it.
    /// </summary>
    public Dictionary<int, ServerRoomGamer> gamers = new Dictionary<int, ServerRoomGamer>();
    /// <summary>
    /// Replaced as a whole whenever a message carries "like".
    /// </summary>
    public Dictionary<int, List<int>> like = new Dictionary<int, List<int>>();

    public bool isMaxIncome = false;
    public bool black = false;
    public float time = 0;
    public GameResult myGameResult = null;

    /// <summary>
    /// True only while the room is past EMPTY and holds at least one player.
    /// </summary>
    public static bool isOnlineGame
    {
        get
        {
            if (Singleton<RoomData>.Instance.state != EMPTY && Singleton<RoomData>.Instance.players.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Checked in order: playback is never master, embattle mode always is, and otherwise a
    /// disconnected client, single mode or owning the room makes this client master. Update2 uses
    /// it to decide whether server hp and revived troops override local state.
    /// </summary>
    public static bool isRoomMaster
    {
        get
        {
            if (GamePlayback.IsPlayback())
            {
                return false;
            }

            if (DFE.instance.gameMode == DFE.GameMode.Embattle_Mode)
            {    // only for embattle mode
                return true;
            } else
            {
                return !WebSocketClient.instance.IsConnected || DFE.instance.IsSingleMode() || Singleton<RoomData>.Instance.master == Singleton<PlayerData>.Instance.id;
            }
        }
    }

    /// <summary>
    /// True only when connected and the local player's id is in players.
    /// </summary>
    public static bool isRoomPlayer
    {
        get
        {
            return WebSocketClient.instance.IsConnected && Singleton<RoomData>.Instance != null && Singleton<RoomData>.Instance.players.FindIndex(p => p.id == Singleton<PlayerData>.Instance.id) > -1;
        }
    }

    /// <summary>
    /// Clearing players lets the next "players" payload be parsed again. mode, arena, created,
    /// time, gamers and look_target_id keep their values.
    /// </summary>
    public void Reset()
    {
        name = String.Empty;
        state = EMPTY;
        master = 0;
        type = 0;
        bet = 0;
        terrain = 0;
        isMaxIncome = false;
        myGameResult = null;
        like.Clear();
        players.Clear();
        frameDataList.Clear();
    }

    /// <summary>
    /// Pooled lists obtained once and reused for every troop message. Each is released and cleared
    /// before it is refilled, so listeners see a buffer's contents only until the next troop
    /// message.
    /// </summary>
    dfList<ServerTroop> _server_troop_buffer = dfList<ServerTroop>.Obtain();
    dfList<ServerTroop> _new_troops_buffer = dfList<ServerTroop>.Obtain();
    dfList<ServerTroop> _dead_troops_buffer = dfList<ServerTroop>.Obtain();
    dfList<ServerTroop> _revive_troops_buffer = dfList<ServerTroop>.Obtain();
    dfList<ServerTroop> _custom_troops_buffer = dfList<ServerTroop>.Obtain();

    /// <summary>
    /// Holds frame-sync messages that have no player list, newest last, at most 500. Reset empties
    /// it.
    /// </summary>
    public List<IDictionary<string, object>> frameDataList = new List<IDictionary<string, object>>();

    /// <summary>
    /// A null message is ignored.
    /// </summary>
    public void Update(IDictionary<string, object> data)
    {
        if (data == null)
        {
            return;
        }

        // Runs before the frame-sync check, so economy values are applied even for frames that are
        // buffered and returned early.
        Update3(data);

        // gameTime arrives in milliseconds and is stored in seconds, e.g. 12500 becomes 12.5. In
        // this mode it is handled here, and the matching block in Update2 is skipped.
        if (DFE.FRAME_SYNC_ENABLE && data.ContainsKey("gameTime"))
        {
            var serverGameTime = Convert.ToInt32(data["gameTime"]);
            DFE.instance.gametimeSinceStartup = ((float)serverGameTime) * 0.001f;
            GameTimeMgr.Instance.CheckTime(serverGameTime);
            var selfSyncData = PlayerSyncData.self;
            if (selfSyncData != null) selfSyncData.RefreshNetPlayer();

            // A frame without "players" is stored and Update2 is not run. A frame with a player
            // list falls through so the room can be built.
            if (!data.ContainsKey("players"))
            {
                frameDataList.Add(data);
                // When the 501st frame is added, the oldest is dropped, which keeps the count at
                // 500.
                if (frameDataList.Count > 500)
                {
                    frameDataList.RemoveAt(0);
                }
                return;
            }
        }

        Update2(data);
    }

    /// <summary>
    /// Every key is optional, and only keys present in the message overwrite fields. Some branches
    /// return early, which skips every later key in the same message.
    /// </summary>
    public void Update2(IDictionary<string, object> data)
    {
        if (data.ContainsKey("name"))
        {
            name = Convert.ToString(data["name"]);
        }
        if (data.ContainsKey("created"))
        {
            created = Convert.ToInt32(data["created"]);
        }
        if (data.ContainsKey("state"))
        {
            state = Convert.ToInt32(data["state"]);
        }
        if (data.ContainsKey("mode"))
        {
            mode = Convert.ToInt32(data["mode"]);
        }
        if (data.ContainsKey("type"))
        {
            type = Convert.ToInt32(data["type"]);
        }
        if (data.ContainsKey("bet"))
        {
            bet = Convert.ToInt32(data["bet"]);
        }
        // arena is one-based into the arena configs and falls back to an income cap of 8000. For
        // example, arena 3 reads configs[2].income_max, while arena 0 or one past the config count
        // keeps 8000.
        if (data.ContainsKey("arena"))
        {
            arena = Convert.ToInt32(data["arena"]);
            var configs = Grid.GetArenaConfigs();
            var income_max = 8000;
            if (arena >= 1 && arena <= configs.Length)
            {
                income_max = configs[arena - 1].income_max;
            }
            DFE.instance.SetMaxIncome(income_max);
        }
        if (data.ContainsKey("terrain"))
        {
            terrain = Convert.ToInt32(data["terrain"]);
        }
        if (data.ContainsKey("master"))
        {
            master = Convert.ToInt32(data["master"]);
        }
        //isMaxIncome
        if (data.ContainsKey("maxIncome"))
        {
            isMaxIncome = Convert.ToBoolean(data["maxIncome"]);
        }

        // The event fires after the field is set, so listeners can read time or the argument.
        if (data.ContainsKey("time"))
        {
            time = (float)Convert.ToDouble(data["time"]);

            if (onGameTime != null)
            {
                onGameTime(time);
            }
        }

        // The player list is built only while players is empty. Later "players" payloads are
        // ignored until Reset clears the list.
        if (data.ContainsKey("players") && players.Count <= 0)
        {
            List<Dictionary<string, object>> list = DataParser.ToObject<List<Dictionary<string, object>>>(data["players"]);
            // Existing sync data is cleared before new PlayerSyncData entries are registered
            // below.
            DFE.instance.ClearSyncData();

            int nr_player = 0;
            for (int i = 0; i < list.Count; ++i)
            {
                // Payload entries beyond ROOM_PLAYER_MAX are skipped.
                if (i >= GlobalConfig.ROOM_PLAYER_MAX)
                {
                    break;
                }

                // players starts empty in this block, so every slot is appended here.
                if (i >= players.Count)
                {
                    ServerRoomPlayer tmp = new ServerRoomPlayer();
                    players.Add(tmp);
                }

                Dictionary<string, object> dictionary = list[i];
                // Each player field is copied only when its key is present. "skill" fills
                // skillTimes and "tsData" fills troopSkill.
                if (dictionary.ContainsKey("id"))
                {
                    players[i].id = Convert.ToInt32(dictionary["id"]);
                }
                if (dictionary.ContainsKey("title"))
                {
                    players[i].title = Convert.ToString(dictionary["title"]);
                }
                if (dictionary.ContainsKey("name"))
                {
                    players[i].name = Convert.ToString(dictionary["name"]);
                }
                if (dictionary.ContainsKey("country"))
                {
                    players[i].country = Convert.ToString(dictionary["country"]);
                }
                if (dictionary.ContainsKey("gold"))
                {
                    players[i].gold = Convert.ToInt32(dictionary["gold"]);
                }
                if (dictionary.ContainsKey("crystal"))
                {
                    players[i].crystal = Convert.ToInt32(dictionary["crystal"]);
                }
                if (dictionary.ContainsKey("score"))
                {
                    players[i].score = Convert.ToInt32(dictionary["score"]);
                }
                if (dictionary.ContainsKey("hero"))
                {
                    players[i].hero = DataParser.ToObject<HeroInfo>(dictionary["hero"]);
                }
                if (dictionary.ContainsKey("glyphs"))
                {
                    players[i].glyphs = DataParser.ToObject<List<int>>(dictionary["glyphs"]);
                }
                if (dictionary.ContainsKey("skill"))
                {
                    players[i].skillTimes = Convert.ToInt32(dictionary["skill"]);
                }
                if (dictionary.ContainsKey("guildId"))
                {
                    players[i].guildId = Convert.ToInt32(dictionary["guildId"]);
                }
                if (dictionary.ContainsKey("guildName"))
                {
                    players[i].guildName = Convert.ToString(dictionary["guildName"]);
                }
                if (dictionary.ContainsKey("ai"))
                {
                    players[i].ai = Convert.ToBoolean(dictionary["ai"]);
                }
                if (dictionary.ContainsKey("package"))
                {
                    players[i].package = DataParser.ToObject<List<ItemInfo>>(dictionary["package"]);
                }
                if (dictionary.ContainsKey("skillState"))
                {
                    players[i].skillState = DataParser.ToObject<Dictionary<string, object>>(dictionary["skillState"]);
                }
                if (dictionary.ContainsKey("halo"))
                {
                    players[i].halo = DataParser.ToObject<HaloInfo>(dictionary["halo"]);
                }
                if (dictionary.ContainsKey("troops"))
                {
                    players[i].troops = DataParser.ToObject<List<int>>(dictionary["troops"]);
                }
                if (dictionary.ContainsKey("tsData"))
                {
                    players[i].troopSkill = DataParser.ToObject<Dictionary<int, TroopSkillRawState>>(dictionary["tsData"]);
                }
                // Slots with a positive id count as real players. An empty slot keeps id 0.
                if (players[i].id > 0)
                {
                    nr_player++;
                }
            }

            // True when two or fewer slots are filled; it is passed to SetPos with the slot
            // number.
            var left = nr_player <= 2;
            // This loop runs over players, which was capped at ROOM_PLAYER_MAX above, so extra
            // payload entries are not indexed.
            for (int i = 0; i < players.Count; ++i)
            {
                if (players[i].id > 0)
                {
                    // default value for ai's name
                    if (players[i].ai)
                    {
                        // For AI players in room type 10, the name comes from the localized entity
                        // name of the hero id. Otherwise the received name is passed through
                        // Localization, unless disguise is set.
                        switch (this.type)
                        {
                            case 10:
                                EnetityInfo etinfo = Grid.GetEnetityInfoByID(players[i].hero.id);
                                players[i].name = Localization.Get(etinfo.name);
                                break;
                            default:
                                if (!players[i].disguise) players[i].name = Localization.Get(players[i].name);
                                break;
                        }
                    }

                    // One pooled PlayerSyncData is filled per real player. A missing hero gives
                    // DEFAULT_HERO_ID, level 1, hr 0 and skill level 1.
                    PlayerSyncData psd = PlayerSyncData.Obtain();
                    psd.playerUserId = players[i].id;
                    psd.playerNickName = players[i].name;
                    psd.gold = players[i].gold;
                    psd.crystal = players[i].crystal;
                    psd.country = players[i].country;
                    psd.guildId = players[i].guildId;
                    psd.guildName = players[i].guildName;
                    psd.currentHero = players[i].hero == null ? GlobalConfig.DEFAULT_HERO_ID : players[i].hero.id;
                    psd.heroLv = players[i].hero == null ? 1 : players[i].hero.level;
                    psd.heroHr = players[i].hero == null ? 0 : players[i].hero.hrLevel;
                    psd.activeSkillLv = players[i].hero == null ? 1 : players[i].hero.skillLV;
                    // Skill level is clamped to at least 1, e.g. a skillLV of 0 or -2 becomes 1.
                    psd.activeSkillLv = psd.activeSkillLv < 1 ? 1 : psd.activeSkillLv;
                    psd.skillTimes = players[i].skillTimes;
                    psd.title = players[i].title;
                    psd.ai = players[i].ai;
                    psd.troops.Clear();
                    foreach (var troop in players[i].troops)
                    {
                        psd.troops.Add(troop);
                    }
                    // silenceSecs is read only when skillState was sent and holds that key.
                    if (players[i].skillState != null && players[i].skillState.ContainsKey("silenceSecs"))
                    {
                        // silenceSecs is converted to double, so integer and floating values are
                        // both accepted.
                        psd.silenceTime = (float)Convert.ToDouble(players[i].skillState["silenceSecs"]);
                    }
                    psd.activeSkillLv = psd.activeSkillLv == 0 ? 1 : psd.activeSkillLv;
                    // Slot numbers passed here are one-based, so the first slot is 1.
                    psd.SetPos(i + 1, left, arena);
                    if (players[i].halo != null) psd.SetHalo(players[i].halo);
                    // The troop-skill switches are initialised before the payload's per-troop
                    // states are appended.
                    psd.InitTroopSkillSwitch();
                    psd.TSAppend(players[i].troopSkill);
                    // Replaces any entry already registered under the same player id.
                    DFE.instance.playerSyncDataDic[players[i].id] = psd;

                    // Only the local player's entry is prepared as the net player, and not in mode
                    // 11.
                    if (psd.playerUserId == Singleton<PlayerData>.Instance.id && mode != 11)
                    {
                        psd.PrepareNetPlayer();
                    }
                }
            }
        }

        // The id, tid and on keys are all read without checks, so each must be present.
        if (data.ContainsKey("tsChange"))
        {
            var tsChange = DataParser.ToObject<Dictionary<string, object>>(data["tsChange"]);
            int pid = Convert.ToInt32(tsChange["id"]);
            int tid = Convert.ToInt32(tsChange["tid"]);
            bool on = Convert.ToBoolean(tsChange["on"]);
            PlayerSyncData psdata = DFE.instance.GetPlayerSyncData(pid);
            psdata.TSAppend(tid, on);
        }

        if (data.ContainsKey("tsTrigger"))
        {
          var tsTrigger = DataParser.ToObject<Dictionary<string, object>>(data["tsTrigger"]);
            int pid = Convert.ToInt32(tsTrigger["id"]);
            int tid = Convert.ToInt32(tsTrigger["tid"]);
            PlayerSyncData psdata = DFE.instance.GetPlayerSyncData(pid);
            psdata.TSTrigger(tid);
        }

        if (data.ContainsKey("tsAdjust"))
        {
          var tsAdjust = DataParser.ToObject<Dictionary<string, object>>(data["tsAdjust"]);
            int pid = Convert.ToInt32(tsAdjust["id"]);
            int tid = Convert.ToInt32(tsAdjust["tid"]);
            // enable arrives in milliseconds and is sent in seconds, e.g. 1500 becomes 1.5.
            float enable = Convert.ToInt32(tsAdjust["enable"]) * 0.001f;
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.TROOP_SKILL_ADJUST_CD, pid, tid, enable);
        }

        if (data.ContainsKey("gamers"))
        {
            // This return leaves Update2 entirely, so gameResult, like, troops, chats and skill
            // keys in the same message are not applied while the game is not running.
            if (!DFE.instance.gameRunning)
            {
                return;
            }
          var _gamers = DataParser.ToObject<Dictionary<int, Dictionary<string, object>>>(data["gamers"]);
            foreach (KeyValuePair<int, Dictionary<string, object>> kv in _gamers)
            {
                int key = kv.Key;
                if (!gamers.ContainsKey(key))
                {
                    gamers[key] = new ServerRoomGamer();
                }
                ServerRoomGamer serverRoomGamer = gamers[key];
                Dictionary<string, object> dictionary2 = kv.Value;
                if (dictionary2.ContainsKey("hp"))
                {
                    serverRoomGamer.hp = Convert.ToInt32(dictionary2["hp"]);
                }

                PlayerSyncData playerSyncData = DFE.instance.GetPlayerSyncData(key);
                if(DFE.FRAME_SYNC_ENABLE)
                {
                    // hp is sent scaled by 10000, so 5000 means 0.5. With frame sync, a boss is
                    // removed as soon as hp reaches zero, and non-master clients take the server
                    // value.
                    float hpPer = serverRoomGamer.hp / 10000f;
                    if (hpPer <= 0f && playerSyncData.boss != null)
                    {
                        playerSyncData.boss.die(-1);
                        playerSyncData.boss = null;
                    }

                    if (!isRoomMaster)
                    {
                        playerSyncData.hp = hpPer;
                    }
                }
                else if (!isRoomMaster)
                {
                    float hpPer = serverRoomGamer.hp / 10000f;
                    if (playerSyncData.hp > 0f && hpPer <= 0f)
                    {
                        playerSyncData.boss.die(-1);
                        playerSyncData.boss = null;
                    }
                    playerSyncData.hp = hpPer;
                }
            }
        }
        if (data.ContainsKey("gameResult"))
        {
            myGameResult = DataParser.ToObject<GameResult>(data["gameResult"]);
        }
        if (data.ContainsKey("like"))
        {
            like = DataParser.ToObject<Dictionary<int, List<int>>>(data["like"]);
        }

        // Without frame sync, game time is applied here instead of in Update, so each message
        // handles gameTime once.
        if (!DFE.FRAME_SYNC_ENABLE && data.ContainsKey("gameTime"))
        {
            var serverGameTime = Convert.ToInt32(data["gameTime"]);
            DFE.instance.gametimeSinceStartup = ((float)serverGameTime) * 0.001f;
            GameTimeMgr.Instance.CheckTime(serverGameTime);
            var selfSyncData = PlayerSyncData.self;
            if (selfSyncData != null) selfSyncData.RefreshNetPlayer();
        }
        // With two or more lists, the payload is a delta: index 0 new, 1 dead, 2 revived, 3
        // custom, 4 manual triples. With fewer lists, index 0 is a full snapshot.
        if (data.ContainsKey("troops"))
        {
            List<List<uint>> list = DataParser.ToObject<List<List<uint>>>(data["troops"]);
            if (list.Count >= 2)
            {
                List<uint> list5 = list[0];
                _new_troops_buffer.ReleaseItems();
                _new_troops_buffer.Clear();
                _new_troops_buffer.EnsureCapacity(list5.Count);
                for (int m = 0; m < list5.Count; ++m)
                {
                    ServerTroop serverTroop = ServerTroop.Obtain();
                    serverTroop.Init(list5[m]);
                    _new_troops_buffer.Add(serverTroop);
                }
                // The fifth list is read three values at a time, one troop per group. For example,
                // six values give two troops added to the new buffer.
                if (list.Count >= 5)
                {
                    List<uint> list10 = list[4];
                    for (int n = 0; n < list10.Count; n += 3)
                    {
                        ServerTroop serverTroop2 = ServerTroop.Obtain();
                        serverTroop2.InitManual(list10[n], list10[n + 1], list10[n + 2]);
                        _new_troops_buffer.Add(serverTroop2);
                    }
                }

                _dead_troops_buffer.ReleaseItems();
                _dead_troops_buffer.Clear();
                if (list.Count >= 2)
                {
                    List<uint> list6 = list[1];
                    _dead_troops_buffer.EnsureCapacity(list6.Count);
                    for (int num2 = 0; num2 < list6.Count; ++num2)
                    {
                        ServerTroop serverTroop3 = ServerTroop.Obtain();
                        serverTroop3.Init(list6[num2]);
                        _dead_troops_buffer.Add(serverTroop3);
                    }
                }

                _revive_troops_buffer.ReleaseItems();
                _revive_troops_buffer.Clear();
                if (list.Count >= 3)
                {
                    // Revived troops are filled only with frame sync or on a non-master client.
                    // Otherwise that buffer is passed empty.
                    if (DFE.FRAME_SYNC_ENABLE || !isRoomMaster)
                    {
                        List<uint> list7 = list[2];
                        _revive_troops_buffer.EnsureCapacity(list7.Count);
                        for (int num3 = 0; num3 < list7.Count; ++num3)
                        {
                            ServerTroop serverTroop4 = ServerTroop.Obtain();
                            serverTroop4.Init(list7[num3]);
                            _revive_troops_buffer.Add(serverTroop4);
                        }
                    }
                }

                _custom_troops_buffer.ReleaseItems();
                _custom_troops_buffer.Clear();
                if (list.Count >= 4)
                {
                    List<uint> list9 = list[3];
                    _custom_troops_buffer.EnsureCapacity(list9.Count);
                    for (int num3 = 0; num3 < list9.Count; ++num3)
                    {
                        ServerTroop serverTroop6 = ServerTroop.Obtain();
                        serverTroop6.Init(list9[num3]);
                        _custom_troops_buffer.Add(serverTroop6);
                    }
                }

                // _temp_arr is shared across messages and cleared after the event, so listeners
                // should not keep the array.
                if (onGameDeltaInfo != null)
                {
                    _temp_arr[0] = _new_troops_buffer;
                    _temp_arr[1] = _dead_troops_buffer;
                    _temp_arr[2] = _revive_troops_buffer;
                    _temp_arr[3] = _custom_troops_buffer;

                    onGameDeltaInfo(_temp_arr, gamers);
                    Array.Clear(_temp_arr, 0, 4);
                }
            }
            else
            {
                List<uint> list3 = list[0];
                _server_troop_buffer.ReleaseItems();
                _server_troop_buffer.Clear();
                _server_troop_buffer.EnsureCapacity(list3.Count);
                for (int i = 0; i < list3.Count; ++i)
                {
                    ServerTroop serverTroop = ServerTroop.Obtain();
                    serverTroop.Init(list3[i]);
                    _server_troop_buffer.Add(serverTroop);
                }
                if (onGameInfo != null)
                {
                    onGameInfo(_server_troop_buffer, gamers);
                }
            }
        }
        if (data.ContainsKey("chats"))
        {
            List<Dictionary<string, object>> list4 = DataParser.ToObject<List<Dictionary<string, object>>>(data["chats"]);
            for (int j = 0; j < list4.Count; ++j)
            {
                OnRoomChat(list4[j]);
            }
        }

        // Shows a tutorial arrow 40 units above the button whose index matches the given troop in
        // troopSelected. If that troop is not selected, the arrow is hidden.
        if (data.ContainsKey("ai_select"))
        {
            int actived = Convert.ToInt32(data["ai_select"]);
            int index = Array.IndexOf(Singleton<PlayerData>.Instance.troopSelected, actived);
            if (index >= 0)
            {
                List<ArrowInfo> list = new List<ArrowInfo>();
                Vector3 tt_pos = GameCamera.instance.GetUIPosition(IngamePage.Instance.btnz[index].transform.position, new Vector3(0f, 40f, 0f));
                list.Add(new ArrowInfo(tt_pos, 0f, new Vector2(60f, 75f), "tutorial_arrow"));
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.SHOW_ARROW, new object[]
                {
                    list
                });
            }
            else
            {
                TutorialCanvas.DoCommand(TutorialCanvas.TCommand.HIDE_ARROW, null);
            }
        }
        // Each id in the list raises onRoomSkill once, in list order.
        if (data.ContainsKey("skill") && onRoomSkill != null)
        {
            List<int> list = DataParser.ToObject<List<int>>(data["skill"]);
            foreach (int key in list)
            {
                onRoomSkill(key);
            }
        }
        // Each entry must carry skillTargets and id. troopList and parameters are optional and
        // passed as null when absent.
        if (data.ContainsKey("skillTargets") && onRoomSkillEntity != null)
        {
            List<IDictionary<string, object>> list2 = DataParser.ToObject<List<IDictionary<string, object>>>(data["skillTargets"]);
            foreach (IDictionary<string, object> current in list2)
            {
                int[] array = DataParser.ToObject<int[]>(current["skillTargets"]);
                int[] array2 = null;
                float[] array3 = null;
                int id = Convert.ToInt32(current["id"]);
                if (current.ContainsKey("troopList"))
                {
                    array2 = DataParser.ToObject<int[]>(current["troopList"]);
                }
                else
                {
                    array2 = null;
                }
                if (current.ContainsKey("parameters"))
                {
                    array3 = DataParser.ToObject<float[]>(current["parameters"]);
                }
                onRoomSkillEntity(id, array, array2, array3);
            }
        }
    }

    /// <summary>
    /// Short keys m, i and p carry money, income and population. All three current values,
    /// including ones kept from earlier messages, are copied into the player's sync data.
    /// </summary>
    public void Update3(IDictionary<string, object> data)
    {
        if (data.ContainsKey("gamers"))
        {
            if (!DFE.instance.gameRunning)
            {
                // This return leaves only Update3. Update still continues with its own steps
                // afterwards.
                return;
            }
          var _gamers = DataParser.ToObject<Dictionary<int, Dictionary<string, object>>>(data["gamers"]);
            foreach (KeyValuePair<int, Dictionary<string, object>> kv in _gamers)
            {
                int key = kv.Key;
                if (!gamers.ContainsKey(key))
                {
                    gamers[key] = new ServerRoomGamer();
                }
                ServerRoomGamer serverRoomGamer = gamers[key];
                Dictionary<string, object> dictionary2 = kv.Value;
                if (dictionary2.ContainsKey("m"))
                {
                    serverRoomGamer.money = Convert.ToInt32(dictionary2["m"]);
                }
                if (dictionary2.ContainsKey("i"))
                {
                    serverRoomGamer.income = Convert.ToInt32(dictionary2["i"]);
                }
                if (dictionary2.ContainsKey("p"))
                {
                    serverRoomGamer.population = Convert.ToInt32(dictionary2["p"]);
                }
                PlayerSyncData playerSyncData = DFE.instance.GetPlayerSyncData(key);
                playerSyncData.money = serverRoomGamer.money;
                playerSyncData.income = serverRoomGamer.income;
                playerSyncData.population = serverRoomGamer.population;
            }
        }
    }

    /// <summary>
    /// The entry must hold id, msg and channel. Without subscribers, nothing is read.
    /// </summary>
    void OnRoomChat(IDictionary<string, object> data)
    {
        if (onRoomChat != null)
        {
            onRoomChat(Convert.ToInt32(data["id"]), Convert.ToString(data["msg"]), Convert.ToInt32(data["channel"]));
        }
    }

    /// <summary>
    /// Parses a single skill-target entry the same way Update2 parses each "skillTargets" item.
    /// data is cast to a JToken only when someone is subscribed.
    /// </summary>
    public void OnRoomSkillEntiry(object data)
    {
        if (onRoomSkillEntity != null)
        {
            IDictionary<string, object> dictionary = ((JToken)data).ToObject<IDictionary<string, object>>();
            int[] array = DataParser.ToObject<int[]>(dictionary["skillTargets"]);
            int[] array2 = null;
            float[] array3 = null;
            int id = Convert.ToInt32(dictionary["id"]);
            if (dictionary.ContainsKey("troopList"))
            {
                array2 = DataParser.ToObject<int[]>(dictionary["troopList"]);
            }
            else
            {
                array2 = null;
            }
            if (dictionary.ContainsKey("parameters"))
            {
                array3 = DataParser.ToObject<float[]>(dictionary["parameters"]);
            }
            onRoomSkillEntity(id, array, array2, array3);
        }
    }

    /// <summary>
    /// Four slots, filled in delta-buffer order for onGameDeltaInfo.
    /// </summary>
    dfList<ServerTroop>[] _temp_arr = new dfList<ServerTroop>[4];
}

/// <summary>
/// Filled from the "gameResult" key in Update2 and kept in myGameResult until Reset.
/// </summary>
[System.Serializable]
public class GameResult
{
    public int id;
    public bool isGuild;
    public bool isWin;
    public int gold;
    public int exp;
    public int score;
    public string bet;
    public int hr;
    public int hero_hr;

    /// <summary>
    /// Excluded from any serializer that honours NonSerialized.
    /// </summary>
    [NonSerialized]
    public ChestInfo chest;
}

/// <summary>
/// Fields are filled by Update2 from same-named payload keys, except skillTimes from "skill" and
/// troopSkill from "tsData". ready and live are not set in this file.
/// </summary>
[System.Serializable]
public class ServerRoomPlayer
{
    public int id;
    public string title;
    public string name;
    public string country;
    public int gold;
    public int crystal;
    public int score;
    public HeroInfo hero;
    public List<int> troops;
    public List<ItemInfo> package;
    public List<int> glyphs;
    public Dictionary<string, object> skillState;
    public int skillTimes;
    public int guildId;
    public string guildName;
    public bool ai = false;
    public bool ready;
    public bool disguise = false;
    public bool live = false;
    public HaloInfo halo = null;
    public Dictionary<int, TroopSkillRawState> troopSkill;
}

/// <summary>
/// Passed to PlayerSyncData.SetHalo when a player's payload includes "halo".
/// </summary>
[System.Serializable]
public class HaloInfo
{
    public int id;
    public int energy;
    public int dur;
    public bool select;
}

/// <summary>
/// hp is set by Update2 on a 0 to 10000 scale. money, income and population are set by Update3.
/// </summary>
[System.Serializable]
public class ServerRoomGamer
{
    public int hp;
    public int money;
    public int income;
    public int population;
}

/// <summary>
/// Values are keyed by troop id in ServerRoomPlayer.troopSkill and handed to TSAppend.
/// </summary>
[System.Serializable]
public class TroopSkillRawState
{
    public bool on;
    public int enable;
}
