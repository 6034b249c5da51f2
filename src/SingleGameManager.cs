/*
 * Runs offline and robot matches locally. StartSingleGame or StartNetSingleGame fills
 * DFE.instance.playerSyncDataDic with two pooled PlayerSyncData entries, creates both heroes,
 * starts the game and enables this component. While DFE.instance.gameRunning is true, Update
 * drives two timers: a round timer that notifies BATTLE_ROUND_UP and calls RoundUp for each
 * player, and an 0.08 second spawn timer that calls TryCreateUnit for each player. RoundUp pays
 * income, refills population and, for the robot with user id int.MaxValue when AI is enabled,
 * calls AI to pick the next troop id. The netId counter is shared by all players' spawns.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

#pragma warning disable 618

public class SingleGameManager : MonoBehaviour
{
    /// <summary>
    /// Filled on first access by a scene search; FindObjectOfType returns null when no
    /// SingleGameManager is in the scene, and a later access searches again.
    /// </summary>
    private static SingleGameManager _instance;

    public static SingleGameManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = GameObject.FindObjectOfType<SingleGameManager>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// Next value TryCreateUnit passes to CreateUnit; both start methods reset it to 0 and each
    /// spawn adds one.
    /// </summary>
    private int netId;
    float cdTime = 0.08f;
    /// <summary>
    /// Seconds left in the current round: 6 at game start, then 30.99 after each round-up.
    /// </summary>
    float gameTime = 5f;
    bool useAI = true;

    /// <summary>
    /// Disabled here so Update only runs after a start method sets enabled to true.
    /// </summary>
    void Start()
    {
        this.enabled = false;
    }

    void Update()
    {

        // Both timers are frozen while the game is not running, since neither counts down before
        // this return.
        if (DFE.instance.gameRunning == false)
        {
            return;
        }

        gameTime -= Time.deltaTime;
        if (gameTime <= 0)
        {
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.BATTLE_ROUND_UP);
            // The new round length goes into both timers, but only the local gameTime is counted
            // down here.
            DFE.instance.gameTime = gameTime = 30.99f;

            // Iterates the dictionary directly, so RoundUp must not add or remove players or the
            // enumeration throws.
            foreach (var p in DFE.instance.playerSyncDataDic)
            {
                RoundUp(p.Value);
            }
        }

        // With a steady 0.02 second frame, cdTime runs down over about four frames before a spawn
        // pass. It is then reset to 0.08 rather than topped up, so any overshoot is dropped.
        if (cdTime > 0)
        {
            cdTime -= Time.deltaTime;
        }
        else
        {
            foreach (var p in DFE.instance.playerSyncDataDic)
            {
                TryCreateUnit(p.Value);
            }
            cdTime = 0.08f;
        }
    }

    /// <summary>
    /// Only gates the AI call in RoundUp; both start methods set it back to true.
    /// </summary>
    public void EnableAI(bool b)
    {
        useAI = b;
    }

    /// <summary>
    /// Pits the local player, built from PlayerData, against a robot whose income depends on
    /// roomType; ClearSyncData runs before the two entries are added.
    /// </summary>
    public void StartNetSingleGame(int roomType)
    {
        this.enabled = true;
        useAI = true;
        DFE.instance.ClearSyncData();
        // The first round lasts 6 seconds, shorter than the 30.99 used after each round-up.
        DFE.instance.gameTime = gameTime = 6f;

        PlayerSyncData self = Singleton<PlayerData>.Instance.CreateSelfSyncData();
        PlayerSyncData robot = PlayerSyncData.Obtain();

        self.playerUserId = Singleton<PlayerData>.Instance.id;
        self.playerNickName = Singleton<PlayerData>.Instance.nickname;
        self.currentHero = Singleton<PlayerData>.Instance.currentHero;
        self.title = Singleton<PlayerData>.Instance.showTitle;
        self.heroLv = Singleton<PlayerData>.Instance.GetHeroLevel(self.currentHero);
        // Starting economy: money 0, income 600, population 80.
        self.SetData(0, 600, 80);
        self.SetPos(1, true);
        self.country = Singleton<PlayerData>.Instance.country;
        self.activeSkillLv = Singleton<PlayerData>.Instance.GetHeroSkillLevel(self.currentHero);

        // RoundUp compares the user id with int.MaxValue to decide whether to run AI for this
        // entry.
        robot.playerUserId = int.MaxValue;
        robot.playerNickName = Localization.Get("mode" + roomType);
        robot.currentHero = 1001;
        robot.heroLv = 1;
        robot.activeSkillLv = 1;
        robot.SetPos(2, true);
        robot.country = Singleton<PlayerData>.Instance.country;
        robot.InitTroopSkillSwitch();

        // Robot income by roomType: 1 gives 550, 2 gives 650, 3 gives 850, 4 gives 1100, -10 gives
        // 450 with population 50, and -11 gives 650. Any other value leaves the robot's economy as
        // Obtain returned it.
        if (roomType == 1)
        {
            robot.SetData(0, 550, 80);
        }

        if (roomType == 2)
        {
            robot.SetData(0, 650, 80);
        }

        if (roomType == 3)
        {
            robot.SetData(0, 850, 80);
        }
        if (roomType == 4)
        {
            robot.SetData(0, 1100, 80);
        }

        if (roomType == -10)
        {
            robot.SetData(0, 450, 50);
        }

        if (roomType == -11)
        {
            robot.SetData(0, 650, 80);
        }

        // Keyed by user id; the indexer overwrites any entry already stored under the same id.
        DFE.instance.playerSyncDataDic[self.playerUserId] = self;
        DFE.instance.playerSyncDataDic[robot.playerUserId] = robot;

        // 0 and 1 go in the argument position where TryCreateUnit passes netId.
        DFE.instance.CreateUnit(self, 0, self.currentHero, self.heroLv);
        DFE.instance.CreateUnit(robot, 1, robot.currentHero, self.heroLv);

        // The third argument is drawn from 1 to 4, because the int overload of Random.Range
        // excludes its upper bound.
        DFE.instance.StartGame(roomType, 0, UnityEngine.Random.Range(1, 5));
        netId = 0;

    }

    /// <summary>
    /// Fully offline variant: both sides are generic entries with hero level 1, hero 1001 for the
    /// host and for the robot unless roomType is -11, which gives the robot 1002. The host id is
    /// the PlayerData id only while the WebSocketClient is connected; otherwise it is 0.
    /// </summary>
    public void StartSingleGame(int roomType)
    {
        this.enabled = true;
        useAI = true;
        DFE.instance.ClearSyncData();
        DFE.instance.gameTime = gameTime = 6f;

        PlayerSyncData host = PlayerSyncData.Obtain();

        PlayerSyncData client = PlayerSyncData.Obtain();

        host.playerUserId = (WebSocketClient.instance.IsConnected == true) ? Singleton<PlayerData>.Instance.id : 0;
        host.playerNickName = Localization.Get("player");
        host.SetData(0, 600, 80);
        host.currentHero = 1001;

        host.activeSkillLv = 1;
        host.heroLv = 1;
        host.SetPos(1, true);
        host.InitTroopSkillSwitch();

        client.playerUserId = int.MaxValue;
        client.playerNickName = Localization.Get("mode" + roomType);
        client.currentHero = roomType == -11 ? 1002 : 1001;
        client.heroLv = 1;
        client.activeSkillLv = 1;
        client.SetPos(2, true);
        client.InitTroopSkillSwitch();

        if (roomType == 1)
        {
            client.SetData(0, 550, 80);
        }

        if (roomType == 2)
        {
            client.SetData(0, 650, 80);
        }

        if (roomType == 3)
        {
            client.SetData(0, 850, 80);
        }
        if (roomType == 4)
        {
            client.SetData(0, 1100, 80);
        }

        if (roomType == -10)
        {
            client.SetData(0, 450, 50);
        }

        if (roomType == -11)
        {
            client.SetData(0, 650, 80);
        }

        DFE.instance.playerSyncDataDic[host.playerUserId] = host;
        DFE.instance.playerSyncDataDic[client.playerUserId] = client;

        DFE.instance.CreateUnit(host, 0, host.currentHero, 1);
        Troop boss = DFE.instance.CreateUnit(client, 1, client.currentHero, 1);
        // For roomTypes -10 and -11 the robot boss is cut to 40%: maxHp 1000 makes hp 400 and then
        // maxHp 400, so the hp ratio still reads 1.
        if (roomType == -10 || roomType == -11)
        {
            boss.maxHp = boss.hp = boss.maxHp * 0.4f;
        }

        netId = 0;
        DFE.instance.StartGame(roomType, 0, UnityEngine.Random.Range(1, 4)); //No.4 BG is sewer,not suitable here:)
        Tracking.Event("GameType", "offline_single_game");
    }

    /// <summary>
    /// Needs hp above 0, which also requires a boss, since hp reads 0 without one. With money 600
    /// and population 80, a troop costing 100 and 5 leaves 500 and 75. Income grows by the troop's
    /// income but is clamped to DFE.instance.incomeLimit.
    /// </summary>
    public void TryCreateUnit(PlayerSyncData player)
    {
        if (player.hp > 0 && player.selected == true)
        {
            var troopInfo = Grid.GetBattleEnetityInfo(player.playerUserId, player.troopOutId, 1);
            if (player.money - (int)troopInfo.cost >= 0 &&
                player.population - (int)troopInfo.population >= 0)
            {

                player.money -= (int)troopInfo.cost;
                player.population -= ((int)troopInfo.population);
                player.income = Mathf.Min(player.income + (float)troopInfo.income, (float)DFE.instance.incomeLimit);
                DFE.instance.CreateUnit(player, netId, player.troopOutId, 1);
                netId++;
            }
        }
    }


    /// <summary>
    /// Income is truncated when paid, so 650.7 adds 650, and population is set to populationLimit
    /// rather than added to. AI runs after selectedId has been copied, so its choice is what the
    /// next round-up copies.
    /// </summary>
    public void RoundUp(PlayerSyncData player)
    {
        player.lastSelectedId = player.selectedId;
        player.money += (int)player.income;
        player.population = DFE.instance.populationLimit;
        if (player.playerUserId == int.MaxValue && useAI)
        {
            AI(player);
        }
    }

    public void AI(PlayerSyncData player)
    {
        Troop myTroop;
        // How often the counter branch runs: never for Difficult_1, about half the time for
        // Difficult_2, and almost every time for Difficult_3, Difficult_4 and any other room type.
        float aiLevel = 1;
        switch (DFE.instance.roomType)
        {
            case DFE.RoomType.Difficult_1:
                aiLevel = 0;
                break;
            case DFE.RoomType.Difficult_2:
                aiLevel = 0.5f;
                break;
            case DFE.RoomType.Difficult_3:
                aiLevel = 1;
                break;
            case DFE.RoomType.Difficult_4:
                aiLevel = 1;
                break;
        }

        // The list scanned is teamB for a left-side player and teamA otherwise.
        var my_list = player.isLeft ? DFE.instance.teamB : DFE.instance.teamA;

        int troopPos = 0;
        if (aiLevel > UnityEngine.Random.value)
        {

            //count enermy troop type
            troopPos = my_list.Count;
            var troopType = new Dictionary<int, int>();
            int TroopIcon = -1;
            int maxValue = 0;
            // Sums population per troopId and keeps the id whose running total first passes the
            // best so far. Scanning [id2:5, id3:8, id2:5] from the end gives 2:5, then 3:8, then
            // 2:10, so TroopIcon ends at 2. An empty list, or one whose populations are all 0,
            // leaves -1.
            while (troopPos-- > 0)
            {
                myTroop = my_list[troopPos];
                if (!troopType.ContainsKey(myTroop.troopId))
                {
                    troopType[myTroop.troopId] = myTroop.population;
                }
                else
                {
                    troopType[myTroop.troopId] = troopType[myTroop.troopId] + myTroop.population;
                }
                if (troopType[myTroop.troopId] > maxValue)
                {
                    maxValue = troopType[myTroop.troopId];
                    TroopIcon = myTroop.troopId;
                }
            }
            // Each recognised id maps to a fixed set of replies, and one is picked by scaling
            // Random.value by the set length.
            if (TroopIcon == 0)
            {
                // Id 0 gets 0 below 500 income and 3 from 500 up.
                troopPos = player.income < 500f ? 0 : 3;
            }
            else if (TroopIcon == 1)//enermy danger
            {
                int[] spawn = new int[] { 1, 3, 5 };
                troopPos = spawn[(int)(UnityEngine.Random.value * spawn.Length)];
            }
            else if (TroopIcon == 2)
            {
                int[] spawn = new int[] { 1, 4, 6, 7, 8 };
                troopPos = spawn[(int)(UnityEngine.Random.value * spawn.Length)];
            }
            else if (TroopIcon == 3)
            {
                int[] spawn = new int[] { 4, 7, 8 };
                troopPos = spawn[(int)(UnityEngine.Random.value * spawn.Length)];
            }
            else if (TroopIcon == 4)
            {
                int[] spawn = new int[] { 1, 6, 8 };
                troopPos = spawn[(int)(UnityEngine.Random.value * spawn.Length)];
            }
            else if (TroopIcon == 5)
            {
                int[] spawn = new int[] { 3, 7, 10 };
                troopPos = spawn[(int)(UnityEngine.Random.value * spawn.Length)];
            }
            else if (TroopIcon == 6)
            {
                int[] spawn = new int[] { 5, 6, 9, 10 };
                troopPos = spawn[(int)(UnityEngine.Random.value * spawn.Length)];
            }
            else if (TroopIcon == 7)
            {
                int[] spawn = new int[] { 4, 8, 11 };
                troopPos = spawn[(int)(UnityEngine.Random.value * spawn.Length)];
            }
            else if (TroopIcon == 8)
            {
                int[] spawn = new int[] { 3, 5, 9, 13 };
                troopPos = spawn[(int)(UnityEngine.Random.value * spawn.Length)];
            }
            else if (TroopIcon == 9)
            {
                int[] spawn = new int[] { 5, 9, 10, 13 };
                troopPos = spawn[(int)(UnityEngine.Random.value * spawn.Length)];
            }
            else if (TroopIcon == 10)
            {
                int[] spawn = new int[] { 8, 11, 13 };
                troopPos = spawn[(int)(UnityEngine.Random.value * spawn.Length)];
            }
            else if (TroopIcon == 11)
            {
                int[] spawn = new int[] { 8, 12, 13 };
                troopPos = spawn[(int)(UnityEngine.Random.value * spawn.Length)];
            }
            else if (TroopIcon == 12)
            {
                int[] spawn = new int[] { 5, 10, 12, 13 };
                troopPos = spawn[(int)(UnityEngine.Random.value * spawn.Length)];
            }
            else if (TroopIcon == 13)
            {
                int[] spawn = new int[] { 8, 11, 12, 13, 14 };
                troopPos = spawn[(int)(UnityEngine.Random.value * spawn.Length)];
            }
            else if (TroopIcon == 14)
            {
                int[] spawn = new int[] { 8, 11, 12, 13, 14 };
                troopPos = spawn[(int)(UnityEngine.Random.value * spawn.Length)];
            }
            else if (TroopIcon == 15)
            {
                int[] spawn = new int[] { 8, 11, 12, 13, 14, 15 };
                troopPos = spawn[(int)(UnityEngine.Random.value * spawn.Length)];
            }
            else
            {
                // Unrecognised ids, including -1, get 0 up to 1000 income, a random 0 to 7 above
                // that, and a random 8 to 14 above 4000, since the later check overrides the
                // earlier one.
                troopPos = 0;
                if (player.income > 1000f)
                {
                    troopPos = UnityEngine.Random.Range(0, 8);
                }

                if (player.income > 4000f)
                {
                    troopPos = UnityEngine.Random.Range(8, 15);
                }
            }

        }
        else
        {
            // Random branch: any of 0 to 14 above 1200 income, otherwise 0 to 7.
            troopPos = player.income > 1200f ? UnityEngine.Random.Range(0, 15) : UnityEngine.Random.Range(0, 8);
        }


        // Over 15000 money, this overrides every branch above with 14 or 15.
        if (player.money > 15000)
        {
            int[] spawn1 = new int[] { 14, 15 };
            troopPos = spawn1[(int)(UnityEngine.Random.value * spawn1.Length)];
        }
        player.selectedId = troopPos;
    }
}
