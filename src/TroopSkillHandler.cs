using UnityEngine;

/// <summary>
/// A troop's own skill, read from its table entry (EnetityInfo.GetTroopSkill). Passive keys:
/// "revive" (times the troop comes back after dying), "resist_hit" (lethal hits it survives on 1
/// hp), "kill_num" and "grow" (each kill_num kills add grow times its base damage). While the
/// player's switch or trigger of the troop is on (TroopSkillSwitch): "resist" (a Troop.DamageType
/// it takes no damage from; always, for a troop without switch_cd), "jump" (the speed at which it
/// leaps onto its target as the skill comes on) and "wss_1" (its attack effect instead of "wss").
/// </summary>
public class TroopSkillHandler
{
    private KeyValueDic skill;
    private PlayerSyncData player;
    private int troopID;
    private int reviveTimes;
    private int resistHitTimes;
    private int killNum;
    private int customNum;
    private bool wasActive;

    public bool IsActive
    {
        get { return player.tsSwitch.IsActive(troopID); }
    }

    public void Init(EnetityInfo info, PlayerSyncData syncData, Troop troop)
    {
        skill = info.GetTroopSkill();
        player = syncData;
        troopID = info.id;
        reviveTimes = skill.GetValue<int>("revive", 0);
        resistHitTimes = skill.GetValue<int>("resist_hit", 0);
        killNum = 0;
        customNum = 0;
        wasActive = IsActive;
    }

    public void Release()
    {
        skill = null;
        player = null;
    }

    /// <summary>
    /// Answers the troop's events; TS_CMD.NONE where the skill has nothing to do.
    /// ON_HURT gets the troop, ON_RESIST_FACTOR the damage type, ON_KILL_NUM_CHANGED the new kills,
    /// ON_CUSTOM_NUM_CHANGED the troop and the growth steps it now has.
    /// </summary>
    public TS_CMD EventCMD(TroopEventCMD cmd, params object[] ps)
    {
        switch (cmd)
        {
            case TroopEventCMD.ON_DIE:
                if (reviveTimes > 0)
                {
                    return TS_CMD.REVIVE;
                }
                break;
            case TroopEventCMD.ON_REVIVE:
                reviveTimes--;
                break;
            case TroopEventCMD.ON_HURT:
                if (resistHitTimes > 0 && ((Troop)ps[0]).hp <= 0f)
                {
                    resistHitTimes--;
                    return TS_CMD.RESIST_HIT;
                }
                break;
            case TroopEventCMD.ON_RESIST_FACTOR:
                if (skill.ContainsKey("resist") && (int)(Troop.DamageType)ps[0] == skill.GetValue<int>("resist")
                    && (IsActive || skill.GetValue<float>("switch_cd", 0f) <= 0f))
                {
                    return TS_CMD.USE_RESIST_FACTOR;
                }
                break;
            case TroopEventCMD.ON_KILL_NUM_CHANGED:
                if (skill.GetValue<int>("kill_num", 0) > 0)
                {
                    killNum += (int)ps[0];
                    if (GetInfo("custom_expect") > customNum)
                    {
                        return TS_CMD.UPDATE_2_CUSTOM_NUM;
                    }
                }
                break;
            case TroopEventCMD.ON_CUSTOM_NUM_CHANGED:
                var troop = (Troop)ps[0];
                int value = (int)ps[1];
                float grow = skill.GetValue<float>("grow", 0f) * (value - customNum);
                troop.damage1 += troop.originalDamage1 * grow;
                troop.damage2 += troop.originalDamage2 * grow;
                customNum = value;
                break;
        }

        return TS_CMD.NONE;
    }

    /// <summary>
    /// "custom_expect" is the growth steps that the kills so far give; any other key is read from
    /// the skill entry (0 where missing).
    /// </summary>
    public float GetInfo(string key)
    {
        if (key == "custom_expect")
        {
            return killNum / skill.GetValue<int>("kill_num", 1);
        }

        return skill.GetValue<float>(key, 0f);
    }

    public string GetString(string key)
    {
        return skill.GetValue<string>(key, string.Empty);
    }

    /// <summary>
    /// Runs with the troop's normal behaviour. As the skill comes on, a troop with "jump" leaps
    /// beside its target.
    /// </summary>
    public void Update(Troop troop, float deltaTime)
    {
        bool active = IsActive;
        float jumpSpeed = skill.GetValue<float>("jump", 0f);
        if (active && !wasActive && jumpSpeed > 0f && troop.target != null)
        {
            var state = StateBase.Obtain(typeof(FightBackState)) as FightBackState;
            if (state == null)
            {
                state = new FightBackState();
            }

            state.Init(troop.target, troop, jumpSpeed);
            troop.SwitchState(state);
        }

        wasActive = active;
    }
}
