/*
 * Animates a wandering map creature as a timed state machine. Start runs loadLogic, which picks
 * the per-ObjType weights, duration ranges, speed range and wander radius and then enters IDLE.
 * Each SetState plays the matching clip and starts a countdown, and Update lowers that countdown
 * every frame and calls the current state's handler. When the countdown runs out, the handler
 * rolls a weighted next state through RollState and calls SetState again. Move states interpolate
 * the position from startPos to endPos, and MapObj.LateUpdate then recomputes z from the new y.
 */
using UnityEngine;

public class AliveMapObj : MapObj
{
    public ObjType objType;
    /// <summary>
    /// Candidate destinations for MOVE_TO_TARGET; the nearest one in the x/y plane is chosen, and
    /// an empty array turns that state into a plain MOVE.
    /// </summary>
    public Transform[] targets;

    private tk2dSpriteAnimator anim;

    private enum State
    {
        NOT_INIT = -1,

        IDLE = 0,
        IDLE_2,
        IDLE_STATIC,
        MOVE,
        MOVE_TO_TARGET,

        TOTAL_NUM
    }

    public enum ObjType
    {
        HuDie = 0,
        LinYang = 1,
        MiFeng = 2,
        TuZi = 3,
        XieZi = 4,
        Cao01 = 5
    }

    /// <summary>
    /// Relative weight of each state, indexed by the State value (IDLE=0 to MOVE_TO_TARGET=4); a
    /// weight of 0 keeps RollState from picking that state, and the IDLE_STATIC entry also decides
    /// whether arriving on a target leads to resting there.
    /// </summary>
    private float[] state_pct;
    /// <summary>
    /// Per-state minimum and maximum duration in seconds, indexed like state_pct.
    /// </summary>
    private Vector2[] time_range;
    /// <summary>
    /// Minimum and maximum speed in units per second; the maximum also sets how far away a target
    /// may be and still be reached in one move.
    /// </summary>
    private Vector2 speed_range;
    /// <summary>
    /// Half-width of the square around original_pos from which MOVE samples a heading.
    /// </summary>
    private float range;
    /// <summary>
    /// Spawn x/y, captured once in loadLogic, so each MOVE heads toward a point near the spawn and
    /// the object is pulled back instead of drifting away.
    /// </summary>
    private Vector2 original_pos;

    private string anim_profix;

    private State curState;
    /// <summary>
    /// Seconds left in the current state; it can go negative on the frame it expires.
    /// </summary>
    private float timer;
    /// <summary>
    /// Full length of the current state, used as the divisor for the move interpolation.
    /// </summary>
    private float totalTime;
    private Vector2 startPos;
    private Vector2 endPos;

    /// <summary>
    /// Small y shift applied when MOVE_TO_TARGET snaps onto a target; it stays well inside the 0.02
    /// arrival tolerance checked in updateMove.
    /// </summary>
    private float targetPosOffsetY;

    void Awake()
    {
        anim = GetComponent<tk2dSpriteAnimator>();
    }

    /// <summary>
    /// Only the sign of the assigned value matters: negative flips the sprite horizontally, zero or
    /// positive restores unit scale; the getter returns the raw x scale.
    /// </summary>
    float faceDirection
    {
        get { return anim.Sprite.scale.x; }
        set
        {
            if (value < 0)
            {
                anim.Sprite.scale = new Vector3(-1, 1, 1);
            }
            else
            {
                anim.Sprite.scale = Vector3.one;
            }
        }
    }

    protected override void Start()
    {
        base.Start();

        loadLogic();
    }

