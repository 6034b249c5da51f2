/*
 * Decides which troops an attack hurts and when. Obtain configures a pooled instance with a target
 * side, damage, shape, size and timer, and sizes and positions are compared as fixed-point
 * integers from MyUtils.FloatToFixed. AttackStep calls Begin, then Update every frame, which runs
 * CheckDamage when the timer lapses, then End, which can check once more. CheckDamage picks the
 * candidate team and skips troops already damaged and excluded heroes. It tests each remaining
 * troop with Check, calls AttackTroop on hits, and returns true when single damage stops it.
 */
using System.Collections.Generic;
using UnityEngine;

public class DamageChecker : IPoolable
{
    /// <summary>
    /// This scratch list is shared by all checkers for the Specified case; CheckDamage clears it
    /// after every check.
    /// </summary>
    private static List<Troop> _targetList = new List<Troop>();
    private static Stack<DamageChecker> _pool = new Stack<DamageChecker>();
    public enum TargetType
    {
        Specified,
        LeftSide,
        LeftSideWithoutHero,
        RightSide,
        RightSideWithoutHero,
        SpecifiedAndRange,
        /// <summary>
        /// EnemyHero and CommonEnemy are aliases with the same values as RightSide and LeftSide.
        /// </summary>
        EnemyHero = RightSide, CommonEnemy = LeftSide
    }

    public enum Type
    {
        FullRange = -1,
        Rectangle,
        Circle,
        OriginCircle,
        CircleBlowUp,
        BodyCrack
    }

    DamageChecker.Type type;
    Troop target;
    DamageChecker.TargetType tType;

    /// <summary>
    /// Shape sizes are in fixed point: Rectangle uses half-width and half-height, Circle a radius
    /// and BodyCrack a half width; OriginCircle and CircleBlowUp use more slots, as described where
    /// they are read.
    /// </summary>
    List<int> paramList;
    bool isLoop;
    bool checkAtEnd;
    float timer;
    float interval;
    float damage;
    bool damageRepeated;
    bool isSingleDamage;

    bool isChecked;
    Vector2 lastPos;
    Vector2 node_1;
    Vector2 node_2;
    Vector2 node_3;
    Vector2 node_4;

    public DamageChecker()
    {

    }

    private bool IncludeHero
    {
        get
        {
            return tType != TargetType.LeftSideWithoutHero && tType != TargetType.RightSideWithoutHero;
        }
    }

    private void _initialRange(DamageChecker.Type type, params float[] param)
    {
        this.type = type;
        if (paramList == null)
            paramList = new List<int>();
        paramList.Clear();
        for (int i = 0; i < param.Length; ++i)
        {
            paramList.Add(MyUtils.FloatToFixed(param[i]));
        }
    }

    private void _initialTarget(DamageChecker.TargetType type, Troop target = null)
    {
        this.tType = type;
        this.target = target;
    }

    private void _initialDamage(float damage, bool repeat)
    {
        this.damage = damage;
        this.damageRepeated = repeat;
    }

    public void InitialTime(bool loop, float interval = 0f, bool checkAtEnd = false)
    {
        this.isLoop = loop;
        // interval is stored in the same fixed-point units as the deltaTime that Update converts,
        // so timer can be compared with it directly.
        this.interval = MyUtils.FloatToFixed(interval);
        this.checkAtEnd = checkAtEnd;
        this.timer = 0;
    }

    public void SetSingleDamage(bool isSingle)
    {
        this.isSingleDamage = isSingle;
    }

    public void Reset()
    {
        this.type = Type.FullRange;
        this.target = null;
        this.tType = TargetType.Specified;
        paramList.Clear();
        this.isLoop = false;
        this.checkAtEnd = false;
        this.interval = 0;
        this.damage = 0;
        this.damageRepeated = false;
        this.isSingleDamage = false;
        this.isChecked = false;
        this.lastPos = Vector2.zero;
    }

    public void Begin()
    {
        // With the default interval 0 from Obtain, the first Update drives timer below 0 and
        // checks at once.
        this.timer = interval;
    }

