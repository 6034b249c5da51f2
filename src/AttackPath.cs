/*
 * Moves an attack entity each frame along a pooled path and reports when its end condition is met.
 * Obtain takes an instance from a static stack, and _initPath stores the type, direction, speed
 * and condition parameters. Begin positions the agent and resets the per-condition counters.
 * Update is then called every frame until it returns true, after which Release pushes the instance
 * back for reuse. DragonFly paths steer their own direction toward changing targets and can turn
 * themselves into Line paths with a Point end.
 */
using System.Collections.Generic;
using UnityEngine;

public class AttackPath : IPoolable
{
    /// <summary>
    /// This stack is shared by all paths; Release pushes and Obtain pops, so the old owner must
    /// stop using a path once it is released.
    /// </summary>
    private static Stack<AttackPath> _pool = new Stack<AttackPath>();

    public enum Type
    {
        Line,
        DragonFly,
        Parabola
    }

    public enum EndCondition
    {
        Immediately = -1,
        Target,
        Distance,
        Time,
        Point,
        Custom,
        TargetExtend
    }

    AttackPath.Type type;
    AttackPath.EndCondition condition;
    Troop target;
    Vector3 targetOffset;
    Vector3 direction;
    Vector3 targetPosition;
    float speed;
    float timer;
    float distance;
    float totalTime;
    float totalDistance;
    float[] customParam;

    bool flag = false;
    bool recordEnterPos = false;
    bool hasEnterPos = false;
    Vector3 enterPos;

    // first pos to set
    bool dragonFirstPos = false;

    /// <summary>
    /// DragonFly reads random timings and points from ran, so ran must be assigned before a
    /// DragonFly Update.
    /// </summary>
    public RandomIns ran;

    public void SetEnterPos(float x, float y, float z)
    {
        enterPos = new Vector3(x, y, z);
        hasEnterPos = true;
    }

    private void _initPath(AttackPath.Type type, Troop target, Vector3 direction, Vector3 targetPos, float speed, AttackPath.EndCondition condition, params float[] conParam)
    {
        this.type = type;
        this.target = target;
        this.direction = direction;
        // Normalizing makes speed the distance per second along direction; a zero vector stays
        // zero, which is what the targetPos overloads pass.
        this.direction.Normalize();
        this.speed = speed;
        this.condition = condition;
        this.targetPosition = targetPos;
        dragonFirstPos = false;

        if (type == Type.Parabola)
        {
            // A Parabola needs a target and at least one parameter: the first parameter is its
            // duration, and the target's current x,y become targetPosition.
            timer = totalTime = conParam[0];
            this.targetPosition = new Vector3(this.target._x, this.target._y, 0);
            recordEnterPos = true;
        }

        switch(condition)
        {
            case EndCondition.Time:
                this.totalTime = conParam[0];
                break;
            case EndCondition.Distance:
                this.totalDistance = conParam[0];
                break;
            case EndCondition.Target:
            case EndCondition.TargetExtend:
                // The optional offsets default to 0 and shift the x that a Line path must reach
                // relative to the target.
                targetOffset.x = conParam.Length > 0 ? conParam[0] : 0;
                targetOffset.y = conParam.Length > 1 ? conParam[1] : 0;
                targetOffset.z = 0;
                break;
            case EndCondition.Custom:
                // The array is kept by reference, and DragonFly counts down element 4 inside it,
                // so the caller's array changes during flight.
                customParam = conParam;
                break;
        }
    }

    public void Begin(Attack agent)
    {
        // An enter position given through SetEnterPos overrides the agent's position; otherwise a
        // Parabola records where the agent starts.
        if (hasEnterPos)
        {
            agent.x = enterPos.x;
            agent.y = enterPos.y;
            agent.z = enterPos.z;
        }
        else if(recordEnterPos)
        {
            enterPos.x = agent._x;
            enterPos.y = agent._y;
            enterPos.z = agent.z;
        }

        if(direction.x != 0)
            agent.faceDirection = -direction.x;

        // Update adds each frame's step to this snapshot, so it has to be taken after the enter
        // position is applied.
        _last_frame_pos = new Vector3(agent._x, agent._y, agent.z);

        switch(condition)
        {
            case EndCondition.Time:
                timer = totalTime;
                break;
            case EndCondition.Distance:
                this.distance = this.totalDistance;
                break;
            case EndCondition.Point:
                // Point paths from the targetPos overloads get their direction here without
                // normalizing, so the step per frame is deltaTime times speed times the full
                // start-to-target offset.
                direction = new Vector3(targetPosition.x - agent._x, targetPosition.y - agent._y, targetPosition.z - agent.z);
                break;
            case EndCondition.Custom:
                timer = 0;
                this.flag = false;
                if (type == Type.DragonFly)
                {
                    // With at least seven parameters, the dragonfly first heads toward the point
                    // in elements 5 and 6 at its current height.
                    if (customParam.Length >= 7)
                    {
                        timer = 0.5f;
                        targetPosition = new Vector3(customParam[5], customParam[6], agent.z);
                        dragonFirstPos = true;
                    }
                }
                break;
        }
    }