    void loadLogic()
    {
        original_pos = new Vector2(transform.position.x, transform.position.y);
        targetPosOffsetY = 0.001f;
        //第一篇，默认参数

        //躲待机、站立、躲摆头
        if (objType == ObjType.HuDie)
        {
            anim_profix = "hudie";
            state_pct = new float[] { 2, 0, 4, 10, 10 };
            time_range = new Vector2[] { new Vector2(0.3f, 0.7f), new Vector2(0, 0), new Vector2(0.5f, 1.5f), new Vector2(0.5f, 0.9f), new Vector2(0.5f, 0.9f) };
            speed_range = new Vector2(0.1f, 0.2f);
            targetPosOffsetY = -0.001f;
            range = 1.6f;
        }
        //山羊待机、非待机、移动
        else if (objType == ObjType.LinYang)
        {
            anim_profix = "linyang";
            state_pct = new float[] { 2, 0, 0, 2, 0 };
            time_range = new Vector2[] { new Vector2(1.0f, 5.0f), new Vector2(0, 0), new Vector2(0, 0), new Vector2(1.0f, 2.0f), new Vector2(0, 0) };
            speed_range = new Vector2(0.6f, 0.7f);
            range = 2.5f;
        }
        //蜜蜂待机、非待机、移动
        else if (objType == ObjType.MiFeng)
        {
            anim_profix = "mifeng";
            state_pct = new float[] { 2, 0, 0, 2, 0 };
            time_range = new Vector2[] { new Vector2(0.3f, 0.7f), new Vector2(0, 0), new Vector2(0, 0), new Vector2(0.5f, 0.9f), new Vector2(0, 0) };
            speed_range = new Vector2(0.2f, 0.3f);
            range = 1.0f;
        }
        //兔子待机、非待机、立刻A、移动
        else if (objType == ObjType.TuZi)
        {
            anim_profix = "tuzi";
            state_pct = new float[] { 2, 2, 0, 8, 2 };
            time_range = new Vector2[] { new Vector2(1.0f, 2.0f), new Vector2(2.0f, 3.0f), new Vector2(0, 0), new Vector2(0.6f, 1.2f), new Vector2(0.8f, 1.4f) };
            speed_range = new Vector2(0.4f, 0.5f);
            range = 1.8f;
        }
        //蝎子待机、非待机、立刻A、移动
        else if (objType == ObjType.XieZi)
        {
            anim_profix = "xiezi";
            state_pct = new float[] { 2, 0, 0, 2, 0 };
            time_range = new Vector2[] { new Vector2(0.7f, 1.2f), new Vector2(0, 0), new Vector2(0, 0), new Vector2(0.5f, 0.7f), new Vector2(0, 0) };
            speed_range = new Vector2(0.18f, 0.2f);
            range = 1.0f;
        }
        else if (objType == ObjType.Cao01)
        {
            anim_profix = "cao_01";
            state_pct = new float[] { 2, 2, 0, 0, 0 };
            time_range = new Vector2[] { new Vector2(1.0f, 4.0f), new Vector2(3.0f, 6.0f), new Vector2(0, 0), new Vector2(0, 0), new Vector2(0, 0) };
            speed_range = new Vector2(0.18f, 0.2f);
            range = 1.0f;
        }

        SetState(State.IDLE);
        
    }


    void SetState(State state)
    {
        // With no targets, a move-to-target request becomes a random move.
        if (state == State.MOVE_TO_TARGET && targets.Length <= 0)
        {
            state = State.MOVE;
        }
        curState = state;
        int stateIndex = (int)state;
        Vector2 timeRange = time_range[stateIndex];
        // Drawn for every state; for floats both ends of the range are inclusive.
        float keepTime = Random.Range(timeRange.x, timeRange.y);
        switch (state)
        {
            
            //待机
            case State.IDLE:
                anim.Play(string.Format("{0}_stand", anim_profix));
                totalTime = timer = keepTime;
                break;
            //非待机，即第二个站立动作，用于鹿啊站立、蜜蜂悬空等
            case State.IDLE_2:
                anim.Play(string.Format("{0}_stand_2", anim_profix));
                totalTime = timer = keepTime;
                break;
            //待机-静止，如躲在盒子后不动，军队、tuzi到目标点了会发生
            case State.IDLE_STATIC:
                anim.Play(string.Format("{0}_static", anim_profix));
                totalTime = timer = keepTime;
                break;
            //移动
            case State.MOVE:
                {
                    anim.Play(string.Format("{0}_walk", anim_profix));
                    // Only the direction to this random point is used, since the step length is
                    // speed × keepTime, so the object may stop short of it or pass it. For
                    // example, LinYang at speed 0.65 for 1.5 s moves 0.975 units toward it. If the
                    // point equals the current position, normalized yields a zero vector and the
                    // object stays put.
                    float randomX = Random.Range(original_pos.x - range, original_pos.x + range);
                    float randomY = Random.Range(original_pos.y - range, original_pos.y + range);
                    startPos = new Vector2(transform.position.x, transform.position.y);
                    Vector2 targetPos = new Vector2(randomX, randomY);
                    Vector2 direction = (targetPos - startPos).normalized;
                    float speed = Random.Range(speed_range.x, speed_range.y);
                    endPos = direction * speed * keepTime + startPos;
                    totalTime = timer = keepTime;
                }
                break;
            //移动到目标点，就是最近隐藏点，建筑等等
            case State.MOVE_TO_TARGET:
                {
                    anim.Play(string.Format("{0}_walk", anim_profix));
                    //算最近目标
                    Transform nearestTarget = null;
                    float distance = float.MaxValue;
                    for (int i = 0; i < targets.Length; i++)
                    {
                        Transform curTarget = targets[i];
                        Vector2 curDistVec = new Vector2(curTarget.position.x - transform.position.x, curTarget.position.y - transform.position.y);
                        float tmp = curDistVec.magnitude;
                        if (tmp < distance)
                        {
                            nearestTarget = curTarget;
                            distance = tmp;
                        }
                    }
                    //进行确定目标逻辑
                    float keepDistMax = timeRange.y * speed_range.y;
                    startPos = new Vector2(transform.position.x, transform.position.y);
                    // In reach: snap onto the target at top speed, so a target 0.5 away takes 0.5
                    // / 0.5 = 1.0 s. Otherwise step only part of the way toward it and leave
                    // arrival to a later move.
                    if (distance <= keepDistMax)
                    {
                        endPos = new Vector2(nearestTarget.transform.position.x, nearestTarget.transform.position.y + targetPosOffsetY);
                        totalTime = (endPos - startPos).magnitude / speed_range.y;
                    }
                    else
                    {
                        float speed = Random.Range(speed_range.x, speed_range.y);
                        Vector2 direction = new Vector2(nearestTarget.position.x - transform.position.x, nearestTarget.position.y - transform.position.y).normalized;
                        endPos = direction * speed * keepTime + startPos;
                        totalTime = keepTime;
                    }
                    timer = totalTime;
                }
                break;
        }
        //设置朝向
        if (curState == State.MOVE || curState == State.MOVE_TO_TARGET)
        {
            // Moving left keeps unit scale and moving right flips the sprite; a purely vertical
            // move counts as right.
            faceDirection = endPos.x < startPos.x ? 1 : -1;
        }
    }