    public void End(Attack agent, List<Troop> damagedList)
    {
        if (checkAtEnd)
            CheckDamage(agent, damagedList);
    }

    public bool Update(Attack agent, List<Troop> damagedList, float deltaTimeF)
    {
        bool finish = false;
        var deltaTime = MyUtils.FloatToFixed(deltaTimeF);
        if (type == Type.CircleBlowUp)
        {
            // CircleBlowUp grows its radius every frame regardless of the timer. Slot 2 is elapsed
            // time, slot 3 the duration and slot 4 the current radius, lerped from slot 0 to slot
            // 1; for example, 100 to 300 at 50 of 200 gives 150.
            paramList[2] += deltaTime;
            if (paramList[2] >= paramList[3])
            {
                paramList[2] = paramList[3];
                finish = true;
            }
            var tween = ((float)paramList[2]) / paramList[3];
            paramList[4] = Mathf.CeilToInt(Mathf.Lerp(paramList[0], paramList[1], tween));
            CheckDamage(agent, damagedList);
        }
        else if (timer >= 0)
        {
            timer -= deltaTime;
            // A looping checker re-arms to interval after each check; a non-looping one stays
            // below 0 and does not check again in Update.
            if (timer < 0)
            {
                finish = CheckDamage(agent, damagedList);
                if (isLoop)
                    timer = interval;
            }
        }
        if (type == Type.OriginCircle)
        {
            // OriginCircle widens the radius in slot 0 by slot 1 times the float seconds, rounded
            // up, whatever the timer state.
            paramList[0] += Mathf.CeilToInt(deltaTimeF * paramList[1]);
        }
        return finish;
    }

    private bool CheckDamage(Attack agent, List<Troop> damagedList)
    {
        List<Troop> targetTroops;
        bool stop = false;
        switch (tType)
        {
            case DamageChecker.TargetType.Specified:
                _targetList.Clear();
                targetTroops = _targetList;
                if (target != null)
                    targetTroops.Add(target);
                break;
            case DamageChecker.TargetType.SpecifiedAndRange:
                // SpecifiedAndRange requires a target and searches that target's own team: teamA
                // when it is on the left.
                if ((bool)target.isLeft)
                    targetTroops = DFE.instance.teamA;
                else
                    targetTroops = DFE.instance.teamB;
                break;
            case DamageChecker.TargetType.LeftSide:
            case DamageChecker.TargetType.LeftSideWithoutHero:
                targetTroops = DFE.instance.teamA;
                break;
            case DamageChecker.TargetType.RightSide:
            case DamageChecker.TargetType.RightSideWithoutHero:
                targetTroops = DFE.instance.teamB;
                break;
            default:
                targetTroops = _targetList;
                break;
        }

        // crack calch
        if (type == Type.BodyCrack)
        {
            var width = paramList[0];
            // BodyCrack builds a rectangle from the position at the previous check to the current
            // one, extending width to both sides of the travel direction.
            var nowPos = new Vector2(agent._fixedX, agent._fixedY);
            var vecDir = (nowPos - lastPos).normalized;
            // vec:original
            // vec_1:turn 90
            // vec_2:turn -90
            var vec_1 = new Vector2(-vecDir.y, vecDir.x);
            var vec_2 = new Vector2(vecDir.y, -vecDir.x);

            node_1 = lastPos + width * vec_1;
            node_2 = nowPos + width * vec_1;
            node_4 = lastPos + width * vec_2;
            node_3 = nowPos + width * vec_2;
        }

        for (int i = 0; i < targetTroops.Count; ++i)
        {
            var troop = targetTroops[i];
            // Without damageRepeated, troops already in damagedList are skipped.
            if (damageRepeated == false && damagedList.Contains(troop))
                continue;
            if (!IncludeHero && EnetityInfo.IsHero(troop.troopId))
                continue;
            if (Check(agent, troop))
            {
                if(tType == TargetType.SpecifiedAndRange)
                {
                    // teammate
                    if (target == troop)
                        agent.AttackTroop(troop, damage);
                    else
                        agent.AttackTroop(troop, 0);
                }
                else
                    agent.AttackTroop(troop, damage);
                // Single damage stops at the first hit in team order and returns true, which ends
                // the owning AttackStep.
                if (isSingleDamage)
                {
                    stop = true;
                    break;
                }
            }
        }

        if(type == Type.BodyCrack)
        {
            // This position is saved for the next check; the first BodyCrack check has isChecked
            // false, so it hits nothing and only records this start point.
            lastPos = new Vector2(agent._fixedX, agent._fixedY);
            isChecked = true;
        }
        _targetList.Clear();

        return stop;
    }