    public bool Update(Attack agent, float deltaTime)
    {
        bool endFlag = false;

        // aim
        switch(type)
        {
            case Type.DragonFly:
                {
                    // 0:minX 1:maxX 2:minY 3:maxY 4:slowTime 5:targetX 6:targetY 7:atkRange
                    var minX = customParam[0];
                    var maxX = customParam[1];
                    var minY = customParam[2];
                    var maxY = customParam[3];
                    // timer counts down to the next retarget while the dragonfly wanders, and to
                    // the dive once the slow phase is over.
                    timer -= deltaTime;
                    bool priority_target = false;
                    // While element 4 is positive the dragonfly wanders. On the frame it reaches
                    // 0, it picks a troop, or its own spot, at height maxY and starts a random
                    // dive delay.
                    if (customParam[4] > 0)
                    {
                        customParam[4] -= deltaTime;
                        if(customParam[4] <= 0)
                        {
                            // first to aim attack non-dragon unit
                            timer = MyUtils.FixedToFloat(ran.Range(200, 300));
                            var cmpFlag = !(bool)agent.agent.isLeft;
                            var foundTroop = MyUtils.FindFirstTroopInRangeOutRange(cmpFlag, agent.agent, customParam[7], agent, 0.8f);
                            if (foundTroop != null)
                            {
                                targetPosition = new Vector3(foundTroop._x, foundTroop._y, maxY);
                            }
                            else
                            {
                                targetPosition = new Vector3(agent._x, agent._y, maxY);
                            }
                        }
                    }
                    if (customParam[4] <= 0)
                    {
                        if (timer < 0)
                        {
                            // Once the dive delay runs out, the path becomes a Line with a Point
                            // end at the current x,y and height 0, and the Point branch below
                            // places the agent there and ends the path.
                            targetPosition = new Vector3(agent._x, agent._y, 0);
                            type = AttackPath.Type.Line;
                            condition = AttackPath.EndCondition.Point;
                            direction = new Vector3(targetPosition.x - agent._x, targetPosition.y - agent._y, 0);
                        }
                    }
                    else
                    {
                        // Until the first point is passed, the dragonfly turns toward it at the
                        // faster priority rate.
                        if (dragonFirstPos)
                        {
                            priority_target = true;
                        }
                        else if (timer < 0)
                        {
                            timer = MyUtils.FixedToFloat(ran.Range(100, 300));
                            flag = !flag;
                            flag = true;
                            if(flag)
                            {
                                var cmpFlag = !(bool)agent.agent.isLeft;
                                var foundTroop = MyUtils.FindFirstTroopInRangeOutRange(cmpFlag, agent.agent, customParam[7], agent, 0.8f);
                                // Selection order is a troop from FindFirstTroopInRangeOutRange,
                                // otherwise a random point in the min/max box. When only
                                // FindFirstTroopInRange finds a troop, targetPosition is kept and
                                // the next retry comes sooner.
                                if (foundTroop == null)
                                {
                                    var foundTroop2 = MyUtils.FindFirstTroopInRange(cmpFlag, agent.agent, customParam[7]);
                                    if(foundTroop2 == null)
                                    {
                                        var targetX = MyUtils.FixedToFloat(ran.Range(MyUtils.FloatToFixed(minX), MyUtils.FloatToFixed(maxX)));
                                        var targetY = MyUtils.FixedToFloat(ran.Range(MyUtils.FloatToFixed(minY), MyUtils.FloatToFixed(maxY)));
                                        targetPosition = new Vector3(targetX, targetY, agent.z);
                                    }
                                    else
                                    {
                                        // has troop in range
                                        // priority attack rage target check more frequency
                                        timer = MyUtils.FixedToFloat(ran.Range(50, 100));
                                    }
                                }
                                else
                                {
                                    // found slow speed target
                                    var troop = foundTroop;
                                    targetPosition = new Vector3(troop._x, troop._y, agent.z);
                                }
                            }
                            else
                            {
                                var targetX = MyUtils.FixedToFloat(ran.Range(MyUtils.FloatToFixed(minX), MyUtils.FloatToFixed(maxX)));
                                targetPosition = new Vector3(targetX, agent._y, agent.z);
                            }
                            priority_target = false;
                        }
                        else if (!priority_target)
                        {
                            var cmpFlag = !(bool)agent.agent.isLeft;
                            // Between retargets, a troop found ahead by FindFrontTroop becomes the
                            // target and is steered toward at the faster rate.
                            var foundTroop = MyUtils.FindFrontTroop(cmpFlag, agent, direction, 2);
                            if(foundTroop != null)
                            {
                                targetPosition = new Vector3(foundTroop._x, foundTroop._y, agent.z);
                                priority_target = true;
                            }
                        }
                    }
                    var vec = new Vector3(targetPosition.x - agent._x, targetPosition.y - agent._y, 0);
                    // vec_diff is vec minus a part parallel to direction, then normalized, so the
                    // normal turn adds a sideways pull toward the target on top of the pull along
                    // vec.
                    var vec_dot = (Vector3.Dot(direction, vec) / vec.magnitude) * direction;
                    var vec_diff = vec - vec_dot;
                    vec_diff.Normalize();
                    // Priority targets pull with weight 15 per second; other targets pull with 3
                    // along vec plus 3 for the sideways part, and direction is renormalized
                    // afterwards.
                    if(priority_target)
                    {
                        direction = direction + vec * deltaTime * 15f;
                    }
                    else
                    {
                        direction = direction + vec * deltaTime * 3f + vec_diff * deltaTime * 3f;
                    }
                    direction.Normalize();
                }
                break;
            default:
                break;
        }

        // This is the step length for the frame; the Distance branch below subtracts the same
        // value.
        var distance = deltaTime * speed;
        var tmpVec = Vector3.zero;
        // A Parabola is not moved here; it only counts down the duration set in _initPath and ends
        // when that goes below 0.
        if (type == Type.Parabola)
        {
            timer -= deltaTime;
            if(timer < 0)
            {
                timer = 0;
                endFlag = true;
            }
        }
        else if(speed != 0)
        {
            // about bullet speed stable
            tmpVec = direction * distance;
            agent.x = _last_frame_pos.x + tmpVec.x;
            agent.y = _last_frame_pos.y + tmpVec.y;
            agent.z = _last_frame_pos.z + tmpVec.z;
            _last_frame_pos = new Vector3(agent._x, agent._y, agent.z);
        }

        switch(condition)
        {
            case EndCondition.Immediately:
                endFlag = true;
                break;
            case EndCondition.Distance:
                // For example, totalDistance 2, speed 4 and deltaTime 0.125 move 0.5 per frame, so
                // the path ends on the fourth frame.
                this.distance -= distance;
                if (this.distance <= 0)
                {
                    endFlag = true;
                }
                break;
            case EndCondition.Time:
                timer -= deltaTime;
                // The test is strict, so totalTime 0.5 with deltaTime 0.125 reaches 0 after four
                // frames and ends on the fifth.
                if (timer < 0)
                {
                    timer = 0;
                    endFlag = true;
                }
                break;
            case EndCondition.Target:
            case EndCondition.TargetExtend:
                // A missing or dead target ends a Target path at once. TargetExtend instead keeps
                // flying to x 15 or -15 along its current line and sets the next step's path
                // totalTime to 0.01.
                if (target == null || target.isAlive == false)
                {
                    if (condition == EndCondition.Target)
                    {
                        endFlag = true;
                    }
                    else
                    {
                        var tx = 0f;
                        condition = EndCondition.Point;
                        targetPosition = new Vector3(agent._x, agent._y, agent.z);
                        if (direction.x > 0)
                        {
                            tx = 15 - targetPosition.x;
                        }
                        else
                        {
                            tx = -15 - targetPosition.x;
                        }

                        // For example, an agent at (5, 1) with direction (0.8, 0.6) gives tx 10
                        // and time 12.5, which yields a Point at (15, 8.5).
                        var time = (tx / direction.x);
                        targetPosition.x += tx;
                        targetPosition.y += time * direction.y;
                        var nextStep = agent.GetStepInNext(1);
                        if(nextStep != null && nextStep.path != null)
                        {
                            nextStep.path.totalTime = 0.01f;
                        }
                    }
                }
                else
                {
                    if (type == Type.Line)
                    {
                        // A Line path ends when the agent passes the target's x plus offset in its
                        // direction of travel.
                        if (((direction.x < 0 && agent._x < target._x + targetOffset.x) || (direction.x > 0 && agent._x > target._x + targetOffset.x)))
                        {
                            bool push_to_ending = true;
                            if (condition == AttackPath.EndCondition.TargetExtend)
                            {
                                // An invincible target is flown past instead, to a Point at the
                                // negated x of the attack's agent troop, extrapolated along
                                // direction as in the dead-target case.
                                if (target.invincible)
                                {
                                    condition = EndCondition.Point;
                                    targetPosition = new Vector3(agent._x, agent._y, agent.z);
                                    var tx = 0f;
                                    tx = -agent.agent._x - targetPosition.x;
                                    var time = (tx / direction.x);
                                    targetPosition.x += tx;
                                    targetPosition.y += time * direction.y;
                                    push_to_ending = false;
                                }
                            }
                            if(push_to_ending)
                            {
                                // The overshoot is undone along this frame's step; for example,
                                // tmpVec.x 0.5 and an overshoot of 0.2 give subTime 0.4, which
                                // moves the agent back by 0.4 of the step.
                                var distanceX = Mathf.Abs(agent._x - target._x - targetOffset.x);
                                var subTime = distanceX / Mathf.Abs(tmpVec.x);
                                var subVec = (Vector2)(-tmpVec * subTime);
                                agent.x = agent._x + subVec.x;
                                agent.y = agent._y + subVec.y;
                                endFlag = true;
                            }
                        }
                    }
                }

                // Frame sync fix
                if(DFE.FRAME_SYNC_ENABLE && !endFlag)
                {
                    // The gap between Unity's frame time and the deltaTime passed in is added as
                    // extra travel along direction, only for target-following paths that have not
                    // ended.
                    var timeError = UnityEngine.Time.deltaTime - deltaTime;
                    var distanceFix = timeError * speed;
                    tmpVec = direction * distanceFix;
                    agent.x = agent._x + tmpVec.x;
                    agent.y = agent._y + tmpVec.y;
                    agent.z += tmpVec.z;
                }

                break;
            case EndCondition.Point:
                var dir = new Vector3(targetPosition.x - agent._x, targetPosition.y - agent._y, targetPosition.z - agent.z);
                // A non-positive dot product means the agent has reached or passed the point, so
                // it is snapped onto the point.
                if (Vector3.Dot(direction, dir) <= 0)
                {
                    agent.x = targetPosition.x;
                    agent.y = targetPosition.y;
                    agent.z = targetPosition.z;
                    endFlag = true;
                }
                break;
            case EndCondition.Custom:
                // Custom does not end the path here; it only clears dragonFirstPos once the first
                // point is reached or passed.
                if(dragonFirstPos)
                {
                    var dir2 = new Vector3(targetPosition.x - agent._x, targetPosition.y - agent._y, targetPosition.z - agent.z);
                    if (Vector3.Dot(direction, dir2) <= 0)
                    {
                        dragonFirstPos = false;
                    }
                }
                break;
        }
        return endFlag;
    }

