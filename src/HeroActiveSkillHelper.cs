using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// Casts a hero's active skill (its id is the hero's id) and holds the effects that the skill's
/// attack steps apply to the troops they hit.
/// </summary>
public static class HeroActiveSkillHelper
{
    /// <summary>
    /// Counts a timed effect down on a troop. The end action runs when the time is up or the troop
    /// dies.
    /// </summary>
    public class SkillTimer : MonoBehaviour, ITroopComponent
    {
        private string key;
        private float time;
        private Troop troop;
        private Action onEnd;

        /// <summary>
        /// A running timer with the same key is lengthened instead of stacked; false then, and
        /// onEnd is dropped.
        /// </summary>
        public static bool Begin(Troop troop, string key, float time, Action onEnd)
        {
            foreach (var timer in troop.GetComponents<SkillTimer>())
            {
                if (timer.key == key)
                {
                    timer.time = Mathf.Max(timer.time, time);
                    return false;
                }
            }

            var newTimer = troop.gameObject.AddComponent<SkillTimer>();
            newTimer.troop = troop;
            newTimer.key = key;
            newTimer.time = time;
            newTimer.onEnd = onEnd;
            troop.PushTroopComponent(newTimer);
            return true;
        }

        public void UpdateUnify(float deltaTime)
        {
            time -= deltaTime;
            if (time <= 0f)
            {
                onEnd();
                troop.RemoveTroopComponent(this);
            }
        }

        public void OnDie()
        {
            onEnd();
        }
    }

    /// <summary>
    /// The nearest living hero among the agent's targets, or null.
    /// </summary>
    public static Troop FindClosedEnemyHero(Troop agent)
    {
        Troop closest = null;
        float minDistance = float.MaxValue;
        foreach (Troop troop in agent.targetList)
        {
            if (!troop.isBoss || !troop.isAlive)
            {
                continue;
            }

            float distance = new Vector2(troop._x - agent._x, troop._y - agent._y).sqrMagnitude;
            if (distance < minDistance)
            {
                minDistance = distance;
                closest = troop;
            }
        }

        return closest;
    }

