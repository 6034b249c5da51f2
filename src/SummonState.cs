/*
 * Runs a hero's summon skill as a troop state. Init records the caster, a square search area
 * centred on it, the number of summons and the entity to summon. Enter starts the loop animation,
 * and Update summons every 0.2 seconds until the count runs out, then switches the caster to a
 * skill_out AnimState. Each summon aims at a random living, targetable, non-boss enemy inside the
 * area. Online games send the target through RoomClient, and offline games create the unit here
 * through the static helpers, which give it an entry effect and a lifetime.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SummonState : StateBase
{
    private enum SubState
    {
        NotInit,
        Summon,          
        End,                       
    } 

    private SubState state;
    Troop selfTroop;
    //召唤范围    
    Rect detectionRange;

    /// <summary>
    /// Remaining summons, read from evo_real_param for the skill level and counted down once per
    /// interval.
    /// </summary>
    int summonTimes;
    float interval;
    const float SUMMON_INTERVAL = 0.2f;

    EnetityInfo summonEntity = null;

    GameObject go_vfx_1;
    GameObject go_vfx_2;

    float liveTime;

    //temp
    List<Troop> _tempTroopList = new List<Troop>(); 

    public SummonState()
	{
	}

    /// <summary>
    /// Must run before Enter. Setting state to NotInit keeps SetSubState's same-state check from
    /// skipping the switch to Summon.
    /// </summary>
    public void Init(Troop self,ActiveSkillInfo info,int skillLV,GameObject vfx1,GameObject vfx2)
    {
        _priority = 10;
        _isOver = false;

        go_vfx_1 = vfx1;
        go_vfx_2 = vfx2;
        selfTroop = self;
            
        state = SubState.NotInit;

        float range = info.range;

        this.liveTime = info.paramDic.GetValue<float>("time", 0f);

        // A square of side 2 * range around the caster's position at Init: range 3 at (1, 0)
        // covers x -2 to 4 and y -3 to 3. It does not follow the caster afterwards.
        detectionRange = new Rect(self._x - range, self._y - range, range * 2, range * 2);

        // skillLV is 1-based, so level 1 reads index 0.
        summonTimes = (int)(float)info.evo_real_param[skillLV - 1];
            
        this.summonEntity = HeroActiveSkillHelper.GetSummonEntity((int)info.skillID, skillLV);

        interval = 0;

        // Queues one camera look-at for this player, which AddSummonState consumes on the first
        // summoned unit.
        if(!lookTargets.Contains((int)self.playerID))
        {
            lookTargets.Add((int)self.playerID);
        }
    }

    public override void Enter()
    {
        SetSubState(SubState.Summon);
    }

    public override void Leave()
    {
        GameCamera.instance.SkillUnlockCamera((int)selfTroop.playerID);
    }

    /// <summary>
    /// Destroys both effect objects and any caster child named exactly as either particle path,
    /// then releases the summon entity. selfTroop is read before it is nulled, so it must still be
    /// set here.
    /// </summary>
    protected override void Reset()
    {
        base.Reset();

        if(go_vfx_1 != null)
        {
            GameObject.Destroy(go_vfx_1);
            go_vfx_1 = null;
        }

        if(go_vfx_2 != null)
        {
            GameObject.Destroy(go_vfx_2);
            go_vfx_2 = null;
        }

        //销毁一切和召唤相关的特效
        Transform[] skillTr = selfTroop.GetComponentsInChildren<Transform>();
        foreach (var item in skillTr)
        {
            if(item.name.Equals("Particles/Amy_of_the_Dead") || item.name.Equals("Particles/ghost_bind"))
            {
                GameObject.Destroy(item.gameObject);
            }
        }

        selfTroop = null;
        this._tempTroopList.Clear();

        if(this.summonEntity != null)
        {
            this.summonEntity.Release();
            this.summonEntity = null;
        }
    }

    private void SetSubState(SubState newState)
    {
        // Repeated requests for the current state are ignored, so the End switch to AnimState
        // happens only once.
        if (state == newState)
        {
            return;
        }

        state = newState;

        switch (state)
        {
            case SubState.Summon:
                {
                    selfTroop.play("skill_loop");
                    interval = 0;
                }
                break;
            case SubState.End:
                {
                    _isOver = true;
                    AnimState aState = StateBase.Obtain(typeof(AnimState)) as AnimState;
                    if (aState == null)
                    {
                        aState = new AnimState();
                    }
                    aState.Init(selfTroop, "skill_out");
                    aState.SetTime(-1);
                    selfTroop.SwitchState(aState);
                }
                break;
        }
    }

    public override void Update(float deltaTime)
    {
        if(state == SubState.Summon)
        {
            updateSummon(deltaTime);
        }
    }

    void updateSummon(float deltaTime)
    {
        interval -= deltaTime;

        // interval starts at 0, so the first summon fires on the first Update. Adding
        // SUMMON_INTERVAL instead of resetting keeps the spacing when a frame overshoots: -0.05
        // becomes 0.15.
        if (interval < 0)
        {
            // Non-master peers still count down, so each peer reaches End after the same number of
            // ticks, but only the room master summons.
            if(RoomData.isRoomMaster)
            {
                summon();
            }
           
            interval += SUMMON_INTERVAL;
            summonTimes--;

            if (summonTimes <= 0)
            {
                SetSubState(SubState.End);
            }
        }
    }

    void summon()
    {
        bool isOnlineGame = RoomData.isOnlineGame;

        var target = this.findTargetEnemty();

        if(isOnlineGame)
        {
            // The target goes out as a one-element netId array, or null when no enemy was found,
            // instead of a unit being created here.
            int[] targets = target != null ? new int[1] {target.netId}  : null;

            RoomClient.instance.SyncSkillEntity((int)selfTroop.playerID, targets);
        }
        else
        {
            // Offline units are created with netID -1.
            Troop units = SummonState.SummonEntity((int)this.selfTroop.playerID, -1, this.summonEntity, target);
            SummonState.AddSummonState(units);
            SummonState.AddLifeTime(units, this.liveTime);
        }
        
    }

    Troop findTargetEnemty()
    {
        var list = selfTroop.isLeft ? DFE.instance.teamB : DFE.instance.teamA;

        _tempTroopList.Clear();

        foreach (Troop troop in list)
        {
            if (troop.isBoss)
                continue;

            if(troop.isAlive == false)
            {
                continue;
            }

            if(troop.untargetable)
            {
                continue;
            }

            // Rect.Contains with a Vector3 tests only x and y.
            if (detectionRange.Contains(troop.transform.position))
            {
                _tempTroopList.Add(troop);
            }

        }

        if(_tempTroopList.Count == 0)
        {
            return null;
        }

        // The int overload of Random.Range excludes Count, so every candidate index can be picked.
        int index = UnityEngine.Random.Range(0, _tempTroopList.Count);

        Troop target = _tempTroopList[index];

        return target;
    }

    /// <summary>
    /// Static, so pending look-ats are shared by all SummonState instances.
    /// </summary>
    private static HashSet<int> lookTargets = new HashSet<int>();

    public static Troop SummonEntity(int playerID, int netID,EnetityInfo info,Troop aroundTarget)
    {
        Troop units = DFE.instance.CreateUnit(playerID, netID, info);

        //如果有目标，将召唤目标设定在目标附近,围绕目标，偏移约0.2m
        if(aroundTarget != null)
        {
            // Places the unit at a random angle on a circle of radius 0.19 around the target;
            // angle 0 puts it 0.19 to the right.
            float range = 0.19f;
            float degree = UnityEngine.Random.Range(0, Mathf.PI * 2);
            float x = aroundTarget._x + Mathf.Cos(degree) * range;
            float y = aroundTarget._y + Mathf.Sin(degree) * range;

            units.SetInitPosition(x, y);
        }

        return units;
    }

    public static void AddSummonState(Troop troop)
    {
        if (troop == null)
        {
            return;
        }
        // Reuses a pooled state when StateBase.Obtain returns one; otherwise it constructs a new
        // one.
        SpecialEnterState state = StateBase.Obtain(typeof(SpecialEnterState)) as SpecialEnterState;
        if (state == null)
        {
            state = new SpecialEnterState();
        }

        state.Init(troop, "Particles/devil_fire");
        troop.SwitchState(state);

        if(lookTargets.Contains((int)troop.playerID))
        {
            GameCamera.instance.SkillLookAt((int)troop.playerID,troop.transform.position,0.1f);
            lookTargets.Remove((int)troop.playerID);
        }
    }

    public static void AddLifeTime(Troop troop, float lifeTime)
    {
        if (troop == null)
        {
            return;
        }
        // An existing AutoDie is re-initialised, restarting its lifetime, instead of a second
        // component being added.
        AutoDie autoDie = troop.FindTroopComponent(typeof(AutoDie)) as AutoDie;
        if (autoDie == null)
        {
            autoDie = troop.gameObject.AddComponent<AutoDie>();
            troop.PushTroopComponent(autoDie);
        }
        autoDie.Init(troop, lifeTime);
    }
}
