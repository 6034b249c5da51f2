/*
 * Connects global data singletons to network and configuration events when the scene starts, then
 * sends each incoming data message to the singleton it belongs to. Start subscribes each config
 * class's OnConfigUpdated to the config manager's updating event. It also hooks the connect,
 * connect-failure and data-update events of the websocket client and the data event of the room
 * client. Both clients feed the same onUpdateData, so lobby and room messages update state along
 * one path.
 */
using UnityEngine;

public class DataCenter : MonoBehaviour
{
    public bool debugLog;

	// Use this for initialization
	void Start()
    {
        // 配置管理
        Singleton<ConfigManager>.Instance.onConfigUpdating += Grid.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += HeroUpgradeProperty.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += EmbattleConfig.OnConfigUpdated;        
        Singleton<ConfigManager>.Instance.onConfigUpdating += EquipmentConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += ItemConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += ChatPaintConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += SkillPreviewConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += HaloConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += TutorialConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += BattleFieldConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += ABTestConfig.OnConfigUpdated;
        Singleton<ConfigManager>.Instance.onConfigUpdating += WishConfig.OnConfigUpdated;

		//WebSocket Event
        WebSocketClient.instance.onConnect += OnConnect;
        // onConnectFailed uses the disconnect handler, so a failed connection attempt also clears
        // every cached session singleton listed there.
        WebSocketClient.instance.onConnectFailed += OnDisconnect;
        WebSocketClient.instance.onUpdateData += onUpdateData;
        // Room messages share the handler, so their MsgData sections are applied in the same fixed
        // order as websocket messages.
        RoomClient.instance.onUpdateData += onUpdateData;

		WebSocketClient.instance.onGVGFightStart += NoticeWin._onGVGFightStart;
		WebSocketClient.instance.onGVGFightOver += NoticeWin._onGVGFightOver;
    }

	// Update is called once per frame
	void Update ()
    {
	
	}

    void OnConnect()
    {
        // 继续游戏
        if (!DFE.instance.IsTutorialLevel())
        {
            // Outside the tutorial level, a reconnect resets the game only when no game is running
            // or no room is recorded for the player; a running match with a known room is left as
            // is.
            if (!DFE.instance.gameRunning || string.IsNullOrEmpty(Singleton<PlayerData>.Instance.playingRoom))
                DFE.instance.ResetGame();
        }
    }

    /// <summary>
    /// The close code is not read; every failure clears the same set of singletons, server and
    /// guild data first and player and matching data last.
    /// </summary>
    void OnDisconnect(ushort code)
    {
        // 收不到服务器的数据, 返回首页
        Singleton<ServerData>.Instance.Reset();
        Singleton<GuildData>.Instance.Reset();
        TutorialManager.Instance.Reset();
        DFE.instance.ResetGame();
        Singleton<PlayerData>.Instance.Reset();
        Singleton<MatchingData>.Instance.Reset();
    }

	/// <summary>
	/// Order matters: PlayerData.PreUpdate sees the new player data before the config, server,
	/// guild and account updates, and the full PlayerData.Update runs only after them. Null
	/// sections are skipped, so a message carrying one section touches only that singleton.
	/// </summary>
	void onUpdateData( MsgData msgData )
	{
        // 拷贝后的数据
        if (msgData.playerData != null)
            Singleton<PlayerData>.Instance.PreUpdate(msgData.playerData);

        // 配置表
        if (msgData.configData != null)
            Singleton<ConfigManager>.Instance.Update( msgData.configData );

        // 服务器信息
        if (msgData.serverData != null)
            Singleton<ServerData>.Instance.Update( msgData.serverData );

        // 工会信息
        if (msgData.guildData != null)
            Singleton<GuildData>.Instance.Update(msgData.guildData);

        // 账号信息
        if (msgData.accountData != null)
            Singleton<AccountData>.Instance.Update( msgData.accountData );

        // 玩家信息
        if (msgData.playerData != null)
            Singleton<PlayerData>.Instance.Update( msgData.playerData );

        // 其他玩家
        if( msgData.otherPlayer != null)
            OtherPlayer.Update( msgData.otherPlayer);

        // Matching and room data are applied last, after player and other-player state is already
        // current.
        if (msgData.matchingData != null)
            Singleton<MatchingData>.Instance.Update( msgData.matchingData );

        // 房间
        if (msgData.roomData != null)
            Singleton<RoomData>.Instance.Update( msgData.roomData );
	}
}