    /// <summary>
    /// Silences the hero's active skill for param seconds; SKILL_SILENCE tells the skill button.
    /// </summary>
    public static void SkillSilence(Troop target, object param)
    {
        float time = (float)param;
        ObscuredInt playerID = target.playerID;
        PlayerSyncData player = DFE.instance.GetPlayerSyncData(playerID);
        player.silenceTime = time;
        bool started = SkillTimer.Begin(target, "silence", time, delegate
        {
            player.silenceTime = 0f;
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.SKILL_SILENCE, playerID, false);
        });
        if (started)
        {
            Singleton<NotificationCenter>.Instance.Notify(NotificationID.SKILL_SILENCE, playerID, true);
        }
    }

    /// <summary>
    /// Holds the troop still for param seconds.
    /// </summary>
    public static void SkillStun(Troop target, object param)
    {
        var state = StateBase.Obtain(typeof(AnimState)) as AnimState;
        if (state == null)
        {
            state = new AnimState();
        }

        state.Init(target, "idle");
        state.SetTime((float)param);
        target.SwitchState(state);
    }

    /// <summary>
    /// Time slow at skill level param: movement, attacks and animation run at (1 - damage) speed
    /// for the level's value in seconds.
    /// </summary>
    public static void SkillSlowdown(Troop target, object param)
    {
        int level = (int)param;
        ActiveSkillInfo info = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill(ActiveSkillInfo.ACT_SKI_TIME_SLOW);
        float factor = 1f - ActiveSkillInfo.RealValue(info.damage, info.damage_add, level);
        float moveSpeed = target.moveSpeed;
        int weaponSpeedFixed = target.weaponSpeedFixed;
        bool started = SkillTimer.Begin(target, "slowdown", info.evo_real_param[level - 1], delegate
        {
            target.moveSpeed = moveSpeed;
            target.WeaponSpeed = weaponSpeedFixed;
            target.anim.TimeScale = 1f;
        });
        if (started)
        {
            target.moveSpeed = moveSpeed * factor;
            // weaponSpeed is the time between two attacks.
            target.WeaponSpeed = MyUtils.FloatToFixed(target.weaponSpeed / factor);
            target.anim.TimeScale = factor;
        }
    }

    /// <summary>
    /// The charging hero leaves its place: it is hidden and its dashing shadow (param) shows.
    /// </summary>
    public static void SkillHideIn(Troop target, object param)
    {
        var state = StateBase.Obtain(typeof(HideState)) as HideState;
        if (state == null)
        {
            state = new HideState();
        }

        state.Init(target);
        target.SwitchState(state);
        SkillAnimOn(target, param);
    }

    public static void SkillHideOut(Troop target, object param)
    {
        var state = target.GetOtherState() as HideState;
        if (state != null)
        {
            state.SetOver();
        }

        SkillAnimOff(target, param);
    }

    public static void SkillAnimOn(Troop target, object param)
    {
        ((AnimObj)param).gameObject.SetActive(true);
    }

    public static void SkillAnimOff(Troop target, object param)
    {
        ((AnimObj)param).gameObject.SetActive(false);
    }

    /// <summary>
    /// The camera stops following the attack in param.
    /// </summary>
    public static void SkillCameraFollowOff(Troop target, object param)
    {
        ((Attack)param).SetCameraFocus(false);
    }

    /// <summary>
    /// The tornadoes (param) go back to the pool when their attack ends.
    /// </summary>
    public static void SkillTornadoHide(Attack attack, object param)
    {
        foreach (TornadoObj tornado in (List<TornadoObj>)param)
        {
            GameObjectPool.Recycle(tornado.gameObject);
        }
    }

    /// <summary>
    /// Casts the owner's skill at the owner's skill level. Falling stone and thunder clap strike
    /// the level's number of random enemies; 1010 leaps (JumpAttackState), 1011 summons
    /// (SummonState), 1012 heals the owner's units for the level's value in seconds
    /// (GlobalHealState); the others are the attacks of Attack.InitAttackSkill.
    /// </summary>
    public static void DoActiveSkill(Troop skillOwner)
    {
        if (skillOwner == null || !skillOwner.isAlive)
        {
            return;
        }

        ActiveSkillInfo info = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill(skillOwner.troopId);
        int level = skillOwner.skillLv;
        int skillID = info.skillID;
        if (skillID == ActiveSkillInfo.ACT_SKI_FALLING_STONE || skillID == ActiveSkillInfo.ACT_SKI_THUNDER_CLAP)
        {
            var targets = skillOwner.targetList.FindAll(t => t.isAlive && !t.untargetable);
            if (targets.Count == 0)
            {
                return;
            }

            skillOwner.play("skill");
            int damage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(info.damage, info.damage_add, level));
            int count = Mathf.RoundToInt(info.evo_real_param[level - 1]);
            for (int i = 0; i < count; ++i)
            {
                Troop target = targets[UnityEngine.Random.Range(0, targets.Count)];
                if (skillID == ActiveSkillInfo.ACT_SKI_FALLING_STONE)
                {
                    Attack.InitAttackMeteor(skillOwner, target, damage);
                }
                else
                {
                    Attack.InitAttackLightning(skillOwner, target, damage, info.paramDic.GetValue<float>("time"), info.area);
                }
            }
        }
        else if (skillID == ActiveSkillInfo.ACT_SKI_1010)
        {
            var state = StateBase.Obtain(typeof(JumpAttackState)) as JumpAttackState;
            if (state == null)
            {
                state = new JumpAttackState();
            }

            state.Init(skillOwner, info, level);
            skillOwner.SwitchState(state);
        }
        else if (skillID == ActiveSkillInfo.ACT_SKI_1011)
        {
            var state = StateBase.Obtain(typeof(SummonState)) as SummonState;
            if (state == null)
            {
                state = new SummonState();
            }

            state.Init(skillOwner, info, level,
                GameObjectPool.Instantiate("Particles/Amy_of_the_Dead", skillOwner.transform),
                GameObjectPool.Instantiate("Particles/ghost_bind", skillOwner.transform));
            skillOwner.SwitchState(state);
        }
        else if (skillID == ActiveSkillInfo.ACT_SKI_1012)
        {
            var state = StateBase.Obtain(typeof(GlobalHealState)) as GlobalHealState;
            if (state == null)
            {
                state = new GlobalHealState();
            }

            state.Init(info.paramDic.GetValue<float>("interval"), ActiveSkillInfo.RealValue(info.damage, info.damage_add, level), skillOwner);
            skillOwner.SwitchState(state);
            SkillTimer.Begin(skillOwner, "global_heal", info.evo_real_param[level - 1], delegate
            {
                if (skillOwner.GetOtherState() == state)
                {
                    state.SetOver();
                }
            });
        }
        else
        {
            skillOwner.play("skill");
            Attack.InitAttackSkill(skillOwner);
        }
    }

    /// <summary>
    /// Online summons: the room sends the new units' net ids (troopList) and the enemies
    /// (targets, by net id) that they appear beside.
    /// </summary>
    public static void SyncSkillEntity(int id, int[] targets, int[] troopList, float[] parameters)
    {
        PlayerSyncData player = DFE.instance.GetPlayerSyncData(id);
        if (player == null || troopList == null)
        {
            return;
        }

        ActiveSkillInfo info = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill(player.currentHero);
        EnetityInfo entity = GetSummonEntity(info.skillID, player.activeSkillLv);
        float liveTime = info.paramDic.GetValue<float>("time", 0f);
        List<Troop> enemies = player.isLeft ? DFE.instance.teamB : DFE.instance.teamA;
        for (int i = 0; i < troopList.Length; ++i)
        {
            Troop target = targets != null && i < targets.Length ? enemies.Find(t => (int)t.netId == targets[i]) : null;
            Troop unit = SummonState.SummonEntity(id, troopList[i], entity, target);
            SummonState.AddSummonState(unit);
            SummonState.AddLifeTime(unit, liveTime);
        }

        entity.Release();
    }

    /// <summary>
    /// A copy of the summoned unit (the skill's "entity" parameter) that hits with the skill's
    /// damage at skillLV. The caller releases it.
    /// </summary>
    public static EnetityInfo GetSummonEntity(int skillID, int skillLV)
    {
        ActiveSkillInfo info = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill(skillID);
        EnetityInfo entity = Grid.GetEnetityInfoByID(info.paramDic.GetValue<int>("entity")).Clone();
        float damage = ActiveSkillInfo.RealValue(info.damage, info.damage_add, skillLV);
        entity.damage1 = damage;
        entity.damage2 = damage;
        return entity;
    }
}
