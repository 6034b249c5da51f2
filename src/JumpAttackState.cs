/*
 * Runs a multi-hop leaping area attack. It finds the densest enemy cluster inside a square around
 * the caster's start, takes off, flies there in fixed-point steps and lands. It then hits a
 * circle, pushes those enemies away and searches again until the attack count runs out, then flies
 * back to its start. Invincibility and untargetability change only through change-aware wrappers.
 * The density grid and per-cell lists are static and shared by all instances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class JumpAttackState : StateBase
{
    private const int TOTAL_WIDTH = 64000;
    private const int TOTAL_HEIGHT = 32000;
    private const int HALF_WIDTH = 32000;
    private const int HALF_HEIGHT = 16000;

    private enum SubState
    {
        NotInit,
        SearchTarget,
        TakeOff,
        Air,
        Land,
        Attack,
        NoTarget,
    }

    private SubState state;
    private Troop selfTroop;
    private Rect detectionRange;
    private int attackTimes;
    /// <summary>
    /// Holds the starting attack count, so Update can tell a failed first search from a failed
    /// later one.
    /// </summary>
    private int times;
    private float damage;
    private float atkRange;
    private int atkRangeFixed;    // 定点局攻击范围
    private int speedFixed;       // 定点局移动速度

    private Troop targetTroop;
    private Vector2 targetPos;  // 上一次检索时的位置
    private Vector2 originalPos;
    private bool hasTarget;
    private AnimObj shadow;
    ParticleVector lightningParticle;

    private float animTime;
    public JumpAttackState()
    {
    }

    private bool _untargetable;
    /// <summary>
    /// UntargetableIn or UntargetableOut is called only when the value really changes, so repeated
    /// sets from several phases never stack; the invincible wrapper below works the same way.
    /// </summary>
    private bool untargetable
    {
        get
        {
            return _untargetable;
        }
        set
        {
            if (_untargetable != value)
            {
                if (value)
                {
                    selfTroop.UntargetableIn();
                }
                else
                {
                    selfTroop.UntargetableOut();
                }
                _untargetable = value;
            }
        }
    }

    private bool _invincible;
    private bool invincible
    {
        get
        {
            return _invincible;
        }
        set
        {
            if (_invincible != value)
            {
                if (value)
                {
                    selfTroop.InvincibleIn();
                }
                else
                {
                    selfTroop.InvincibleOut();
                }
                _invincible = value;
            }
        }
    }

    public void Init(Troop self, ActiveSkillInfo info, int skillLV)
    {
        _priority = 10;
        _isOver = false;

        selfTroop = self;
        _untargetable = false;
        _invincible = false;
        state = SubState.NotInit;
        // Stored in fixed coordinates; the caster jumps back here after its last hit.
        originalPos = new Vector2(self._fixedX, self._fixedY);

        float searchRange = info.range;
        searchRange = info.range + info.area;

        // The square is centred on the start position with half side range + area; for example,
        // range 3 and area 1 at (0,0) give Rect(-4,-4,8,8). It is fixed at Init and does not
        // follow the caster.
        detectionRange = new Rect(self._x - searchRange, self._y - searchRange, searchRange * 2, searchRange * 2);

        // skillLV counts from 1 and must index into evo_real_param.
        attackTimes = (int)info.evo_real_param[skillLV - 1];
        times = attackTimes;
        targetPos = Vector2.zero;
        hasTarget = false;

        damage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(info.damage, info.damage_add, skillLV));
        atkRange = info.area;
        atkRangeFixed = MyUtils.FloatToFixed(info.area);
        speedFixed = MyUtils.FloatToFixed(info.speed);
    }

    /// <summary>
    /// Because Init left the phase at NotInit, SetSubState(SearchTarget) runs the first search
    /// immediately. The shadow is created afterwards and stays hidden until the Air phase.
    /// </summary>
    public override void Enter()
    {
        invincible = true;
        untargetable = true;
        SetSubState(SubState.SearchTarget);

        var color = selfTroop.isLeft ? "red" : "blue";
        shadow = AnimObj.Init("Shadow", color, 0, 0, 0, 0);
        shadow.gameObject.SetActive(false);
        shadow.scale = 2f;
        shadow.faceDirection = 1;
        shadow.isGround = true;
    }

    public override void Leave()
    {
        if (selfTroop != null)
        {
            selfTroop.isOver = false;
        }

        if (shadow != null)
        {
            GameObjectPool.Recycle(shadow.gameObject);
            shadow = null;
        }

        if (lightningParticle != null)
        {
            lightningParticle.Stop();
            UnityEngine.Object.DestroyImmediate(lightningParticle.gameObject);
            lightningParticle = null;
        }

        // Dropping protections through the wrappers means Leave undoes only what this state
        // actually switched on.
        invincible = false;
        untargetable = false;
        GameCamera.instance.SkillUnlockCamera((int)selfTroop.playerID);
    }

    protected override void Reset()
    {
        base.Reset();
        selfTroop = null;
        targetTroop = null;
    }

    private void SetSubState(SubState newState)
    {
        if (state == newState)
        {
            return;
        }
        // Leaving Air is the only transition with cleanup: it shows again the halo that was hidden
        // on entering Air.
        switch (state)
        {
            case SubState.Air:
                selfTroop.ShowHalo();
                break;
            default:
                break;
        }

        state = newState;
        switch (state)
        {
            case SubState.TakeOff:
                untargetable = true;
                selfTroop.play("takeOff");
                // Clip length in seconds is frame count over fps; for example, 12 frames at 24 fps
                // give 0.5 s. Update counts animTime down from this value.
                animTime = selfTroop.anim.CurrentClip.frames.Length / (float)selfTroop.anim.ClipFps;
                SoundManager.PlaySFX("Sounds/sfx/skill_1010_effect_1");
                break;
            case SubState.Air:
                selfTroop.HideHalo();
                shadow.gameObject.SetActive(true);
                _jumpStartPos = new Vector2(selfTroop.transform.position.x, selfTroop.transform.position.y);

                var jumpXLength = (targetPos - _jumpStartPos).magnitude;

                _shadowTimer = 0f;

                selfTroop.play("air");
                selfTroop.isOver = true;
                // _shadowBaseZ starts at -10 and rises by 0.1 for each ghost spawned in
                // _updateJump.
                _shadowBaseZ = -10f;
                break;
            case SubState.Land:
                shadow.gameObject.SetActive(false);
                // With the target cleared here, a return jump that found no troop steers by
                // targetPos alone.
                targetTroop = null;
                untargetable = false;
                selfTroop.play("land");
                animTime = selfTroop.anim.CurrentClip.frames.Length / (float)selfTroop.anim.ClipFps;
                selfTroop.isOver = false;
                break;
            case SubState.Attack:
                // The count drops as each attack starts, so after the last one the next
                // SearchTarget skips the search and the caster heads home.
                attackTimes--;
                _attackTimer = 0.65f;
                selfTroop.play("skill");
                animTime = selfTroop.anim.CurrentClip.frames.Length / (float)selfTroop.anim.ClipFps;
                break;
            case SubState.SearchTarget:
                hasTarget = false;
                // With no attacks left, hasTarget stays false, and Update chooses between NoTarget
                // and the return jump.
                if (attackTimes > 0)
                {
                    var t = selfTroop.isLeft ? DFE.instance.teamB : DFE.instance.teamA;
                    _findTargetPos(t);
                }
                break;
            case SubState.NoTarget:
                selfTroop.play("noTarget");
                animTime = selfTroop.anim.CurrentClip.frames.Length / (float)selfTroop.anim.ClipFps;
                break;
            default:
                break;
        }
    }
    private bool isAnimOver
    {
        get
        {
            return animTime <= 0f;
        }
    }

    public override void Update(float deltaTime)
    {
        // A target's death can redirect the jump only while taking off or flying.
        if (state == SubState.Air || state == SubState.TakeOff)
        {
            RecheckTarget();
        }
        switch (state)
        {
            case SubState.TakeOff:
                animTime -= deltaTime;
                if (isAnimOver)
                {
                    SetSubState(SubState.Air);
                }
                break;
            case SubState.Air:
                _updateJump(deltaTime);
                break;
            case SubState.Land:
                animTime -= deltaTime;
                if (isAnimOver)
                {
                    // Landing with no target happens only after the return jump; it ends the state
                    // and resets facing by side.
                    if (hasTarget)
                    {
                        SetSubState(SubState.Attack);
                    }
                    else
                    {
                        selfTroop.faceDirection = selfTroop.isLeft ? -1 : 1;
                        _isOver = true;
                    }
                }
                break;
            case SubState.Attack:
                animTime -= deltaTime;
                _updateAttack(deltaTime);
                break;
            case SubState.NoTarget:
                animTime -= deltaTime;
                if (isAnimOver)
                {
                    // NoTarget ends the state without any jump and switches both protections off
                    // first.
                    untargetable = false;
                    invincible = false;
                    _isOver = true;
                }
                break;
            case SubState.SearchTarget:
                if (hasTarget)
                {
                    SetSubState(SubState.TakeOff);
                }
                else if (times == attackTimes)  // 第一次搜索不到就直接播 待机
                {
                    SetSubState(SubState.NoTarget);
                }
                else
                {
                    // A later failed search sends the caster back to originalPos with hasTarget
                    // false, so that landing ends the state instead of attacking.
                    targetPos = originalPos;
                    SetSubState(SubState.TakeOff);
                    if (lightningParticle != null)
                    {
                        AutoDestroy ad = lightningParticle.gameObject.AddComponent<AutoDestroy>();
                        ad.destroyTime = 2f;
                    }
                }
                break;
            default:
                break;
        }

        // Runs every frame in every phase, keeping the camera on the caster until Leave unlocks
        // it.
        GameCamera.instance.SkillLookAt((int)selfTroop.playerID, selfTroop.transform.localPosition, 0.2f);
    }

    // 丢了目标重新读条
    private void RecheckTarget()
    {
        if (!hasTarget)
        {
            return;
        }
        if (targetTroop == null)
        {
            return;
        }
        if (!targetTroop.isAlive)
        {
            var t = selfTroop.isLeft ? DFE.instance.teamB : DFE.instance.teamA;
            _findTargetPos(t);
            // When no live enemy remains, hasTarget is forced true with no troop, so the jump
            // finishes at the last targetPos and the attack still plays there.
            if (!hasTarget)
            {
                targetTroop = null;
                targetPos = new Vector2(targetPos.x, targetPos.y); // 在原地攻击
                hasTarget = true;
            }
        }
    }

    /// <summary>
    /// These statics hold the range the grid was built for, its size in cells, and a byte count per
    /// cell.
    /// </summary>
    private static int s_lastRange = 0;
    private static int s_numInX = 0;
    private static int s_numInY = 0;
    private static byte[] s_counts = null;

    private static Dictionary<int, List<Troop>> s_troopDic = new Dictionary<int, List<Troop>>();

    // 查找目标最密集点
    private void _findTargetPos(List<Troop> pool)
    {

        if (pool == null)
        {
            return;
        }
        // Cell size is half the attack range; for example, atkRangeFixed 4000 gives 2000-unit
        // cells and a 32 by 16 grid of 512 counters. The grid is reused until a different range is
        // seen.
        int xy = s_lastRange / 2;

        // 判断范围宏格子要重建 保证至少分辨率为2
        if (s_lastRange != atkRangeFixed)
        {
            xy = atkRangeFixed / 2;
            s_numInX = TOTAL_WIDTH / xy;
            s_numInY = TOTAL_HEIGHT / xy;
            s_counts = new byte[s_numInX * s_numInY];
            s_lastRange = atkRangeFixed;
        }

        // Counts are zeroed on every search, but the array is reallocated only when the range
        // changes.
        Array.Clear(s_counts, 0, s_counts.Length);
        int minX = int.MaxValue;
        int maxX = int.MinValue;
        int minY = int.MaxValue;
        int maxY = int.MinValue;
        // 统计每个区域内的目标数量
        foreach (var v in pool)
        {
            if (v.isBoss || !v.isAlive || v.untargetable)
            {
                continue;
            }
            // 只挑选视野内的目标（跟boss战一样）
            if (!detectionRange.Contains(new Vector2(v._x, v._y)))
            {
                continue;
            }
            // Fixed coordinates are shifted by the half sizes before bucketing. For example, with
            // 2000-unit cells a troop at (-1000, 5000) falls in column 15 and row 10, giving key
            // 10*32+15 = 335.
            int posX = (v._fixedX + HALF_WIDTH) / xy;
            int posY = (v._fixedY + HALF_HEIGHT) / xy;
            int key = posY * s_numInX + posX;
            var list = _getPosList(key);
            s_counts[key]++;
            list.Add(v);
            minX = posX < minX ? posX : minX;
            maxX = posX > maxX ? posX : maxX;
            minY = posY < minY ? posY : minY;
            maxY = posY > maxY ? posY : maxY;
        }
        // With no candidate at all, the search returns with hasTarget still false and targetTroop
        // unchanged.
        if (minX == int.MaxValue)
        {
            return;
        }

        // 寻找最大的区域
        int maxKey = 0;
        int maxCount = 0;
        for (int x = minX; x <= maxX; ++x)
        {
            for (int y = minY; y <= maxY; ++y)
            {
                int key = y * s_numInX + x;
                if (s_counts[key] == 0)
                {
                    continue;
                }
                int count = 0;
                // Weighted plus-shaped sum: the centre cell counts double and its four neighbours
                // count once each. Neighbours outside the grid count as zero.
                count = _countAt(x - 1, y) + s_counts[key] * 2 + _countAt(x + 1, y) + _countAt(x, y + 1) + _countAt(x, y - 1);
                // The strict comparison keeps the first best cell, in column-then-row order, on
                // ties. Any occupied cell scores at least 2, so maxKey always names an occupied
                // cell.
                if (count > maxCount)
                {
                    maxKey = key;
                    maxCount = count;
                }
            }
        }

        //获取这九个格子的坐标
        int[] arrCheck = new int[9]
        {
            maxKey - 1,maxKey,maxKey+1,
            maxKey + s_numInX - 1,maxKey + s_numInX,maxKey + s_numInX + 1,
            maxKey - s_numInX - 1,maxKey - s_numInX,maxKey - s_numInX + 1
        };
        //获取目标区域中的troop列表
        var maxList = _getPosList(maxKey);

        this.targetTroop = null;
        // Starting at int.MinValue guarantees the first troop of the best cell is taken, so a
        // target is always found once this point is reached.
        int maxCount2 = int.MinValue;
        int rangeTemp = atkRangeFixed * atkRangeFixed;
        //选择九宫格中心和周围目标最多的troop
        foreach (var troop in maxList)
        {
            int count = 0;
            // The nine keys are plain offsets from maxKey. A troop in them, the candidate itself
            // included, counts when its squared distance is within atkRangeFixed squared,
            // inclusive.
            foreach (var key in arrCheck)
            {
                var list = _getPosList(key);
                foreach (var v in list)
                {
                    int dx = v._fixedX - troop._fixedX;
                    int dy = v._fixedY - troop._fixedY;
                    int distance = dx * dx + dy * dy;
                    if (distance <= rangeTemp)
                    {
                        count++;
                    }
                }
            }

            if (count > maxCount2)
            {
                this.targetTroop = troop;
                maxCount2 = count;
            }
        }

        if (this.targetTroop != null)
        {
            hasTarget = true;
            this.targetPos = new Vector2(this.targetTroop._x, this.targetTroop._y);
        }

        // Lists are emptied but kept in the dictionary, ready for the next search.
        _clearPosDic();
    }

    private static int _countAt(int x, int y)
    {
        if (x < 0 || x >= s_numInX || y < 0 || y >= s_numInY)
        {
            return 0;
        }
        return s_counts[y * s_numInX + x];
    }

    private List<Troop> _getPosList(int key)
    {
        // A list is created on the first use of any key, so even neighbour keys the grid never
        // filled return a usable empty list.
        if (s_troopDic.ContainsKey(key))
        {
            return s_troopDic[key];
        }

        List<Troop> list = new List<Troop>();
        s_troopDic[key] = list;
        return list;
    }

    private void _clearPosDic()
    {
        foreach (KeyValuePair<int, List<Troop>> pair in s_troopDic)
        {
            pair.Value.Clear();
        }
    }

    private Vector2 _jumpStartPos;
    private float _shadowBaseZ;
    private float _shadowTimer;

    private const float SHADOW_INTERVAL = 0.18f;

    private void _updateJump(float deltaTime)
    {
        // While a troop is held, the jump homes on its current fixed position, so a moving target
        // is chased; otherwise it steers to targetPos.
        Vector2 targetRefPos = targetPos;
        if (targetTroop != null)
        {
            targetRefPos = new Vector2(targetTroop._fixedX, targetTroop._fixedY);
        }

        Vector2 selfPosRef = new Vector2(selfTroop._fixedX, selfTroop._fixedY);


        Vector2 direOfFly = new Vector2(targetRefPos.x, targetRefPos.y) - selfPosRef;  // 飞行方向
        // The step length is rounded up; for example, speedFixed 3000 at 0.016 s gives 48.
        int distanceOfFlyFixed = Mathf.CeilToInt(speedFixed * deltaTime);                // 飞行距离
        float distanceToTarget = direOfFly.magnitude;

        if (direOfFly.x > 0)
        {
            selfTroop.faceDirection = -1;
        }
        else
        {
            selfTroop.faceDirection = 1;
        }

        // Once the remaining distance is shorter than one step, the caster snaps onto the target
        // point and lands, so it never overshoots.
        if (distanceToTarget < distanceOfFlyFixed)
        {
            selfTroop.fixedX = (int)targetRefPos.x;
            selfTroop.fixedY = (int)targetRefPos.y;
            selfTroop.z = 0f;
            SetSubState(SubState.Land);
        }
        else
        {
            selfPosRef = selfPosRef + direOfFly.normalized * distanceOfFlyFixed;
            selfTroop.fixedX = Mathf.CeilToInt(selfPosRef.x);
            selfTroop.fixedY = Mathf.CeilToInt(selfPosRef.y);
            selfTroop.z = 0f;
        }

        selfTroop.SetPosition();

        _shadowTimer += deltaTime;
        // Subtracting the interval keeps the leftover time. At most one ghost spawns per frame,
        // and none on the landing frame, because the phase is already Land by then.
        if (_shadowTimer >= SHADOW_INTERVAL)
        {
            _shadowTimer -= SHADOW_INTERVAL;
            if (state == SubState.Air)
            {
                _shadowBaseZ += 0.1f;
                AnimObj ghostShadow = AnimObj.Init("Caesar", "air", selfTroop._x, selfTroop._y - _shadowBaseZ, selfTroop.z + _shadowBaseZ, 0.6f);
                ghostShadow.InitGhostShadow(1f, selfTroop.faceDirection, 0.6f, 1f);
                ghostShadow.isOver = true;
            }
        }

        if (this.shadow != null)
        {
            this.shadow.x = selfTroop._x;
            this.shadow.y = selfTroop._y;
            this.shadow.z = selfTroop.z;
        }
    }

    private float _attackTimer;

    private void _updateAttack(float deltaTime)
    {
        // _attackTimer counts down from 0.65 s. Each threshold fires on the frame the timer
        // crosses it, comparing last frame's value (timer + deltaTime) with the new one, so the
        // particle at 0.33 and the sound at 0.12 each play once.
        if (_attackTimer > 0f)
        {
            _attackTimer -= deltaTime;

            if (_attackTimer+deltaTime>0.33f&& _attackTimer < 0.33f)
            {
                GameObject light = GameObjectPool.Instantiate("Particles/roar_test_lv3", ((Component)DFE.instance).transform, selfTroop.transform.position);
                ParticleVector lighting = light.GetComponent<ParticleVector>();
                if (lighting != null)
                {
                    lighting.Play();
                }
            }

            if (_attackTimer + deltaTime > 0.12f && _attackTimer < 0.12f)
            {
                SoundManager.PlaySFX("Sounds/sfx/skill_1010_effect_2");
            }

            // The hit and shake happen when the timer reaches zero. The next search waits only on
            // the clip time, so the hit lands only if the skill clip lasts at least 0.65 s.
            if (_attackTimer <= 0f)
            {
                _doAttack();
                GameCamera.instance.InitShake(0.3f, new Vector3(0.02f,0.02f,0), 0.015f);
            }
        }

        if (isAnimOver)
        {
            SetSubState(SubState.SearchTarget);
        }
    }

    private void _doAttack()
    {
        // Builds one attack at the caster's position with a single step: a 0.3 s line path in the
        // caster's side direction plus a circular damage check of radius atkRange. When the step
        // finishes, _pushOthers runs.
        var atk = Attack.InitEmpty(String.Empty, selfTroop, damage, true);
        atk.z = selfTroop.z;
        atk.x = selfTroop._x;
        atk.y = selfTroop._y;

        var direction = selfTroop.isLeft ? Vector3.right : Vector3.left;

        var targetType = (DamageChecker.TargetType)(selfTroop.isLeft ? 2 + 1 : 1);
        var step = AttackStep.Obtain(String.Empty, ComponentTag.VFX);
        var time = 0.3f;
        step.path = AttackPath.Obtain(AttackPath.Type.Line, null, direction, 0, AttackPath.EndCondition.Time, time);
        step.checker = DamageChecker.Obtain(targetType, null, damage, false, DamageChecker.Type.CircleBlowUp, 0, atkRange, 0, time, 0);
        step.onFinishStep = _pushOthers;
        atk.attackStep.Add(step);
    }

    private void _pushOthers(Attack atk)
    {
        // Each enemy within atkRangeFixed, inclusive, is pushed straight away from the caster by a
        // distance that falls linearly with its distance. For example, one at half the radius gets
        // factor 0.5 and moves atkRange * 0.5 over 0.15 s.
        int rangeTemp = atkRangeFixed * atkRangeFixed;
        var list = selfTroop.isLeft ? DFE.instance.teamB : DFE.instance.teamA;
        foreach (var troop in list)
        {
            int dx = selfTroop._fixedX - troop._fixedX;
            int dy = selfTroop._fixedY - troop._fixedY;
            if (dx * dx + dy * dy <= rangeTemp)
            {
                Vector2 direction = new Vector2(troop._fixedX - selfTroop._fixedX, troop._fixedY - selfTroop._fixedY);
                float length = direction.magnitude;
                float factor = 1f - length / atkRangeFixed;
                var pushState = StateBase.Obtain(typeof(PushedState)) as PushedState;
                if (pushState == null)
                {
                    pushState = new PushedState();
                }
                // A troop exactly on the caster has no away direction, so it is pushed along the
                // caster's side direction with the full factor of 1.
                if (Mathf.Abs(length) < float.Epsilon)
                {
                    direction = selfTroop.isLeft ? Vector2.right : Vector2.left;
                }
                pushState.Init(troop, direction, atkRange * factor * 1f, 0.15f);
                troop.SwitchState(pushState);
            }
        }
    }
}