    private bool Check(Entity agent, Troop target)
    {
        switch (type)
        {
            case Type.FullRange:
                return true;
            case Type.Rectangle:
                var range_x = paramList[0];
                var range_y = paramList[1];
                if (Mathf.Abs(agent._fixedX - target._fixedX) <= range_x && Mathf.Abs(agent._fixedY - target._fixedY) <= range_y)
                    return true;
                break;
            case Type.Circle:
                var distance = paramList[0];
                var distance_x = agent._fixedX - target._fixedX;
                var distance_y = agent._fixedY - target._fixedY;
                // Comparing squared distances avoids a square root; for example, offsets 3 and 4
                // against radius 5 give 25 <= 25, a hit on the edge.
                if (distance_x * distance_x + distance_y * distance_y <= distance * distance)
                    return true;
                break;
            case Type.OriginCircle:
                var o_distance = paramList[0];
                // OriginCircle is centred on the fixed point in slots 2 and 3, not on the agent.
                var o_distance_x = paramList[2] - target._fixedX;
                var o_distance_y = paramList[3] - target._fixedY;
                if (o_distance_x * o_distance_x + o_distance_y * o_distance_y <= o_distance * o_distance)
                    return true;
                break;
            case Type.CircleBlowUp:
                var d = paramList[4];
                var dis_x = agent._fixedX - target._fixedX;
                var dis_y = agent._fixedY - target._fixedY;
                if (dis_x * dis_x + dis_y * dis_y <= d * d)
                    return true;
                break;
            case Type.BodyCrack:
                // node_1 equal to node_2 means no movement since the last check, so there is no
                // area to test.
                if(isChecked && node_1 != node_2)
                {
                    var tPos = new Vector2(target._fixedX, target._fixedY);
                    // Each test requires the point not to lie behind a corner when looking along
                    // the edge leaving that corner; for the four corners of a rectangle taken in
                    // order, these half-planes meet exactly in the rectangle.
                    if(Vector2.Dot(tPos - node_1, node_2 - node_1) >= 0)
                    {
                        if(Vector2.Dot(tPos - node_2, node_3 - node_2) >= 0)
                        {
                            if (Vector2.Dot(tPos - node_3, node_4 - node_3) >= 0)
                            {
                                if (Vector2.Dot(tPos - node_4, node_1 - node_4) >= 0)
                                    return true;
                            }
                        }
                    }
                }
                break;
        }
        return false;
    }

    public static DamageChecker Obtain(DamageChecker.TargetType targetType, Troop target, float damage, bool repeat, DamageChecker.Type type, params float[] param)
    {
        DamageChecker checker = null;
        if (_pool.Count == 0)
        {
            checker = new DamageChecker();
        }
        else
        {
            checker = _pool.Pop();
        }
        checker._initialRange(type, param);
        checker._initialTarget(targetType, target);
        checker._initialDamage(damage, repeat);
        // Every obtained checker loops with interval 0, so it checks every frame unless
        // InitialTime is called again with other values.
        checker.InitialTime(true, 0);
        return checker;
    }

    public void Release()
    {
        // Reset restores the defaults before pooling; timer and the node corners are left as they
        // are, but InitialTime, Begin and the next BodyCrack check overwrite them.
        this.Reset();
        _pool.Push(this);
    }
}