    void Update()
    {
        // Decremented before dispatch, so the handler sees the expiry on the same frame the
        // countdown crosses zero.
        timer -= Time.deltaTime;

        switch (curState)
        {
            case State.IDLE:
                updateIdle();
                break;
            case State.IDLE_2:
                updateIdle2();
                break;
            case State.IDLE_STATIC:
                updateIdleStatic();
                break;
            case State.MOVE:
            case State.MOVE_TO_TARGET:
                updateMove();
                break;
        }
    }

    void updateIdle()
    {
        if (timer <= 0)
        {
            SetState(RollState(State.IDLE_2, State.MOVE, State.MOVE_TO_TARGET));
        }
    }

    void updateIdle2()
    {
        if (timer <= 0)
        {
            SetState(RollState(State.IDLE, State.MOVE, State.MOVE_TO_TARGET));
        }
    }

    void updateIdleStatic()
    {
        if (timer <= 0)
        {
            // An object resting on a target leaves toward an idle state or a random move, never
            // straight to another target.
            SetState(RollState(State.IDLE, State.IDLE_2, State.MOVE));
        }
    }

    void updateMove()
    {
        // The interpolation factor runs from 1 down to 0, carrying the object from startPos to
        // endPos; Lerp clamps it, so a negative timer lands exactly on endPos. For example,
        // totalTime 2 and timer 0.5 give 0.25, which is three quarters of the way. Assigning a
        // Vector2 sets z to 0 until MapObj.LateUpdate recomputes it.
        Vector2 curPos = Vector2.Lerp(endPos, startPos, timer / totalTime);
        transform.position = curPos;
        if (timer <= 0)
        {
            //特殊pct处理，目标静止点相定义类型无须再随机
            bool inTarget = false;
            // Arrival counts only after MOVE_TO_TARGET, and only when some target lies within 0.02
            // on both x and y.
            if (curState == State.MOVE_TO_TARGET && targets != null && targets.Length > 0)
            {
                foreach (var t in targets)
                {
                    var xDiff = Mathf.Abs(t.position.x - curPos.x);
                    if (xDiff > 0.02f)
                    {
                        continue;
                    }

                    var yDiff = Mathf.Abs(t.position.y - curPos.y);
                    if (yDiff > 0.02f)
                    {
                        continue;
                    }

                    inTarget = true;
                    break;
                }
            }
            // Only types with a positive IDLE_STATIC weight (HuDie here) rest on a target; all
            // others fall through to the idle roll.
            if (inTarget && state_pct[(int)State.IDLE_STATIC] > 0)
            {
                SetState(State.IDLE_STATIC);
                return;
            }
            SetState(RollState(State.IDLE, State.IDLE_2));
        }
    }

    /// <summary>
    /// Picks one state from the pool with probability proportional to its state_pct weight. An
    /// empty pool gives IDLE, and a single entry is returned without checking its weight.
    /// </summary>
    State RollState(params State[] statePool)
    {
        if (statePool.Length == 0)
        {
            return State.IDLE;
        }
        if (statePool.Length == 1)
        {
            return statePool[0];
        }
        float factor = 0;
        foreach (var item in statePool)
        {
            factor += state_pct[(int)item];
        }
        // Example, TuZi leaving IDLE: the weights 2, 8 and 2 sum to 12; a roll of 5 passes IDLE_2
        // (5-2=3) and lands on MOVE (3-8<0), so the odds are 2/12, 8/12 and 2/12. Zero-weight
        // entries are skipped, which is why Cao01, whose move weights are 0, just alternates IDLE
        // and IDLE_2.
        float roll = Random.Range(0, factor);
        foreach (var item in statePool)
        {
            var pct = state_pct[(int)item];
            if (pct <= 0)
            {
                continue;
            }
            roll -= state_pct[(int)item];
            if (roll <= 0)
            {
                return item;
            }
        }
        // Reached when every weight in the pool is 0, since the roll is then 0 and nothing is
        // subtracted, so the first entry wins.
        return statePool[0];
    }
}
