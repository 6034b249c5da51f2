using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One player's troop skills in a battle. A troop has a skill when its table entry has a
/// "switch_cd" above 0: with a "trigger" time above 0 it is a timed skill that is active for that
/// long, otherwise an on/off switch. Either can be used again switch_cd seconds after its use.
/// </summary>
public class TroopSkillSwitch
{
    private class SkillState
    {
        public float switchCD;
        public float triggerTime;
        public bool on;
        public float activeTime;
        public float nextEnableTime;
    }

    private Dictionary<int, SkillState> states = new Dictionary<int, SkillState>();

    public void Init(List<int> troops)
    {
        Reset();
        foreach (int troopID in troops)
        {
            _get(troopID);
        }
    }

    public void Reset()
    {
        states.Clear();
    }

    public bool IsActive(int troopID)
    {
        SkillState state = _get(troopID);
        return state != null && (state.on || state.activeTime > 0f);
    }

    public bool IsSwitchable(int troopID)
    {
        SkillState state = _get(troopID);
        return state != null && state.triggerTime <= 0f;
    }

    public bool IsTriggerable(int troopID)
    {
        SkillState state = _get(troopID);
        return state != null && state.triggerTime > 0f;
    }

    /// <summary>
    /// The seconds left before the skill can be used again.
    /// </summary>
    public float GetCooldownRecorded(int troopID)
    {
        SkillState state = _get(troopID);
        return state == null ? 0f : Mathf.Max(0f, state.nextEnableTime - DFE.instance.gametimeSinceStartup);
    }

    /// <summary>
    /// The states that the room holds when the player joins; "enable" is the game time in
    /// milliseconds at which each skill can be used again.
    /// </summary>
    public void Append(int playerID, Dictionary<int, TroopSkillRawState> changedData)
    {
        if (changedData == null)
        {
            return;
        }

        foreach (var kv in changedData)
        {
            SkillState state = _get(kv.Key);
            if (state != null)
            {
                state.on = kv.Value.on;
                state.nextEnableTime = kv.Value.enable * 0.001f;
            }
        }
    }

    /// <summary>
    /// Turns a switch skill on or off. A negative nextEnableTime starts the cooldown now.
    /// </summary>
    public void Append(int playerID, int troopID, bool isOn, float nextEnableTime)
    {
        SkillState state = _get(troopID);
        if (state == null)
        {
            return;
        }

        state.on = isOn;
        state.nextEnableTime = nextEnableTime < 0f ? DFE.instance.gametimeSinceStartup + state.switchCD : nextEnableTime;
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TROOP_SKILL_SWITCH, playerID, troopID);
    }

    /// <summary>
    /// Starts a timed skill's active phase; its cooldown counts from now.
    /// </summary>
    public void Trigger(int playerID, int troopID)
    {
        SkillState state = _get(troopID);
        if (state == null)
        {
            return;
        }

        state.activeTime = state.triggerTime;
        state.nextEnableTime = DFE.instance.gametimeSinceStartup + state.switchCD;
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TROOP_SKILL_TRIGGER, playerID, troopID, true);
    }

    public void Update(int playerID, float deltaTime)
    {
        foreach (var kv in states)
        {
            SkillState state = kv.Value;
            if (state == null || state.activeTime <= 0f)
            {
                continue;
            }

            state.activeTime -= deltaTime;
            if (state.activeTime <= 0f)
            {
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.TROOP_SKILL_TRIGGER, playerID, kv.Key, false);
            }
        }
    }

    /// <summary>
    /// The troop's state, made on first use from its skill entry; null (also kept) for a troop
    /// without a skill.
    /// </summary>
    private SkillState _get(int troopID)
    {
        SkillState state;
        if (!states.TryGetValue(troopID, out state))
        {
            KeyValueDic skill = Grid.GetEnetityInfoByID(troopID).GetTroopSkill();
            float switchCD = skill.GetValue<float>("switch_cd", 0f);
            if (switchCD > 0f)
            {
                state = new SkillState();
                state.switchCD = switchCD;
                state.triggerTime = skill.GetValue<float>("trigger", 0f);
            }

            states[troopID] = state;
        }

        return state;
    }
}
