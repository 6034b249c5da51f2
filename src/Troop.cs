/*
 * Runs one battle unit: it holds its combat stats, steps its behaviour, skills and add-on
 * components each tick, applies incoming damage and healing, and drives death, revival and visual
 * effects. Init must run before play; it resets leftover state, builds the per-unit random
 * generator and creates the behaviour on first use. Logic advances either through Unity's
 * FixedUpdate or, in frame-sync mode, through external FixedUpdate2 calls, while Update only
 * interpolates the drawn position between the last two logic positions. Temporary states in
 * otherState take over from the normal behaviour until they report isOver.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Ordered by troopId through IComparable, so sorted lists of troops go by ascending troop ID.
/// </summary>
public class Troop : Entity, IComparable<Troop> {

    public enum AttackType {
        Normal = 0,							//普攻
        RangeArea = 10,					//远程作用域
        BrokenLine = 11,
        IceBlast = 101, //冰箭
        StaticWss = 102, //静电
    }
    public enum DamageType {
        Normal = 0,
        Mana = 1,
        Skill = 2,
        Heal = 3
    }
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt netId = 0;					//网络传输ID
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt troopId = 0;					//兵种ID
    [HideInInspector]
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt playerID;                            //玩家ID
    [HideInInspector]
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt playerPosID = 0;				//玩家位置ID
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredString wss = null;				//攻击音效地址
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredString hwss = null;				//远程攻击音效地址
    public bool isBoss = false;				//是否是Boss
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat anti_attack = 0;			//减攻击力
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat fireRangeY;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt skillLv = 0;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt fireRangeYInt;
    public float range;				//范围
    public List<Troop> flagList;			//场上存在兵种的集合
    public List<Troop> targetList;			//候选目标的集合
    public int antiType = 0;
    public const float spacing = 0.19f;		//英雄最小间距
    public const float spacing2 = 0.0361f;	//英雄最小间距的平方
    public const int spacing_i = 189;		//英雄最小间距的定点数 0.19
    public const int spacing2_i = 36099;	//英雄最小间距平方的定点模拟
    /// <summary>
    /// Static, so every troop shares one crit factor.
    /// </summary>
    public static CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat criticalFactor = 1.75f;

    public tk2dSprite yingzi;				//影子精灵
    public StateBase otherState;			//除主状态外的其他状态
    [HideInInspector]
    public AttackType crtAttackType = AttackType.Normal;	// 当前攻击类型
    [HideInInspector]
    public DamageType crtDamageType = DamageType.Normal;	// 当前伤害类型

    /// <summary>
    /// Created on the first Init and kept across later Inits; released and nulled by
    /// destroyGameObject or replaced through SwitchBehaviour.
    /// </summary>
    private MainBehaviour behaviour;
    private EnetityInfo entityInfo;
    [NonSerialized]
    public string dieSFX;
    public RandomIns ran;
    /// <summary>
    /// Set to 0 by Init, so SinceLastDamaged equals Time.time until the first hit lands.
    /// </summary>
    float _lastDamagedTime = 0;

    /// <summary>
    /// Each speed is kept twice, as a float and as a fixed-point int, and the properties below keep
    /// each pair matched; the defaults pair 0.008 with 8 and 1.0 with 1000.
    /// </summary>
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat _moveSpeed = 0.008f;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat _weaponSpeed = 1.0f;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt _moveSpeedFixed = 8;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt _weaponSpeedFixed = 1000;

    public float moveSpeed {
        get { return _moveSpeed; }
        set { _moveSpeed = value; _moveSpeedFixed = (int)MyUtils.FloatToFixed(value); }
    }
    public float weaponSpeed {
        get { return _weaponSpeed; }
        set { _weaponSpeed = value; _weaponSpeedFixed = (int)MyUtils.FloatToFixed(value); }
    }
    public int moveSpeedFixed {
        get { return _moveSpeedFixed; }
        set { _moveSpeedFixed = value; _moveSpeed = (float)(MyUtils.FixedToFloat((int)value)); }
    }
    public int weaponSpeedFixed {
        get { return _weaponSpeedFixed; }
        set { _weaponSpeedFixed = value; _weaponSpeed = (float)(MyUtils.FixedToFloat((int)value)); }
    }

    /*属性*/
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat damage1 = 5;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat damage2 = 4;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat originalDamage1 = 5;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat originalDamage2 = 4;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat critical = 0;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat dodge = 0;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat anti_dodge = 0;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat anti_cri = 0;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat anti_cri_damage = 0;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat armor = 0;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt armorTypeID = 0;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat hp = 20;		//当前血量
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat maxHp = 20;		//最大血量
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt level = 1;		//等级
    public int grid_x = 0;							//x 格子坐标
    public int grid_y = 0;							//y 格子坐标
    public bool isAlive = false;						//是否存活
    bool _willDie = false;
    IHealthNotify healthNotify = null;					//血量变化通知到UI上
    /// <summary>
    /// A counter rather than a flag, so overlapping sources can each turn invincibility on; it
    /// stays active until every InvincibleIn has a matching InvincibleOut.
    /// </summary>
    int _invincible = 0;							//无敌
    int _untargetable = 0;							//不可被选为目标
    /// <summary>
    /// Predicted health, which can run ahead of hp; setting it through willHp also sets _willDie.
    /// </summary>
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat _willHp = 0;			//预计血量
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt population = 0;		//人口

    /// <summary>
    /// fireRangeX and fireRangeXInt form a float/fixed pair on the same 1000 scale, 1.28 beside
    /// 1280.
    /// </summary>
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat fireRangeX = 1.28f;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat fireRangeMin = 0;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt fireRangeXInt = 1280;
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredInt fireRangeMinInt = 0;

    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat attack_to_hero_factor = 0;		//攻击英雄伤害加成
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat anti_attack_to_hero_factor = 0;	//减少受英雄伤害
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat attack_factor = 0;		//攻击加成
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat attack_lite_factor = 0;	//攻击轻甲加成
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat attack_heavy_factor = 0;	//攻击重甲加成
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredFloat hurt_factor = 0;			//受到任何类型伤害的减伤

    float _update_timer = 0;							//距上次逻辑更新经过的时间
    float _fixed_update_time = 0;						//上次逻辑更新的时间
    public CodeStage.AntiCheat.ObscuredTypes.ObscuredBool isLeft = false;										//是否在左边
    List<ITroopComponent> troopComponents = new List<ITroopComponent>();	 //兵种附加组件集合
    TroopSkillHandler skillHandler = new TroopSkillHandler();					 //检查发动相应兵种技能

    #region 实现基类Entity
    /// <summary>
    /// The sign of the sprite's X scale is the facing; since FaceTarget sets -1 for a target on the
    /// right, the art faces left and a negative value mirrors it.
    /// </summary>
    public override float faceDirection {
        get {
            return sprite.scale.x;

        }
        set {
            sprite.scale = value < 0 ? new Vector3(-scale, scale, 1) : new Vector3(scale, scale, 1);
            if (spr_shadow != null) {
                // These two troop IDs get a shadow stretched 1.3 times wide and 1.2 times tall;
                // other troops copy the sprite scale exactly.
                if (troopId == 10 || troopId == 27) {
                    spr_shadow.scale = new Vector3(sprite.scale.x * 1.3f, sprite.scale.y * 1.2f, sprite.scale.z);
                } else {
                    spr_shadow.scale = sprite.scale;
                }
            }
            SetFacadeDirection(value);
        }
    }
    protected override void Awake() {
        base.Awake();
        // The animation event handler is only subscribed when the animator is looked up here; an
        // animator set beforehand is left without this subscription.
        if (anim == null) {
            anim = GetComponent<tk2dSpriteAnimator>();
            anim.AnimationEventTriggered += OnAnimationEventTriggered;
        }
        sprite = GetComponent<tk2dSprite>();

        // When no shadow is set, the first child's tk2dSprite is used as the shadow.
        if (spr_shadow == null) {
            Transform shadow = transform.GetChild(0);
            if (shadow != null) {
                spr_shadow = shadow.GetComponent<tk2dSprite>();
            }
        }
    }
    #endregion

    public void Init(EnetityInfo info, PlayerSyncData syncData) {
        // reset runs first so a pooled troop drops any leftover state and components before fields
        // are set again.
        reset();

        entityInfo = info;
        autoSyncPos = false;

        play("idle");
        isOver = false;
        isGround = false;
        anim.TimeScale = 1;
        isAlive = true;
        _willDie = false;
        ResetFlag();

        // Raising willHp to maxHp also clears _willDie from a previous life.
        willHp = maxHp;

        yingzi.color = new Color(0, 0, 0, 1);

        ClearTroopComponent();

        SetHealthNotify(null);

        // fireRangeY and fireRangeYInt are set as a pair on the same 1000 scale as the other fixed
        // fields.
        fireRangeY = 0.4f;
        fireRangeYInt = 400;
        _lastDamagedTime = 0;

        skillHandler.Init(info, syncData, this);

        // The behaviour is only built once; later Inits of a pooled troop keep the existing one.
        if (behaviour == null) {
            behaviour = TroopNormal.Obtain();
            behaviour.Init(this, info);
        }

        if (sprite != null) {
            sprite.color = Color.black;
        }

        _last_frame_pos = new Vector3(_x, _y, z);
        _crt_frame_pos = new Vector3(_x, _y, z);

        // The seed mixes the room's created value with netId and troopId, so the same room and IDs
        // always give the same random sequence.
        int raninit = Mathf.CeilToInt((Singleton<RoomData>.Instance.created + netId * netId + netId) / (netId + troopId + 1) * (troopId + 1));
        ran = new RandomIns(raninit);
        // Any halo from a previous life is destroyed before a new one may be made below.
        if (haloTrans != null) {
            GameObject.Destroy(haloTrans.gameObject);
            haloTrans = null;
        }
        // A hero with a halo shows the halo instead of its shadow; every other troop keeps the
        // shadow visible.
        if (EnetityInfo.IsHero(troopId)) {
            if (syncData.haloID > 0 && syncData.haloEvoLv > 0) {
                string path = HaloConfig.GetHaloPrefabPath(syncData.haloID, syncData.haloEvoLv);

                haloTrans = GameObjectPool.Instantiate(path, transform).transform;
                ParticleVector pv = haloTrans.GetComponent<ParticleVector>();
                if (pv != null) {
                    pv.Play();
                }
                spr_shadow.gameObject.SetActive(false);
            } else {
                spr_shadow.gameObject.SetActive(true);
            }

        } else {
            spr_shadow.gameObject.SetActive(true);
        }

        // Sent last, so listeners see the troop fully set up.
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TROOP_CREATIVE, this, info);
    }
    /// <summary>
    /// Setting both frame positions to the start point stops Update from sliding the sprite from an
    /// old spot.
    /// </summary>
    public void SetInitPosition(float x, float y) {
        this.x = x;
        this.y = y;
        _last_frame_pos = new Vector3(x, y, z);
        _crt_frame_pos = new Vector3(x, y, z);
        SetPosition();
    }
    /// <summary>
    /// Makes the two frame positions equal, so sqrFrameMovement reads 0 and Update draws the
    /// current spot until the next logic step.
    /// </summary>
    public void ResetFramePos() {
        _crt_frame_pos = new Vector3(_x, _y, z);
        _last_frame_pos = _crt_frame_pos;
    }

    // 本帧移动的距离
    public float sqrFrameMovement {
        get {
            return (_crt_frame_pos - _last_frame_pos).sqrMagnitude;
        }
    }

    private Vector3 _last_frame_pos = Vector3.one;	// 上一帧的位置
    private Vector3 _crt_frame_pos = Vector3.one;	// 这一帧的位置

    private float _fixed_update_delta_time = 1;	// 距离上一帧的时间

    /// <summary>
    /// Draws the troop between the last two logic positions; with otherState active it snaps to the
    /// real position instead.
    /// </summary>
    private void Update() {
        if (otherState != null) {
            SetPosition();
        } else {
            // The elapsed time is capped at the logic step length so the blend never overshoots
            // the newest position; for example, a 0.02 step with 0.01 elapsed draws the midpoint.
            _update_timer = Time.time - _fixed_update_time;
            _update_timer = _update_timer < _fixed_update_delta_time ? _update_timer : _fixed_update_delta_time;

            Vector3 crt_pos = _last_frame_pos + (_crt_frame_pos - _last_frame_pos) * (_update_timer / _fixed_update_delta_time);

            // Height z lifts the sprite on screen, and depth is taken from y so units sort by
            // vertical position.
            base.transform.position = new Vector3(crt_pos.x, crt_pos.y + crt_pos.z, crt_pos.y * 0.01f);
        }

        if (!DFE.instance.gameRunning) {
            return;
        }

        // In frame-sync mode neither Unity callback here advances logic, so FixedUpdate2 must be
        // called from outside.
        if (DFE.FRAME_SYNC_ENABLE) {
            return;
        }

        FixedUpdate2(Time.deltaTime);
    }


    /// <summary>
    /// Outside frame-sync mode this drives the normal behaviour, while Update drives components and
    /// otherState through FixedUpdate2.
    /// </summary>
    void FixedUpdate() {
        if (DFE.FRAME_SYNC_ENABLE) {
            return;
        }

        if (!DFE.instance.gameRunning) {
            return;
        }

        if (!isAlive) {
            return;
        }

        if (otherState != null) {
            return;
        }

        _updateNormalState(Time.fixedDeltaTime);
    }

    public void FixedUpdate2(float deltaTime) {

        // Walks backwards so a component can remove itself during its update without skipping
        // another.
        for (int i = troopComponents.Count - 1; i >= 0; i--) {
            troopComponents[i].UpdateUnify(deltaTime);
        }

        if (otherState != null) {
            otherState.Update(deltaTime);
            if (otherState.isOver) {
                // otherState is cleared before Quit, and the target is cleared so the behaviour
                // picks a fresh one afterwards.
                StateBase gory = otherState;
                otherState = null;
                gory.Quit();
                ClearTarget();
            }
            return;
        }

        // Past this point only frame-sync mode runs the normal state; otherwise FixedUpdate does
        // it.
        if (!DFE.FRAME_SYNC_ENABLE) {
            return;
        }

        if (!isAlive) {
            return;
        }

        _updateNormalState(deltaTime);
    }

    /// <summary>
    /// One logic step: it records the start and end positions and step timing that Update blends
    /// between, with the behaviour moving the troop in between.
    /// </summary>
    private void _updateNormalState(float deltaTime) {
        _last_frame_pos = new Vector3(_x, _y, z);

        _update_timer = 0;

        _fixed_update_delta_time = deltaTime;
        _fixed_update_time = Time.time;

        if (behaviour != null) {
            behaviour.Update(this, deltaTime);
        }
        // Lets the next LateUpdate tick down the shared sound cooldowns once.
        s_has_cd_updated = false;
        _crt_frame_pos = new Vector3(_x, _y, z);

        //Update Troop Skill
        skillHandler.Update(this, deltaTime);
    }

    private bool needFaceTarget {
        get {
            // This troop ID never turns to face its target.
            if (troopId == 1001) {
                return false;
            }
            return true;
        }
    }
    public void FaceTarget() {
        if (needFaceTarget && target != null) {
            float off_x = target._x - this._x;
            faceDirection = off_x > 0 ? -1 : 1;
        }
    }
    public void FaceTarget(Entity other) {
        if (needFaceTarget) {
            float off_x = other._x - this._x;
            faceDirection = off_x > 0 ? -1 : 1;
        }
    }

    public void ClearTarget() {
        if (behaviour != null) {
            behaviour.ClearTarget();
        }
    }

    /// <summary>
    /// Null when no behaviour exists yet, before the first Init or after destroyGameObject.
    /// </summary>
    public Troop target {
        get {
            if (behaviour != null) {
                return behaviour.target;
            }
            return null;
        }
    }

    // 是否是判定时刻
    public bool isPrejudge {
        get {
            return crtAttackType == AttackType.Normal;
        }
    }

    /// <summary>
    /// Cooldowns shared by all troops, one slot for each member of Sound.
    /// </summary>
    private static float[] s_sfx_cd = new float[2];
    private static bool s_has_cd_updated = false;
    protected override void LateUpdate() {
        base.LateUpdate();
        // The flag makes the decrement happen once per frame overall, not once per troop.
        if (s_has_cd_updated == false) {
            for (int i = 0; i < s_sfx_cd.Length; ++i) {
                s_sfx_cd[i] -= Time.deltaTime;
            }
            s_has_cd_updated = true;
        }
    }
    /// <summary>
    /// Bosses get a higher base z so the icon clears their larger body; the icon rises 0.05 over
    /// 0.4 seconds while fading.
    /// </summary>
    private void _createSpecialIcon(string name) {
        float baseZ = isBoss ? 0.35f : 0.2f;
        AnimObj icon = AnimObj.Init("VFX", name, _x, _y - 0.0001f, z + baseZ, 0.4f);
        icon.SetPosition();
        Vector3 crtPos = icon.transform.localPosition;
        crtPos.y += 0.05f;
        icon.PushTween(TweenPosition.Begin(icon.gameObject, 0.4f, crtPos));
        icon.autoSyncPos = false;
        icon.InitChangeAlpha(0.4f, 1, 0.5f);
    }

    public float SinceLastDamaged {
        get {
            return Time.time - _lastDamagedTime;
        }
    }


    /// <summary>
    /// Returns the damage after scaling, or 0 on a miss. Without force, a CanBeDodge hit misses
    /// with chance dodge minus antiDodge, so dodge 0.3 and antiDodge 0.1 miss 20% of the time, and
    /// a Dodge hit always misses. Damage is then multiplied by 1 minus hurt_factor and by the
    /// resist factor: 100 with hurt_factor 0.2 gives 80, or 0 when a skill grants resistance.
    /// </summary>
    public float hurt(float damage, bool isCritical, DodgeState dodgeState, float antiDodge, DamageType damageType, bool force = false, bool effect = false) {
        float lost_evasion = (float)dodge - antiDodge;
        if (force == false) {
            if (dodgeState == DodgeState.CanBeDodge && lost_evasion > 0) {
                //计算是否闪避
                bool b = UnityEngine.Random.Range(0f, 1f) < lost_evasion || dodgeState == DodgeState.Dodge;
                if (b == true) {
                    _createSpecialIcon("miss");
                    FlashEffect.Init(this, 0.25f, 0.25f, 0.29f, 0.028f, 0.98f, 10);
                    return 0;
                }
            } else if (dodgeState == DodgeState.Dodge) {
                _createSpecialIcon("miss");
                FlashEffect.Init(this, 0.25f, 0.25f, 0.29f, 0.028f, 0.98f, 10);
                return 0;
            }
        }

        damage = damage * (1 - (float)hurt_factor) * GetResistFactor(damageType);

        if (effect) {
            FlashEffect.Init(this, 0.25f, 0.25f, 1, 1, 1, 10); 	// 受击闪白
        }

        // Outside the room master, an unforced hit only shows effects and records the time; hp
        // stays unchanged and the scaled damage is still returned.
        if (force == false && !RoomData.isRoomMaster) {
            if (isCritical) {
                _createSpecialIcon("crit");
                FlashEffect.Init(this, 0.25f, 0.25f, 1, 0, 0, 20);
            }

            _lastDamagedTime = Time.time;

            return damage;
        }

        // preview 模式  Boss不会掉血
        if (isBoss && DFE.instance.roomType == DFE.RoomType.Preview) {
            return 0;
        }
        // At hp 0 or below, nothing is subtracted, but the scaled damage is still returned.
        if (hp > 0) {
            if (isCritical) {
                _createSpecialIcon("crit");
                FlashEffect.Init(this, 0.25f, 0.25f, 1, 0, 0, 20);
            }
            hp -= damage;
            _lastDamagedTime = Time.time;


            TS_CMD cmd = skillHandler.EventCMD(TroopEventCMD.ON_HURT, this);
            // A skill answering RESIST_HIT keeps the troop alive at exactly 1 hp, whatever the
            // damage was.
            if (cmd == TS_CMD.RESIST_HIT) {
                hp = 1;
                willHp = 1;
            }

            if (isBoss) {
                Singleton<EmbattleRecorder>.Instance.OnHurtHero(this);
            }
            if (healthNotify != null) {
                healthNotify.OnHealthChanged(hp);
            }

            // In frame-sync mode death goes through tryDie, which lets skills choose revival
            // before DFE is told.
            if (hp <= 0) {
                if (DFE.FRAME_SYNC_ENABLE) {
                    tryDie();
                } else {
                    die();
                }

            }
        }

        return damage;
    }

    /// <summary>
    /// Only the room master heals, and only living troops; willHp rises by the real gain after
    /// clamping, so hp 90 of 100 healed by 30 ends at 100 with willHp up by 10.
    /// </summary>
    public void Heal(float dHP) {
        if (!RoomData.isRoomMaster) {
            return;
        }

        if (hp > 0) {
            float last_hp = hp;
            hp += dHP;
            hp = hp > maxHp ? maxHp : hp;
            float addHp = hp - last_hp;

            willHp += addHp;
        }
    }

    public void reset() {
        if (otherState != null) {
            otherState.Release();
            otherState = null;
        }

        UnbindFacade();
        ClearTroopComponent();
    }

    /// <summary>
    /// Mode 0 asks skills whether to revive, mode 1 always revives, and any other mode goes
    /// straight to TryTroopDie.
    /// </summary>
    public void tryDie(int mode = 0) {
        bool revive = false;
        if (mode == 0 && skillHandler.EventCMD(TroopEventCMD.ON_DIE) == TS_CMD.REVIVE) {
            revive = true;
        }

        if ((mode == 0 && revive) || mode == 1) {
            skillHandler.EventCMD(TroopEventCMD.ON_REVIVE);
            DFE.instance.EntityRevive(this);
        } else {
            DFE.instance.TryTroopDie(this);
        }
    }

    /// <summary>
    /// Mode 1 always switches to a ReviveState instead of removing the troop. In frame-sync mode
    /// skills are not asked here, since hurt goes through tryDie instead; otherwise skills may
    /// still turn mode 0 into revival.
    /// </summary>
    public void die(int mode = 0) {
        if (otherState != null) {
            otherState.Release();
            otherState = null;
        }
        ClearTroopComponent();

        willHp = 0;
        hp = 0;
        isAlive = false;
        ResetFlag();

        play("dead");

        // The death sound plays on about 40% of deaths.
        float prob = UnityEngine.Random.value;
        if (prob < 0.4f) {
            SoundManager.PlaySFX(dieSFX);
        }
        if (DFE.FRAME_SYNC_ENABLE) {
            if (mode == 1) {
                // Taken from the state pool, with a new instance made when the pool returns none.
                ReviveState rs = (ReviveState)StateBase.Obtain(typeof(ReviveState));
                if (rs == null) {
                    rs = new ReviveState();
                }
                rs.Init(this);

                SwitchState(rs);
            } else {
                // Removal path: the shadow goes transparent, the troop leaves the on-field list, a
                // Die component is added and DFE is told.
                yingzi.color = new Color(0, 0, 0, 0);
                flagList.Remove(this);

                gameObject.AddComponent<Die>();

                DFE.instance.EntityDie(this);
                if (haloTrans != null) {
                    haloTrans.gameObject.SetActive(false);
                }

                UnbindFacade();
            }
        } else {
            bool revive = false;
            if (mode == 0 && skillHandler.EventCMD(TroopEventCMD.ON_DIE) == TS_CMD.REVIVE) {
                revive = true;
            }

            if ((mode == 0 && revive) || mode == 1) {
                ReviveState rs = (ReviveState)StateBase.Obtain(typeof(ReviveState));
                if (rs == null) {
                    rs = new ReviveState();
                }
                rs.Init(this);

                SwitchState(rs);
                DFE.instance.EntityRevive(this);
                skillHandler.EventCMD(TroopEventCMD.ON_REVIVE);
            } else {
                yingzi.color = new Color(0, 0, 0, 0);
                flagList.Remove(this);

                gameObject.AddComponent<Die>();

                DFE.instance.EntityDie(this);
                if (haloTrans != null) {
                    haloTrans.gameObject.SetActive(false);
                }

                UnbindFacade();
            }
        }

        // OnDead fires on every call, including the revive paths.
        if (healthNotify != null) {
            healthNotify.OnDead();
        }
    }

    /// <summary>
    /// Restores hp as a share of maxHp, so 0.5 of 200 gives 100, and also clears the invincible and
    /// untargetable counters.
    /// </summary>
    public void Revive(float hpPercent = 1) {
        willHp = hp = maxHp * hpPercent;
        isAlive = true;
        ResetFlag();
        if (healthNotify != null) {
            healthNotify.OnHealthChanged(hp);
        }
    }

    public override void destroyGameObject() {
        base.destroyGameObject();

        skillHandler.Release();
        entityInfo = null;
        if (behaviour != null) {
            behaviour.Release();
            behaviour = null;
        }
    }

    public void SetLockTime(int time) {
        if (behaviour != null) {
            behaviour.SetLockTime(time);
        }
    }

    //是否在锁定状态
    public bool isLock {
        get { return behaviour.isLock; }
    }



    public void SetHealthNotify(IHealthNotify obj) {
        healthNotify = obj;
    }

    //无敌状态
    public bool invincible {
        get {
            return _invincible > 0;
        }
    }
    //进入无敌
    public void InvincibleIn() {
        _invincible++;
    }
    /// <summary>
    /// Once the last invincibility ends, willHp is raised to hp if it had fallen below it.
    /// </summary>
    public void InvincibleOut() {
        if (_invincible > 0) {
            _invincible--;
            if (_invincible == 0 && willHp < hp) {
                willHp = hp;
            }
        } else {
            _invincible = 0; 	// 保护措施，正常不会到这里
        }
    }

    public float willHp {
        set {
            _willHp = value;
            if (value <= 0) {
                _willDie = true;
            } else {
                _willDie = false;
            }
        }
        get {
            return _willHp;
        }
    }

    //无目标
    public bool untargetable {
        get {
            return _untargetable > 0;
        }
    }
    public void UntargetableIn() {
        _untargetable++;
    }
    public void UntargetableOut() {
        _untargetable--;
        _untargetable = _untargetable < 0 ? 0 : _untargetable;
    }

    private void ResetFlag() {
        _invincible = 0;
        _untargetable = 0;
    }

    //即将死亡
    public bool willDie {
        get {
            // Always false in frame-sync mode, whatever willHp holds.
            if (DFE.FRAME_SYNC_ENABLE) {
                return false;
            }
            return _willDie;
        }
    }

    /// <summary>
    /// Takes a fixed-point value, updates the float speed through weaponSpeedFixed and then tells
    /// the behaviour.
    /// </summary>
    public int WeaponSpeed {
        set {
            weaponSpeedFixed = value;
            if (behaviour != null) {
                behaviour.OnWeaponSpeedChanged(weaponSpeedFixed);
            }
        }
    }

    public bool isLongRange {
        get {
            // A range of exactly 2 still counts as short range.
            return range > 2;
        }
    }

    //组件机制
    public ITroopComponent FindTroopComponent(Type type) {
        int i = 0;
        for (; i < troopComponents.Count; ++i) {
            if (troopComponents[i].GetType() == type) {
                break;
            }
        }
        return i == troopComponents.Count ? null : troopComponents[i];
    }

    public void PushTroopComponent(ITroopComponent component) {
        troopComponents.Add(component);
    }

    //如果删除该组件一定要调用Destroy!!!!!!防止内存泄漏
    public void RemoveTroopComponent(ITroopComponent component) {
        troopComponents.Remove(component);
        DestroyImmediate((MonoBehaviour)component);
    }

    /// <summary>
    /// Each component gets OnDie before it is destroyed, in reverse order of adding.
    /// </summary>
    public void ClearTroopComponent() {
        for (int i = troopComponents.Count - 1; i >= 0; --i) {
            troopComponents[i].OnDie();
            DestroyImmediate((MonoBehaviour)troopComponents[i]);
        }
        troopComponents.Clear();
    }

    /// <summary>
    /// A higher or equal priority, or a finished current state, replaces the current one, with
    /// otherState assigned before the old state's Quit and the new one's Enter. A lower priority
    /// releases newState and returns false, so the caller must not use it afterwards. Passing the
    /// current state again returns true without entering it twice.
    /// </summary>
    public bool SwitchState(StateBase newState) {
        if (otherState != null) {
            if (newState == otherState) {
                return true;
            } else if (newState.priority >= otherState.priority || otherState.isOver == true) {
                StateBase oldState = otherState;
                otherState = newState;
                oldState.Quit();
                otherState.Enter();
            } else {
                newState.Release();
                return false;
            }
        } else {
            otherState = newState;
            otherState.Enter();
        }

        return true;
    }

    public StateBase GetOtherState() {
        return otherState;
    }

    public int CompareTo(Troop other) {
        return ((int)troopId).CompareTo((int)other.troopId);
    }

    /// <summary>
    /// A boss with a halo shows and replays the halo; a boss without one, and any other troop,
    /// shows the shadow instead.
    /// </summary>
    public void ShowHalo() {
        if (isBoss) {
            if (haloTrans != null) {
                haloTrans.gameObject.SetActive(true);
                ParticleVector pv = haloTrans.GetComponent<ParticleVector>();
                if (pv != null) {
                    pv.Play();
                }
            } else {
                spr_shadow.gameObject.SetActive(true);
            }
        } else {
            spr_shadow.gameObject.SetActive(true);
        }
    }

    public void HideHalo() {
        if (haloTrans != null) {
            haloTrans.gameObject.SetActive(false);
        }
        if (spr_shadow != null) {
            spr_shadow.gameObject.SetActive(false);
        }
    }

    #region animation event
    /// <summary>
    /// Sound and particle paths in the event info are handled first, for any clip; only other
    /// events fall through to the per-clip effects for the listed troop IDs.
    /// </summary>
    public override void OnAnimationEventTriggered(tk2dSpriteAnimator animator, tk2dSpriteAnimationClip clip, int frame) {
        tk2dSpriteAnimationFrame _frame = clip.frames[frame];
        string eventInfo = _frame.eventInfo;
        float eventFloat = _frame.eventFloat;

        if (eventInfo.Contains("Sounds/sfx/")) {
            SoundManager.PlaySFX(eventInfo);
        } else if (eventInfo.Contains("Particles/")) {
            GameObject partMono = _addParticle(eventInfo);
            float duration = eventFloat;
            // A positive eventFloat sets how many seconds the particle lives; 0 or less leaves it
            // alive.
            if (duration > 0 && partMono != null) {
                GameObject.Destroy(partMono, duration);
            }
        } else if (clip.name.Equals("attention")) {
            if (troopId == 1010) {
                GameObjectPool.Instantiate("Prefabs/Cloak", transform);
            } else if (troopId == 1009) {
                GameObject wing = GameObjectPool.Instantiate("Particles/wing", transform);
                if (faceDirection < 0) {
                    wing.transform.localScale = new Vector3(-1, 1, 1);
                }
            } else if (troopId == 1011) {
                _addParticle("Particles/sword_dust");
            } else if (troopId == 1012) {
                GameObjectPool.Instantiate("Prefabs/Sheath", transform);
            }
        } else if (clip.name.Equals("skill")) {
            if (troopId == 1006) {
                GameObjectPool.Instantiate("Particles/nina_circle", transform);
            } else if (troopId == 1011) {
                if (eventInfo == "1") {
                    _addParticle("Particles/Amy_of_the_Dead");
                } else if (eventInfo == "2") {
                    _addParticle("Particles/ghost_bind");
                }
            }
        } else if (clip.name.Equals("dead") && troopId == 1011) {
            GameObject partMono = GameObjectPool.Instantiate("Prefabs/Weapon_1011", transform);
            if (faceDirection < 0) {
                partMono.transform.localScale = new Vector3(-1, 1, 1);
            }
        }
    }

    /// <summary>
    /// Mirrors the particle when the troop faces negative and starts its ParticleVector if it has
    /// one; returns null when the pool gives nothing.
    /// </summary>
    private GameObject _addParticle(string name) {
        GameObject partMono = GameObjectPool.Instantiate(name, transform);
        if (partMono == null) {
            return null;
        }
        if (faceDirection < 0) {
            partMono.transform.localScale = new Vector3(-1, 1, 1);
        }
        ParticleVector pv = partMono.GetComponent<ParticleVector>();
        if (pv != null) {
            pv.Play();
        }
        return partMono;
    }
    #endregion

    /// <summary>
    /// Only ever 0 or 1: 0 when a skill answers USE_RESIST_FACTOR for this damage type, which
    /// cancels the hit in hurt.
    /// </summary>
    public float GetResistFactor(DamageType damageType) {
        if (skillHandler.EventCMD(TroopEventCMD.ON_RESIST_FACTOR, damageType) == TS_CMD.USE_RESIST_FACTOR) {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Dead troops are ignored; when a skill asks for it, the rounded custom_expect value is
    /// reported to DFE and then passed back to the skills.
    /// </summary>
    public void AddKillNum(int deltaValue = 1) {
        if (hp <= 0) {
            return;
        }
        TS_CMD rtCmd = skillHandler.EventCMD(TroopEventCMD.ON_KILL_NUM_CHANGED, deltaValue);

        if (rtCmd == TS_CMD.UPDATE_2_CUSTOM_NUM) {
            int curNum = Mathf.RoundToInt(skillHandler.GetInfo("custom_expect"));
            DFE.instance.EntityUpdateCustomNum(this, curNum);
            OnCustomNumUpdate(curNum);
        }
    }

    public void OnCustomNumUpdate(int value) {
        if (hp <= 0) {
            return;
        }
        skillHandler.EventCMD(TroopEventCMD.ON_CUSTOM_NUM_CHANGED, this, value);
    }

    public TS_CMD EventCMD(TroopEventCMD cmd, params object[] ps) {
        return skillHandler.EventCMD(cmd, ps);
    }

    public float GetSkillInfo(string key) {
        return skillHandler.GetInfo(key);
    }

    public string GetSkillStr(string key) {
        return skillHandler.GetString(key);
    }

    #region ufb setting
    public bool IsSkillActive {
        get {
            return skillHandler.IsActive;
        }
    }

    /// <summary>
    /// Indexes s_sfx_cd, so its two members match the array's length.
    /// </summary>
    private enum Sound {
        CHA,
        DA
    }

    //撞击音效
    public void PlayAttackSfx() {
        // Runs only when the troop has no own attack sound; one roll picks cha above 0.95 or da
        // below 0.05, so at most one plays per call.
        if(string.IsNullOrEmpty(wss)) {
            if (s_sfx_cd[(int)Sound.CHA] <= 0 || s_sfx_cd[(int)Sound.DA] <= 0) {
                float rand_value = UnityEngine.Random.value;
                if (rand_value > 0.95f && s_sfx_cd[(int)Sound.CHA] <= 0) {
                    if (SoundManager.isSfxOn) {
                        SoundManager.PlaySFX("Sounds/sfx/cha"); 
                    }
                    // The added Time.deltaTime makes up for the decrement LateUpdate may apply
                    // later in the same frame.
                    s_sfx_cd[(int)Sound.CHA] = UnityEngine.Random.Range(0.1f, 0.3f) + Time.deltaTime;
                }
                if (rand_value < 0.05f && s_sfx_cd[(int)Sound.DA] <= 0) {
                    if (SoundManager.isSfxOn) {
                        SoundManager.PlaySFX("Sounds/sfx/da"); 
                    }
                    s_sfx_cd[(int)Sound.DA] = UnityEngine.Random.Range(0.1f, 0.2f) + Time.deltaTime;
                }
            }
        }
    }

    #endregion


    #region 外部分行接口
    public bool HasInitBehaviour {
        get {
            return behaviour != null;
        }
    }

    /// <summary>
    /// A null behaviour is ignored; the old one is released before the new one is set up with the
    /// stored entityInfo, so this needs an earlier Init.
    /// </summary>
    public void SwitchBehaviour(MainBehaviour newBehaviour) {
        if(newBehaviour==null) {
            return;
        }
        if(behaviour!=null) {
            behaviour.Release();
        }
        behaviour=newBehaviour;
        behaviour.Init(this,entityInfo);
    }
    #endregion
}