    /// <summary>
    /// Pops a pooled path or creates a new one; the public overloads then initialise it through
    /// _initPath.
    /// </summary>
    private static AttackPath Obtain()
    {
        AttackPath path = null;
        if (_pool.Count == 0)
        {
            path = new AttackPath();
        }
        else
        {
            path = _pool.Pop();
        }
        return path;
    }

    public static AttackPath Obtain(AttackPath.Type type, Troop target, Vector2 direction, float speed, AttackPath.EndCondition condition, params float[] conParam)
    {
        AttackPath path = Obtain();
        path._initPath(type, target, direction, Vector2.zero, speed, condition, conParam);
        return path;
    }

    /// <summary>
    /// Both targetPos overloads pass a zero direction and rely on Begin to compute it from the
    /// agent's position; a Vector2 target gets z 0.
    /// </summary>
    public static AttackPath Obtain(AttackPath.Type type, Vector2 targetPos, float speed)
    {
        AttackPath path = Obtain();
        path._initPath(type, null, Vector2.zero, targetPos, speed, EndCondition.Point, new float[0]);
        return path;
    }

    public static AttackPath Obtain(AttackPath.Type type, Vector3 targetPos, float speed)
    {
        AttackPath path = Obtain();
        path._initPath(type, null, Vector2.zero, targetPos, speed, EndCondition.Point, new float[0]);
        return path;
    }

    /// <summary>
    /// Clears the custom parameters and any SetEnterPos position before the path returns to the
    /// pool.
    /// </summary>
    public void Release()
    {
        this.customParam = null;
        this.hasEnterPos = false;
        _pool.Push(this);
    }

    /// <summary>
    /// Position after the last movement step; Begin sets it and Update advances it.
    /// </summary>
    Vector3 _last_frame_pos = Vector3.zero;
}
