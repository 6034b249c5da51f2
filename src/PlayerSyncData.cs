/*
 * Holds one battle participant's profile, hero setup, economy and troop choices, and recycles
 * instances through a static stack. Obtain pops a cleared instance or builds a new one, and
 * Release resets an instance before pushing it back. Money, income and population live in
 * ObscuredInt and ObscuredFloat fields behind plain int and float properties. The hp property
 * reads and writes the boss troop's health as a fraction of its max. Troop skill switch calls and
 * the NetPlayer calls are forwarded with this player's user id, and NetPlayer work does nothing
 * until PrepareNetPlayer has created one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class PlayerSyncData : IPoolable
{

    #region 便利入口
    /// <summary>
    /// Resolves the local player's entry by passing the PlayerData id to DFE.instance, so it
    /// depends on that id having been registered there.
    /// </summary>
    public static PlayerSyncData self
    {
        get
        {
            return DFE.instance.GetPlayerSyncData(Singleton<PlayerData>.Instance.id);
        }
    }

    /// <summary>
    /// Positions 1 and 3 are the left side, matching SetPos, which gives them a negative x.
    /// </summary>
    public bool isLeft
    {
        get
        {
            return pos == 1 || pos == 3;
        }
    }

    /// <summary>
    /// True only when a local entry exists and the game is not a playback.
    /// </summary>
    public static bool isPlayer
    {
        get
        {
            return self != null && !GamePlayback.IsPlayback();
        }
    }

    /// <summary>
    /// Reset sets playerUserId to -1, so a released and reused instance reads as not alive until an
    /// id of 0 or more is assigned.
    /// </summary>
    public bool isAlive
    {
        get { return playerUserId >= 0; }
    }
    #endregion

    /// <summary>
    /// The hero troop whose health backs the hp property; Reset clears it, after which hp reads 0.
    /// </summary>
    public Troop boss;

    public int playerUserId;
    public string playerNickName;
    public string country;
    public int guildId;
    public string guildName;
    public int lv;//段位
    public int win;//胜场
    public int lose;//负场
    public int good;//称赞数
    public int gold;//金币
    public int crystal;//水晶
    public int morale;//活跃度
    public bool vip;//VIP

    public int pos;
    public Vector3 position;
    public int currentHero;
    public int heroLv;
    public int heroHr;//榴弹炮皮肤
    public int activeSkillLv;
    public int skillTimes;//可施法次数
    public string title;//称号

    public bool ai;//机器人
    public float silenceTime;//禁言时间

	public int haloID;
	public int haloEvoLv;

	/// <summary>
	/// Holds the last ratio read or written through hp; the hp getter recomputes it rather than
	/// returning it.
	/// </summary>
	public float m_hp;
    /// <summary>
    /// Obscured storage for the economy; go through money, income and population, which convert to
    /// and from plain types.
    /// </summary>
    public ObscuredInt _money;

    public ObscuredFloat _income;

    public ObscuredInt _population;

    /// <summary>
    /// Ratio of boss hp to maxHp: boss.hp 300 of maxHp 1200 reads 0.25, and setting 0.5 writes 600
    /// back. Without a boss it reads 0 and writes are ignored.
    /// </summary>
    public float hp
    {
        get
        {
            if (this.boss != null)
            {
                this.m_hp = (float)this.boss.hp / (float)this.boss.maxHp;
                return this.m_hp;
            }
            return 0;
        }
        set
        {
            if (this.boss != null)
            {
                this.m_hp = value;
                this.boss.hp = (float)this.boss.maxHp * value;
            }
        }
    }

    /// <summary>
    /// Troop ids handed to tsSwitch.Init by InitTroopSkillSwitch; Reset clears the list but keeps
    /// the same instance.
    /// </summary>
    public List<int> troops = new List<int>();

    public TroopSkillSwitch tsSwitch = new TroopSkillSwitch();

    public bool selected = true;

    public int money
    {
        get
        {
            return (int)this._money;
        }
        set
        {
            this._money = value;
        }
    }

    public float income
    {
        get
        {
            return (float)this._income;
        }
        set
        {
            this._income = value;
        }
    }

    public int population
    {
        get
        {
            return (int)this._population;
        }
        set
        {
            this._population = value;
        }
    }

    public int selectedId;//选择的兵种ID
	public int lastSelectedId;


    /// <summary>
    /// In Mono_Troop_Mode spawning uses lastSelectedId, which RoundUp copies from selectedId, so a
    /// new choice only takes effect after the next round-up; other modes use selectedId at once.
    /// </summary>
    public int troopOutId
    {
        get
        {
            if (DFE.instance.gameMode == DFE.GameMode.Mono_Troop_Mode)
            {
                return lastSelectedId;
            }
            return selectedId;
        }
    }

    /// <summary>
    /// 初始化玩家位置
    /// </summary>
    /// <param name="posID"></param>
    public void SetPos(int posID, bool is1v1, int arenaLV = 1)
    {
        // Quadrant signs: pos 1 gives (-1, 1), pos 2 (1, 1), pos 3 (-1, -1) and any other value
        // (1, -1).
        pos = posID;
        int x = (pos == 1 || pos == 3) ? -1 : 1;
        int y = (pos == 1 || pos == 2) ? 1 : -1;

        // Both branches below replace this default, so the distance comes from BattleFieldConfig.
        float distance = 7.5f;

        if (is1v1)
        {
            distance = Singleton<BattleFieldConfig>.Instance.GetHeroDistance(BattleFieldConfig.TypeID.battle_1v1);
        }
        else
        {
            distance = Singleton<BattleFieldConfig>.Instance.GetHeroDistance(BattleFieldConfig.TypeID.battle_2v2);
        }

        // With a distance of 7.5, pos 1 lands at (-7.5, 0.7, 0).
        position = new Vector3(x * distance, y * 0.7f, 0);
    }

    /// <summary>
    /// The private constructor routes creation through here; a newly built instance has not been
    /// through Reset, so its fields hold type defaults.
    /// </summary>
    public static PlayerSyncData Obtain()
    {
        if (_pool.Count > 0)
        {
            return _pool.Pop();
        }

        return new PlayerSyncData();
    }

    public void Release()
    {
        // Reset runs before the push so every pooled instance comes back cleared; the caller
        // should drop its reference after this.
        Reset();
        _pool.Push(this);
    }

    private PlayerSyncData()
    {
    }

    /// <summary>
    /// Restores pool defaults: ids and halo values become -1, hero and skill levels 1, strings
    /// empty and selected true, while pos, position, currentHero, heroHr, skillTimes and m_hp keep
    /// their previous values.
    /// </summary>
    public void Reset()
    {
        boss = null;
        money = 0;
        income = 0;
        population = 0;

        selectedId = 0;
        lastSelectedId = 0;
        playerUserId = -1;
        playerNickName = string.Empty;
        title = string.Empty;
        guildId = -1;
        guildName = string.Empty;
        country = string.Empty;
        vip = false;
        ai = false;
        selected = true;

        lv = 0;
        win = 0;
        lose = 0;
        good = 0;
        gold = 0;
        crystal = 0;
        morale = 0;

        heroLv = 1;
        activeSkillLv = 1;
        silenceTime = 0;

        _netPlayer = null;

        haloID = -1;
        haloEvoLv = -1;
        troops.Clear();

        tsSwitch.Reset();
    }

    public void SetData(int money, int income, int population)
    {
        this.money = money;
        this.income = income;
        this.population = population;
    }

    /// <summary>
    /// data must hold at least five entries in order: user id, nickname, country, guild id and
    /// guild name; Convert.ToInt32 throws on non-numeric id text.
    /// </summary>
    public void InitialData(HeroInfo hero, int pos, List<string> data, bool is1v1 = true)//傀儡
    {
        playerUserId = System.Convert.ToInt32(data[0]);
        heroLv = hero.level;
        heroHr = hero.hrLevel;
        currentHero = hero.id;
        activeSkillLv = hero.skillLV;
        SetPos(pos, is1v1);
        playerNickName = data[1];
        country = data[2];
        guildId = System.Convert.ToInt32(data[3]);
        guildName = data[4];
    }

	/// <summary>
	/// A null info, or energy that gives no effect, leaves haloID and haloEvoLv as they were, which
	/// is -1 after Reset unless an earlier call set them.
	/// </summary>
	public void SetHalo(HaloInfo info)
	{
		if(info == null)
		{
			return;
		}
		HaloEffectData config = Singleton<HaloConfig>.Instance.GetConfig(info.id);

		if(config.HasEffect(info.energy))
		{
			this.haloID = info.id;
			this.haloEvoLv = config.GetEvoLv(info.energy);
		}
	}

    public void InitTroopSkillSwitch()
    {
        tsSwitch.Init(troops);
    }

    /// <summary>
    /// Each TS method passes playerUserId along, so the id must be set before these run.
    /// </summary>
    public void TSAppend(Dictionary<int, TroopSkillRawState> changedData)
    {
        tsSwitch.Append(this.playerUserId, changedData);
    }

    public void TSAppend(int troopID, bool isOn, float nextEnableTime = -1f)
    {
        tsSwitch.Append(this.playerUserId, troopID, isOn, nextEnableTime);
    }

    public void TSTrigger(int troopID)
    {
        tsSwitch.Trigger(this.playerUserId, troopID);
    }

    public void TSUpdate(float deltaTime)
    {
        tsSwitch.Update(this.playerUserId, deltaTime);
    }

    NetPlayer _netPlayer = null;
    public NetPlayer netPlayer
    {
        get
        {
            return _netPlayer;
        }
    }

    /// <summary>
    /// Creates the NetPlayer once; Refresh and Update do nothing until then, and Reset drops it.
    /// </summary>
    public void PrepareNetPlayer()
    {
        if (_netPlayer == null)
        {
            _netPlayer = new NetPlayer();
        }
    }
    public void RefreshNetPlayer()
    {
        if (_netPlayer != null)
        {
            _netPlayer.Refresh(this.playerUserId, (int)this._money, (float)this._income, (int)this._population);
        }
    }

    public void UpdateNetPlayer()
    {
        if (_netPlayer != null)
        {
            _netPlayer.Update();
        }
    }

    /// <summary>
    /// Shared by all instances with no lock, and Stack&lt;T&gt; is not thread-safe, so Obtain and
    /// Release must not run concurrently.
    /// </summary>
    private static Stack<PlayerSyncData> _pool = new Stack<PlayerSyncData>();

	
}
