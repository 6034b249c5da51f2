/*
 * Builds pooled attack entities and runs them as an ordered list of steps. The static factories
 * take an Attack from the object pool, reset it through _initAttack and Init, and fill attackStep
 * with steps that each pair a movement path with a damage checker and optional callbacks. Each
 * frame, UpdateUnify counts down the launch delay, then advances the steps one after another,
 * passing the shared hurtList so that hits can flow into AttackTroop. After the last step ends,
 * the end handler runs and Release hands back the steps, the listener and the game object. On the
 * room master, Init subtracts the pending damage from the target's willHp, and exit or AttackTroop
 * add back any part that was not dealt.
 */
using UnityEngine;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

/*! attack entity class */
public class Attack : Entity, IUnifyComponent {	

    /// <summary>
    /// Steps run strictly in list order. The list must hold at least one step by the time the delay
    /// runs out, because UpdateUnify then begins attackStep[0] directly. Release empties the list
    /// but keeps the list object for the next pooled use.
    /// </summary>
    public List<AttackStep> attackStep = new List<AttackStep>();
    /// <summary>
    /// Troops already struck by this attack. It is passed to every step's Update and End, appended
    /// by AttackTroop, cleared by _initAttack on each reuse and pruned by OnTroopCreate.
    /// </summary>
    private List<Troop> hurtList = new List<Troop>();
    private List<AnimObj> animList = new List<AnimObj>();
	
	/// <summary>
	/// Amount subtracted from the target's willHp in Init and added back by exit or AttackTroop.
	/// Several skill branches set it after construction so that their checkers read the final
	/// value.
	/// </summary>
	private float damage;
	/// <summary>
	/// Seconds left before launch. It is only decremented while launch is false, so after launch it
	/// keeps the value that ended the countdown, which is zero or slightly below.
	/// </summary>
	private float delay;
    /// <summary>
    /// Set on the frame the delay runs out, right before step 0 begins. Init and Release clear it.
    /// </summary>
    private bool launch;

    //特殊状态，无实际战斗意义，外部访问
    [NonSerialized] public Troop agent = null;
    public bool customFlag = false;
    /// <summary>
    /// Troop that carries the willHp reservation. Area and skill factories pass null here, and then
    /// no reservation is made.
    /// </summary>
    private Troop target;
	
	/// <summary>
	/// Index into attackStep of the step currently being updated. Reaching attackStep.Count ends
	/// the attack.
	/// </summary>
	private int stepID;
	/// <summary>
	/// While needCameraFocus is set, UpdateUnify counts focusDelay down and afterwards calls
	/// SkillLookAt every frame with cameraK as the follow factor.
	/// </summary>
	private bool needCameraFocus;    
	private float focusDelay;	
	private float cameraK;
	
	/// <summary>
	/// Called once, after the last step's End and before Release, with this attack and endParam.
	/// </summary>
	private Action<Attack, System.Object> endHandler;
	private System.Object endParam;
	
	/// <summary>
	/// Invoked from AttackTroop for every hit troop that is null or alive, together with
	/// specialEffectParam.
	/// </summary>
	private Action<Troop, System.Object> specialEffectHandler;
	private System.Object specialEffectParam;

    /// <summary>
    /// Forwarded as the last argument of Troop.hurt. _initAttack resets it to false, and most skill
    /// factories switch it on.
    /// </summary>
    private bool needHurtEffect = false;

    /// <summary>
    /// Multicast callback that Release runs before destroying the game object. The charge skill
    /// adds each GhostShadow's OnAttackDestory with +=, and Init clears it.
    /// </summary>
    private Action onDestroyAttack = null;

    /// <summary>
    /// True only when Init actually subtracted damage from target.willHp. That happens on the room
    /// master, with a non-null target, when changeWillHP is set. The flag keeps exit and
    /// AttackTroop from adding back an amount that was never taken.
    /// </summary>
    private bool willHpChanged = false;
    private bool isCritical = false;
    private string hitAnim;
    /// <summary>
    /// Passed to Troop.hurt on every hit. _initAttack sets it to Hit, and some factories then
    /// change it to CanDodgeRecover or CanBeDodge.
    /// </summary>
    private DodgeState dodgeState = default(DodgeState);
    /// <summary>
    /// Read by Init, exit and AttackTroop. With Heal, AttackTroop calls Heal instead of hurt and
    /// every willHp adjustment is skipped.
    /// </summary>
    private Troop.DamageType damageType = default(Troop.DamageType);

    public void SetSpecialEffectHandler(Action<Troop, System.Object> handler, System.Object param) {
		specialEffectHandler = handler;
		specialEffectParam = param;
	}

    public void SetEndHandler(Action<Attack, System.Object> handler, System.Object param = null) {
        endHandler = handler;
        endParam = param;
    }

    /// <summary>
    /// t is the wait in seconds before the camera starts following. k is handed to SkillLookAt each
    /// frame after that.
    /// </summary>
    public void SetCameraFocus(bool b, float t = 0f, float k = 0.06f) {
		needCameraFocus = b;
		focusDelay = t;
		cameraK = k;
	}

    /// <summary>
    /// True only once delay has been counted below zero. Delay is not touched after launch, so an
    /// attack created with a delay of exactly 0 keeps returning false.
    /// </summary>
    public bool IsActive() {
        return delay < 0f;
    }

    // Initialization
    protected override void Awake(){
		base.Awake();
		anim = GetComponent<tk2dSpriteAnimator>();
		sprite = GetComponent<tk2dSprite>();
    }

    /// <summary>
    /// Resets every per-use field of a pooled instance. It places the attack at the agent's
    /// position with the agent's facing, zero rotation, scale 1, z 0.1 and alpha 0. The agent is
    /// read directly, so it must not be null.
    /// </summary>
    private void Init(string wss, Troop agent, Troop target, float damage, float delay, 
                      string hitAnim, bool changeWillHP) {
		this.agent = agent;
		this.target = target;
		this.damage = damage;
		this.delay = delay;
        this.isCritical = false;
        this.hitAnim = hitAnim;
        this.onDestroyAttack = null;
		gameObject.SetActive(true);
		transform.localRotation=Quaternion.Euler(Vector3.zero);
		scale = 1f;
		faceDirection = agent.faceDirection;
		x = agent._x;
		y = agent._y;
		z = 0.1f;
		alpha = 0f;
		customFlag = false;
        willHpChanged = false;

		launch = false;

        // Reserves the hit in advance. For example, a target with willHp 500 hit by a 120-damage
        // Normal attack drops to 380 here, and exit or AttackTroop bring back whatever part is not
        // dealt.
        if(RoomData.isRoomMaster && target != null && changeWillHP) {
            willHpChanged = true;
            if (damageType != Troop.DamageType.Heal) {
                target.willHp -= damage;
            }
        }
		// Only a non-empty wss starts an animation. It plays from time 0.001 in the callback that
		// receives the VFX library.
		if(wss != string.Empty) {
			AnimationLibrary.LoadAnimationLibrary("VFX", delegate(tk2dSpriteAnimation lib) {
				anim.Library = lib;
				anim.PlayFrom(wss,0.001f);
			});
		}
    // Paired with RemoveListener in Release, so a reused pooled instance holds a single
    // subscription at a time.
    Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TROOP_CREATIVE, OnTroopCreate);
        // Registers the attack so that UpdateUnify can be driven from DFE when frame sync is on.
        // Release calls delUnify to undo this.
        DFE.addUnify(this);
	}
	
    
	/// <summary>
	/// Teardown used when the agent is lost before launch. It clears willHpChanged before adding
	/// the reserved damage back, so the reservation is returned only once, and then runs the normal
	/// Release.
	/// </summary>
	private void exit(){
        if (willHpChanged && target != null) {
            willHpChanged = false;
            if (damageType != Troop.DamageType.Heal) {
                target.willHp += damage;
            }
        }
		Release();
	}
    /// <summary>
    /// Shared teardown used at the end of the last step, by exit, and by factories that find no
    /// target. Removing the unify entry first stops further UpdateUnify calls. onDestroyAttack runs
    /// before destroyGameObject, so its subscribers can still reach the object.
    /// </summary>
    public void Release() {
        DFE.delUnify(this);

        launch = false;
        needCameraFocus = false;

        specialEffectHandler = null;
        specialEffectParam = null;
        endHandler = null;
        endParam = null;
        customFlag = false;
        isCritical = false;

    Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TROOP_CREATIVE, OnTroopCreate);
        stepID = 0;
        // Each step is given back through its own Release with this attack before the list is
        // cleared.
        for (int i = 0; i < attackStep.Count; i++) {
            attackStep[i].Release(this);
        }
        attackStep.Clear();

        for (int i = 0; i < animList.Count; i++) {
            animList[i].DestroyObject();
        }
        animList.Clear();

        if(onDestroyAttack != null) {
            onDestroyAttack();
        }
        onDestroyAttack = null;

		destroyGameObject();

	}

    
    /// <summary>
    /// When a TROOP_CREATIVE notification carries a troop that is in hurtList, that troop is
    /// removed, so this attack no longer counts it as already hit.
    /// </summary>
    private void OnTroopCreate(Notification no){
		if( no.id != NotificationID.TROOP_CREATIVE){
			return;
		}
		Troop other = no.GetInfo(0) as Troop;
		
		if(hurtList.Contains(other)){
			hurtList.Remove(other);
		}
	}

    //Update
    public void Update() {
        if (!DFE.FRAME_SYNC_ENABLE) {
            UpdateUnify(Time.deltaTime);
        }
	}

    //Update
    public void UpdateUnify(float deltaTime) {
        // The agent check aborts the attack only while delay is still positive. For example, an
        // agent that dies with 0.2 s of delay left triggers exit and the reservation is returned.
        // Once the countdown reaches zero, the attack keeps running even if the agent dies.
        if (agent == null || !agent.isAlive) {
            if (delay > 0) {
                exit();
                return;
            }
		}
		// Example countdown: with delay 0.05 and deltaTime 0.033, the first frame leaves 0.017 and
		// returns. The second frame reaches -0.016, launches, begins step 0 and updates it within
		// the same frame.
		if (!launch) {		
			if(delay > 0f){
				delay -= deltaTime;
				return;
			}
			
			launch = true;
			
			stepID = 0;
			attackStep[stepID].Begin(this);
		}
		
		/// attck step
		if(attackStep[stepID].Update(this, hurtList, deltaTime)) {
			attackStep[stepID].End(this, hurtList);
			
			stepID ++;
			
			//If end, need to release this attack
			if(stepID >= attackStep.Count){
                if(endHandler != null) {
                    endHandler(this, endParam);
                }
				Release();
			} else { // add a new attack Step
				attackStep[stepID].Begin(this);
			}
		}
		
		/// camera focus
		if(needCameraFocus) {
			if(focusDelay > 0.0f){
				focusDelay -= deltaTime;
			} else {
				GameCamera.instance.SkillLookAt((int)agent.playerID, transform.localPosition, cameraK);
			}
		}
        
        // autoSyncPos is an Entity setting. Only when it is on does SetPosition copy the logical
        // coordinates to the transform each update.
        if (autoSyncPos) {
            SetPosition();
        }
	}
    
	/// <summary>
	/// Looks ahead from the running step. For example, with stepID 1 and three steps, offset 1
	/// returns attackStep[2] and offset 2 returns null. An offset of zero or less always returns
	/// null.
	/// </summary>
	public AttackStep GetStepInNext(int indexOffset) {
        if (indexOffset <= 0) {
            return null;
        }
        int attackStepCount = stepID + indexOffset;
        if(attackStep.Count <= attackStepCount) {
            return null;
        }
		return attackStep[attackStepCount];
	}
    /// <summary>
    /// Overridden with an empty body, so the base Entity LateUpdate does not run for attacks.
    /// </summary>
    protected override void LateUpdate() {
		
	}

	/// <summary>
	/// Applies one hit to other. In order, it deals the damage or healing, counts a kill on the
	/// room master, returns any unused reservation, fires the special effect, spawns the hit
	/// animation and records the troop in hurtList.
	/// </summary>
	public void AttackTroop(Troop other, float damage) {
        if (damage > 0f && !other.invincible) {
            if (!RoomData.isRoomMaster && willHpChanged && target != null) {
                target.willHp += damage;
            }
            // Without an agent, the hit carries no anti-dodge value.
            float anti_dodge = this.agent == null ? 0f : agent.anti_dodge;

            // Life is sampled before the hit, so a kill is counted only when this hit takes hp
            // from above zero to zero or below. A troop at 50 hp hit for 80 counts, while one
            // already at 0 does not.
            bool isAlive = other.hp > 0f;
            float troopHurt = damage;
            if (damageType == Troop.DamageType.Heal) {
                other.Heal(damage);
            } else {
                // troopHurt is the amount hurt reports as dealt. It can be below damage, for
                // example after a dodge.
                troopHurt = other.hurt(damage, isCritical, dodgeState, anti_dodge, damageType, false, needHurtEffect);
            }
			

			if (RoomData.isRoomMaster) {
				bool killed = other.hp <= 0f && isAlive;
				if (killed && this.agent != null) {
					this.agent.AddKillNum(1);
				}
			}

            // Returns the part of the reservation that was not dealt. With 100 reserved and
            // troopHurt 40, willHp gains 60, so the net reservation matches the 40 actually taken.
            if (RoomData.isRoomMaster && willHpChanged && this.target != null
                && damageType != Troop.DamageType.Heal && troopHurt < damage) {
                target.willHp += damage - troopHurt;
            }
		}
		
		//special effect
		if(specialEffectHandler != null) {
			// Runs even when damage is zero or the troop is invincible. A null troop is passed
			// through to the handler unchanged.
			if(other == null || other.isAlive) {
				specialEffectHandler(other, specialEffectParam);
			}
		}

        // A hit animation is created for every hit at the attack's own position, with the attack's
        // facing.
        if (!string.IsNullOrEmpty(hitAnim)) {
            AnimObj anim = AnimObj.Init("VFX", hitAnim, _x, _y, z, -1f);
            anim.faceDirection = faceDirection;
        }

        // The troop is recorded even when no damage was applied.
        hurtList.Add(other);
	}

    /// <summary>
    /// Common constructor for every factory. It takes a pooled instance parked at (1000, 1000)
    /// under DFE's transform and wipes it. Default arguments make it reserve willHp and use the
    /// Skill damage type.
    /// </summary>
    private static Attack _initAttack(string wss, Troop agent, Troop target, float damage, float delay,
                                     string hitAnim = null, bool changeWillHP = true, Troop.DamageType damageType = Troop.DamageType.Skill) {
		Attack attack = GameObjectPool.Instantiate<Attack>("Prefabs/Attack", DFE.instance.transform, new Vector3(1000f, 1000f));
        // Removes child objects left over from an earlier use, such as particles that skills
        // parented to the attack. The loop runs backwards because DestroyImmediate shrinks the
        // child list while it is being walked.
        for (int i = attack.transform.childCount - 1; i >= 0;--i) {
            GameObject.DestroyImmediate(attack.transform.GetChild(i).gameObject);
        }
        // Set before Init because Init reads damageType to decide whether to subtract from willHp.
        attack.damageType = damageType;
        attack.anim.transform.localScale = Vector3.one;
        attack.Init(wss, agent, target, damage, delay, hitAnim, changeWillHP);
        // The hurt list is cleared and the hit defaults are reset after Init. Callers change
        // needHurtEffect and dodgeState after this returns.
        attack.hurtList.Clear();

        attack.needHurtEffect = false;
        attack.dodgeState = DodgeState.Hit;
		return attack;
	}

    /// <summary>
    /// Creates an attack with no target, no delay and no willHp reservation. No step is added here,
    /// so the caller has to add one before the first update.
    /// </summary>
    public static Attack InitEmpty(string wss, Troop agent, float damage, bool needEffect) {
        Attack attack = _initAttack(wss, agent, null, damage, 0f);
        attack.needHurtEffect = needEffect;
        return attack;
    }

	/// <summary>
	/// Builds a single-step basic attack according to the agent's crtAttackType. RangeArea and
	/// BrokenLine leave attack null, so the method returns null for them. isCritical is copied only
	/// onto a created attack.
	/// </summary>
	public static Attack InitAttackNormal(string wss, Troop agent, Troop target, float damage, 
                                            bool isCritical = false, float delay = 0f, string hitAnim = null, 
                                            bool isDodge = false,
                                            Troop.DamageType damageType = Troop.DamageType.Normal) {
        // create an attack entity
        Attack attack = null;
		// Horizontal unit vector toward the target. When both x values are equal, it points left.
		Vector2 path = agent._x < target._x ? Vector2.right : Vector2.left;		

		switch(agent.crtAttackType) {
			case Troop.AttackType.Normal : //Normal
				// changeWillHP is !isDodge, so an attack that can be dodged makes no willHp
				// reservation.
				attack = _initAttack(wss, agent, target, damage, delay, hitAnim, !isDodge, damageType);
                // With a wss animation the path ends immediately. Without one it ends on time,
                // with a duration argument of 0.
                AttackPath.EndCondition endType = string.IsNullOrEmpty(wss) ? AttackPath.EndCondition.Time:AttackPath.EndCondition.Immediately;
                AttackStep step = AttackStep.Obtain(wss, "VFX");
                step.path = AttackPath.Obtain(AttackPath.Type.Line, target, path, 2.8f, endType, 0f);
                // Checks only the given target, over the full range.
                step.checker = DamageChecker.Obtain(DamageChecker.TargetType.Specified, target, damage, false, DamageChecker.Type.FullRange);
                step.checker.InitialTime(false, -1f, true);
                attack.attackStep.Add(step);
                attack.dodgeState = isDodge ? DodgeState.CanDodgeRecover : DodgeState.Hit;
				break;
			case Troop.AttackType.RangeArea :
                break;
			case Troop.AttackType.BrokenLine :
                
                break;
            case Troop.AttackType.IceBlast: {
                // Ignores wss and hitAnim and makes no reservation. The target passed to
                // _initAttack is null, but target is still used for the impact position and the
                // checker.
                attack = _initAttack(string.Empty, agent, null, damage, delay, null, false, damageType);
                attack.needHurtEffect = true;
                // A left-side agent hits EnemyHero and any other agent hits CommonEnemy. The skill
                // branches below use the same rule.
                DamageChecker.TargetType type = agent.isLeft ? DamageChecker.TargetType.EnemyHero : DamageChecker.TargetType.CommonEnemy;
			
                step = AttackStep.Obtain(string.Empty,"VFX");
                // Speed 0 keeps the step at the target position for 0.2 s.
                step.path = AttackPath.Obtain(AttackPath.Type.Line, null, Vector2.down, 0f, AttackPath.EndCondition.Time, 
                                                0.2f);
                step.path.SetEnterPos(target._x, target._y, 0f);
                EnetityInfo entityInfo = Grid.GetEnetityInfoByID((int)agent.troopId);
                // The circle radius comes from the troop skill's "range" value and falls back to
                // 0.0 when that value is missing.
                float range = (entityInfo.GetTroopSkill().GetValue("range", 0.0f));
                step.checker = DamageChecker.Obtain(type, target, damage, false, DamageChecker.Type.Circle, range);
                step.checker.InitialTime(false, -1f, true);                
                attack.attackStep.Add(step);
                 
                // After the step, spawns one of the IceBlast prefabs, picked by agent.ran.Range(0,
                // 3). It is placed at the attack's position with z nudged slightly toward the
                // camera.
                attack.SetEndHandler(delegate(Attack atk, object obj) {
                    int variety = agent.ran.Range(0, 3);
                    string resPath = string.Format("Prefabs/IceBlast_{0}", variety);
                    Vector3 pos = atk.transform.position;
                    pos.z -= 0.000001f;
                    IceBlastAnim iceBlastAnim = GameObjectPool.Instantiate<IceBlastAnim>(resPath, DFE.instance.transform, pos);
                    iceBlastAnim.Play();
			   });
                attack.dodgeState = DodgeState.CanBeDodge;
			   break;
            }
            // Plays the agent's skill wss on the target. "wss_1" is used while a skill is active
            // and non-empty, and "wss" is used otherwise.
            case Troop.AttackType.StaticWss:
                string attackWss = string.Empty;
                if (agent.IsSkillActive) {
                    string tmpWss = agent.GetSkillStr("wss_1");
                    attackWss = string.IsNullOrEmpty(tmpWss) ? agent.GetSkillStr("wss") : tmpWss;
                } else {
                    attackWss = agent.GetSkillStr("wss");
                }
                attack = _initAttack(string.Empty, agent, target, damage, delay, null, !isDodge, damageType);
                step = AttackStep.Obtain(attackWss, "VFX");
                // Nearly stationary: a speed of 0.0001 for a time-limited step of 0.5 s.
                step.path = AttackPath.Obtain(AttackPath.Type.Line, target, Vector3.down, 0.0001f, AttackPath.EndCondition.Time, 0.5f);
                step.checker = DamageChecker.Obtain(DamageChecker.TargetType.Specified, target, damage, false, DamageChecker.Type.FullRange);
                step.checker.InitialTime(false, -1f, true);
                attack.attackStep.Add(step);
                attack.dodgeState = isDodge ? DodgeState.CanDodgeRecover : DodgeState.Hit;
                // Placed on the target with a random horizontal jitter of up to ±0.09 from
                // UnityEngine.Random and a y just below the target's. SetPosition pushes the
                // position to the transform immediately.
                attack._x = target._x + UnityEngine.Random.Range(-0.09f, 0.09f);
                attack._y = target._y - 0.00001f;
                attack.z = 0f;
                attack.SetPosition();
                break;
			}
        if (attack != null) {
            attack.isCritical = isCritical;
        }
		return attack;
	}
    /// <summary>
    /// Lightning aimed at a troop. It stuns around that troop for stunTime seconds.
    /// </summary>
    public static Attack InitAttackLightning(Troop agent, Troop target, int damage, float stunTime, float stunRange) {
        Attack attack = _initAttack(string.Empty, agent, null, damage, 0f);
        _initAttackLignting(attack, target, target._x, target._y, damage, stunTime, stunRange);
        return attack;
    }
    /// <summary>
    /// Lightning aimed at a point. It only plays effects, because no checker is attached.
    /// </summary>
    public static Attack InitAttackLightning(Troop agent, float x, float y, int damage, float stunTime, float stunRange) {
        Attack attack = _initAttack(string.Empty, agent, null, damage, 0f);
        _initAttackLignting(attack, null, x, y, damage, stunTime, stunRange);
        return attack;
    }

    /// <summary>
    /// Shared setup for both lightning overloads. It spawns the bolt particles at (x, y), shakes
    /// the camera and adds one 0.4 s stationary step.
    /// </summary>
    private static void _initAttackLignting(Attack attack, Troop target, float x, float y, int damage, float stunTime, float stunRange) {
        attack.needHurtEffect = true;

        GameObject obj = GameObjectPool.Instantiate("Particles/light", null);
        obj.transform.position = new Vector3(x, y, 0.0f);
        
        ParticleVector pv = obj.GetComponent<ParticleVector>();
        if (pv != null) {
            // Uses the third particle system of the ParticleVector, so that array needs at least
            // three entries. Each flip is on or off with about even odds.
            ParticleSystem.TextureSheetAnimationModule textureModule = pv.particles[2].textureSheetAnimation;
            textureModule.flipU = UnityEngine.Random.Range(0, 10000) % 2 == 0 ? 1f : 0f;
            textureModule.flipV = UnityEngine.Random.Range(0, 10000) % 2 == 0 ? 1f : 0f;
            pv.Play();
        }

        GameCamera.instance.InitShake(0.3f, new Vector3(0.01f, 0.01f, 0.0f), 0.015f);

        AttackStep attackStep = AttackStep.Obtain(string.Empty, "VFX");
        attackStep.path = AttackPath.Obtain(AttackPath.Type.Line, null, Vector2.down, 0f, AttackPath.EndCondition.Time, 0.4f);
        
        // With a target, a SpecifiedAndRange circle of radius stunRange runs SkillStun with
        // stunTime as its parameter. Without a target, the step has no checker and no handler.
        if (target != null) {
            attackStep.path.SetEnterPos(target._x, target._y, 0f);
            attackStep.checker = DamageChecker.Obtain(DamageChecker.TargetType.SpecifiedAndRange, target, damage, false, DamageChecker.Type.Circle, stunRange);
            attackStep.handler = HeroActiveSkillHelper.SkillStun;
            attackStep.handlerParam = stunTime;
        } else {
            attackStep.path.SetEnterPos(x, y, 0f);
        }

        SoundManager.PlaySFX("Sounds/sfx/skill_1008_effect_1");

        attack.attackStep.Add(attackStep);
    }
    /// <summary>
    /// Meteor aimed at a troop's current position. The position is read once, so later movement of
    /// the troop is not tracked.
    /// </summary>
    public static Attack InitAttackMeteor(Troop agent, Troop target, int damage) {
        Attack attack = _initAttack(string.Empty, agent, null, damage, 0f);
        _initAttackMeteor(attack, target._x, target._y);
        return attack;
    }
    public static Attack InitAttackMeteor(Troop agent, float x, float y, int damage) {
        Attack attack = _initAttack(string.Empty, agent, null, damage, 0f);
        _initAttackMeteor(attack, x, y);
        return attack;
    }
    /// <summary>
    /// Sets up a meteor that drops on a diagonal from 4 units above the point (x, y). The entry
    /// side is chosen from the agent's side of x. Damage uses the skill's area as a circle radius,
    /// and the camera zooms and looks at the impact point.
    /// </summary>
    private static void _initAttackMeteor(Attack attack, float x, float y) {
        // Tilted +15° when the agent is left of the impact point and -15° otherwise.
        attack.transform.localRotation = attack.agent._x < x ? Quaternion.Euler(new Vector3(0f, 0f, 15f)) : Quaternion.Euler(new Vector3(0f, 0f, -15f));
        var skillInfo = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill((int)attack.agent.troopId);

        attack.needHurtEffect = true;

        var targetType = attack.agent.isLeft ? DamageChecker.TargetType.EnemyHero : DamageChecker.TargetType.CommonEnemy;
        AttackStep step = AttackStep.Obtain(string.Empty, "VFX");
        step.path = AttackPath.Obtain(AttackPath.Type.Line, new Vector2(x, y), 3.15f);

        //Set the position of attack
        var off_z = attack.agent._x < x ? -1f : 1f;
        step.path.SetEnterPos(x + off_z, y + 4f, 0f);
        attack.x = x + off_z;
        attack.y = y;
        attack.z = 4f;
        attack.transform.position = new Vector3(x + off_z, y + 4f, 0f);

        // Initial
        step.checker = DamageChecker.Obtain(targetType, null, attack.damage, false, DamageChecker.Type.Circle, (float)skillInfo.area);
        step.checker.InitialTime(false, -1f, true);
        ParticleVector metro = null;

        // The meteor particle is parented to the attack so it moves with it. The captured metro
        // variable is shared with the end handler below, which stops and destroys it.
        step.onStartStep = (Attack atkEntity) => {
            var obj = GameObjectPool.Instantiate("Particles/metro", attack.transform, Vector3.zero);
            obj.transform.localPosition = Vector3.zero;
            metro = obj.GetComponent<ParticleVector>();
            if (metro != null) {
                metro.Play();
            }
        };

        attack.attackStep.Add(step);
        SoundManager.PlaySFX("Sounds/sfx/skill_1006_effect_1");

        // On impact, replaces the trailing particle with the explosion at the attack's final
        // position, facing away from the agent, and shakes the camera harder than lightning does.
        attack.SetEndHandler(delegate (Attack atk, object obj) {
            if (metro != null) {
                metro.Stop();
                GameObject.DestroyImmediate(metro.gameObject);
            }

            var obj_1 = GameObjectPool.Instantiate("Particles/metro_bomb", null);
            attack.SetPosition();
            obj_1.transform.position = attack.transform.position;
            metro = obj_1.GetComponent<ParticleVector>();
            if (metro != null) {
                metro.Play();
                metro.faceDirection = attack.agent._x < x ? 1f : -1f;
            }
            GameCamera.instance.InitShake(0.3f, new Vector3(0.02f, 0.02f, 0.0f), 0.015f);
        });

        GameCamera.instance.SkillSetPPM((int)attack.agent.playerID, 300f);
        GameCamera.instance.SkillLookAt((int)attack.agent.playerID, new Vector3(x, y, 0.0f), 0.2f);
    }

    /// <summary>
    /// Builds a boss's active skill, choosing the branch from skillInfo.skillID. Non-boss agents
    /// get null. Each branch sets its own damage, because the primary attack starts at 0. For a
    /// skillID that matches no branch, the returned attack has no steps.
    /// </summary>
    public static Attack InitAttackSkill(Troop agent, float delay = 0f) {
        if (!agent.isBoss) {
            return null;
        }

        Attack attack = _initAttack(string.Empty, agent, null, 0f, delay);

        var skillInfo = Singleton<HeroSkillProperty>.Instance.GetHeroActiveSkill((int)agent.troopId);
        // Evolution tier from the skill level. If SKILL_EVOLVE_LEVEL_NEED were 5, then levels 1 to
        // 5 give 1, 6 to 10 give 2 and 11 gives 3.
        var evolveLv = Mathf.CeilToInt((float)agent.skillLv / (float)GlobalConfig.SKILL_EVOLVE_LEVEL_NEED);
        string attackWss = string.Empty;

        attack.needHurtEffect = true;

        // Time slow: one 3-second step that slows targets in an area growing from the agent's
        // position. It spawns extra aura rings as the skill evolves.
        if (skillInfo.skillID == ActiveSkillInfo.ACT_SKI_TIME_SLOW) {
            attack.SetCameraFocus(true, 0.5f, 0.06f);
            attack.damage = 0f;
            attack.z = agent.z;
            DamageChecker.TargetType targetType = agent.isLeft ? DamageChecker.TargetType.EnemyHero
                                                                 : DamageChecker.TargetType.CommonEnemy;
            Vector2 vector = agent.isLeft? Vector2.right : Vector2.left;
            const float duration = 3f;
            AttackStep step = AttackStep.Obtain(string.Empty, "VFX");
            // Speed area / 3 for 3 seconds covers exactly skillInfo.area. With an area of 6, the
            // path moves at 2 units per second.
            step.path = AttackPath.Obtain(AttackPath.Type.Line, null, vector, skillInfo.area / duration, AttackPath.EndCondition.Time, duration);
            step.checker = DamageChecker.Obtain(targetType, null, attack.damage, false, DamageChecker.Type.OriginCircle,
                                                0f, skillInfo.area / duration, agent._x, agent._y);
            step.checker.InitialTime(true, 0f, false);
            step.handler = HeroActiveSkillHelper.SkillSlowdown;
            step.handlerParam = (int)agent.skillLv;
            // One aura plays at once, and each further evolution tier adds another 0.8 s later.
            // With evolveLv 3, auras start at 0, 0.8 and 1.6 s.
            step.onStartStep = delegate(Attack atkEntity) {
                GameCamera.instance.SkillSetPPM((int)agent.playerID, 200f);
                var obj = GameObjectPool.Instantiate<SlowdownAura>("Particles/manaExplodeBase", DFE.instance.transform, agent.transform.position);
                obj.SetScale(skillInfo.area);
                obj.Play();

                for (int i = 1; i < evolveLv; ++i) {
                    obj = GameObjectPool.Instantiate<SlowdownAura>("Particles/manaExplodeBase", DFE.instance.transform, agent.transform.position);
                    obj.SetScale(skillInfo.area);
                    obj.Play(0.8f * i);
                }
                
              
            };
            step.onFinishStep = delegate(Attack atkEntity) {
                GameCamera.instance.SkillUnlockCamera((int)agent.playerID);
            };

            GameObjectPool.Instantiate("Particles/manaRitual", DFE.instance.transform, agent.transform.position);
            attack.attackStep.Add(step);
        } else if (skillInfo.skillID == ActiveSkillInfo.ACT_SKI_CHARGE_ATTACK) {
            // Charge attack: the number of attacks, main plus shadows, comes from the evolution
            // parameter for the current skill level. Index skillLv - 1 requires skillLv to be at
            // least 1.
            var shadowArea = (int)(float)skillInfo.evo_real_param[agent.skillLv - 1];
            Troop closedHero = HeroActiveSkillHelper.FindClosedEnemyHero(agent);
            // Without an enemy hero to charge, the pooled attack is released at once and null is
            // returned.
            if (closedHero == null) {
                attack.Release();
                return null;
            }
            attackWss = "fly";
            DamageChecker.TargetType attackTargetType = agent.isLeft ? DamageChecker.TargetType.EnemyHero
                                                                     : DamageChecker.TargetType.CommonEnemy;
            string shadowDisplayPath = agent.isLeft? "red" : "blue";
            attack.z = 0.001f;
            attack.scale = 1.0f;
            attack.faceDirection = agent.faceDirection;
            float att_coef = skillInfo.paramDic.GetValue<float>("factor", 0.0f);
            // Damage per dash is the level-scaled skill damage times the "factor" parameter,
            // rounded down.
            attack.damage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(skillInfo.damage, skillInfo.damage_add, agent.skillLv) * att_coef);

            // animObjList[i] is the shadow visual that belongs to atkList[i]. Both lists are
            // filled in the same order and are indexed together below.
            List<AnimObj> animObjList = new List<AnimObj>();
            AnimObj animObj = AnimObj.Init("Shadow", shadowDisplayPath, attack, Vector3.zero, 0.0f);
            animObj.gameObject.SetActive(false);
            animObjList.Add(animObj);

            List<Attack> atkList = new List<Attack>();
            atkList.Add(attack);
            for (int i = 1; i < shadowArea; ++i) {
                Attack tempAttack = _initAttack(string.Empty, agent, null, 0f, delay);
                tempAttack.needHurtEffect = true;
                tempAttack.z = 0.001f;
                tempAttack.scale = 1.0f;
                tempAttack.faceDirection = agent.faceDirection;
                tempAttack.damage = attack.damage;
                AnimObj tempAnimObj = AnimObj.Init("Shadow", shadowDisplayPath, tempAttack, Vector3.zero, 0.0f);
                tempAnimObj.gameObject.SetActive(false);
                animObjList.Add(tempAnimObj);
                atkList.Add(tempAttack);
            }


            // Every attack, the main one included, gets a GhostShadow trail. Its OnAttackDestory
            // is chained onto onDestroyAttack, so Release also ends the trail.
            for (int i = 0; i < shadowArea; ++i) {
                GhostShadow gs = atkList[i].gameObject.AddComponent<GhostShadow>();
                gs.Init(atkList[i], "Yanna", "fly", 0.09f, 0.6f);
                atkList[i].onDestroyAttack += gs.OnAttackDestory;
            }


            // The main attack's first step ends immediately and hides the agent with SkillHideIn,
            // using the main shadow visual as the parameter.
            AttackStep step = AttackStep.Obtain(string.Empty, "VFX");
            step.path = AttackPath.Obtain(AttackPath.Type.Line, null, Vector2.down, 0f, AttackPath.EndCondition.Immediately);
            step.checker = DamageChecker.Obtain(DamageChecker.TargetType.Specified, agent, 0f, true, DamageChecker.Type.Circle, skillInfo.area);
            step.checker.InitialTime(false);
            step.handler = HeroActiveSkillHelper.SkillHideIn;
            step.handlerParam = animObj;
            step.onStartStep = delegate(Attack atkEntity) {
                GameObjectPool.Instantiate("Particles/hitEffect1Base", DFE.instance.transform, agent.transform.position);
                attack.SetCameraFocus(true, 0.2f, 0.06f);
            };
            attack.attackStep.Add(step);

            float orthogonalDistance = 0.0f;
            // The main dash stops 0.3 units short of the hero on the agent's side.
            float xAdjust = closedHero._x > agent._x ? -0.3f : 0.3f;
            Vector2 dashVector = new Vector2(closedHero._x + xAdjust - agent._x, closedHero._y - agent._y);

            // Shadow layout: odd indices go to one side and even indices to the other, stepping
            // out one layer every two shadows. For a left-side agent, i 3 gives layer 2 with
            // xRatio and yRatio of -1.2, which offsets the start by (-0.36, -0.48).
            for (int i = 1; i < atkList.Count; i++) {
                Attack tempAttack = atkList[i];

                int layerDistance = Mathf.CeilToInt(i * 0.5f);
                
                float yRatio = i % 2 == 0 ? 1.0f : -1.0f;
                float xRatio = agent.isLeft ? -1f : 1f;
                if (yRatio < 0.0f) {
                    yRatio *= 1.0f + 0.1f * layerDistance;
                    xRatio *= 1.0f + 0.1f * layerDistance;
                } else {
                    yRatio *= 1.0f - 0.1f * layerDistance;
                    xRatio *= 1.0f - 0.1f * layerDistance;
                }

                tempAttack.x = tempAttack._x + xRatio * 0.15f * layerDistance;
                tempAttack.y = tempAttack._y + yRatio * 0.2f * layerDistance;

                // The first two shadows aim slightly past the hero on the agent's side. Later
                // shadows aim slightly beyond it.
                float offsetX = i < 3 ? xRatio * -0.2f : xRatio * 0.1f;
                float offsetY = i < 3 ? yRatio * 0.1f : yRatio * 0.2f;
                // Only even indices have a positive yRatio, so this keeps the largest upward
                // spread. With five attacks, i 2 gives 0.18 and i 4 gives 0.32, and that widens
                // the main dash's hit rectangle.
                orthogonalDistance = Mathf.Max(yRatio * 0.2f * layerDistance, orthogonalDistance);

                //设定路径，刀光出现
                Vector2 dashVector2 = new Vector2(closedHero._x + offsetX - tempAttack._x, closedHero._y + offsetY - tempAttack._y);
                // Each shadow turns its visual on with SkillAnimOn, dashes, and then turns it off
                // with SkillAnimOff.
                AttackStep touchStep = AttackStep.Obtain(string.Empty, "VFX");
                touchStep.path = AttackPath.Obtain(AttackPath.Type.Line, null, Vector2.down, 0f, AttackPath.EndCondition.Immediately);
                touchStep.checker = DamageChecker.Obtain(DamageChecker.TargetType.Specified, agent, 0f, true, DamageChecker.Type.Rectangle, 20f, 10f);
                touchStep.checker.InitialTime(false);
                touchStep.handler = HeroActiveSkillHelper.SkillAnimOn;
                touchStep.handlerParam = animObjList[i];
                tempAttack.attackStep.Add(touchStep);

                //冲撞一阶段
                AttackStep runStep = AttackStep.Obtain(attackWss, "Yanna");
                runStep.path = AttackPath.Obtain(AttackPath.Type.Line, closedHero, dashVector2, skillInfo.speed, AttackPath.EndCondition.TargetExtend,
                                                 offsetX, offsetY);
                // Shadows drop their trail as soon as their dash ends.
                runStep.onFinishStep = delegate(Attack atkEntity) {
                    GhostShadow gsh = atkEntity.GetComponent<GhostShadow>();
                    gsh.Remove();
                };
                tempAttack.attackStep.Add(runStep);

                // The first two shadows retreat back along their dash, and the others continue
                // forward.
                Vector2 backVector = i < 3 ? -dashVector2 : dashVector2;
                AttackStep backStep = AttackStep.Obtain("skill", "Yanna");
                backStep.path = AttackPath.Obtain(AttackPath.Type.Line, null, backVector, 0f, AttackPath.EndCondition.Time, 2.88f);
                backStep.checker = DamageChecker.Obtain(DamageChecker.TargetType.Specified, agent, 0f, true, DamageChecker.Type.Rectangle, 20f, 10f);
                backStep.checker.InitialTime(false);
                backStep.handler = HeroActiveSkillHelper.SkillAnimOff;
                backStep.handlerParam = animObjList[i];
                tempAttack.attackStep.Add(backStep);
            }
            // The main dash deals attack.damage in a rectangle, whose second size is widened by
            // orthogonalDistance so that the spread shadows are covered. Its trail pauses when the
            // dash ends.
            AttackStep runStep1 = AttackStep.Obtain(attackWss, "Yanna");
            runStep1.path = AttackPath.Obtain(AttackPath.Type.Line, closedHero, dashVector, skillInfo.speed, AttackPath.EndCondition.TargetExtend,
                                              xAdjust);
            runStep1.checker = DamageChecker.Obtain(attackTargetType, null, attack.damage, false, DamageChecker.Type.Rectangle, skillInfo.area, skillInfo.area + orthogonalDistance);
            runStep1.onStartStep = delegate (Attack atkEntity) {
                SoundManager.PlaySFX("Sounds/sfx/skill_1002_trigger_1");
            };
            runStep1.onFinishStep = delegate(Attack atkEntity) {
                GhostShadow gs2 = atkEntity.GetComponent<GhostShadow>();
                gs2.Pause();
            };
            attack.attackStep.Add(runStep1);

            AttackStep hideStep = AttackStep.Obtain("skill", "Yanna");
            hideStep.path = AttackPath.Obtain(AttackPath.Type.Line, null, dashVector, 0f, AttackPath.EndCondition.Time, 2.88f);
            // Finishing hit: level-scaled damage plus 30% of the hero's max hp above its base hp
            // for its level. With max hp 1200 and base hp 1000, the bonus is 60.
            int finalDamage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(skillInfo.damage, skillInfo.damage_add, agent.skillLv));
            float beforeDashHp = (float)closedHero.maxHp;
            var entityInfo = Singleton<HeroUpgradeProperty>.Instance.GetHeroEnetityWithLV((int)closedHero.troopId, (int)closedHero.level);
            float afterDashHp = (int)entityInfo.hp;
            entityInfo.Release();
            float lostHpAfterDash = beforeDashHp - afterDashHp;
            finalDamage += Mathf.CeilToInt(lostHpAfterDash * 0.3f);
            hideStep.checker = DamageChecker.Obtain(DamageChecker.TargetType.Specified, closedHero, finalDamage, true, DamageChecker.Type.Rectangle, 20f, 10f);
            hideStep.checker.InitialTime(false);
            hideStep.handler = HeroActiveSkillHelper.SkillCameraFollowOff;
            hideStep.handlerParam = attack;
            // After the 2.88 s hold, the trail resumes and the camera is unlocked.
            hideStep.onFinishStep = delegate(Attack atkEntity) {
                GhostShadow gs3 = atkEntity.GetComponent<GhostShadow>();
                gs3.Resume();
                GameCamera.instance.SkillUnlockCamera((int)agent.playerID);
            };
            attack.attackStep.Add(hideStep);

            // Continues forward for 4 units past the hero, still dealing dash damage.
            AttackStep runStep2 = AttackStep.Obtain(attackWss, "Yanna");
            runStep2.path = AttackPath.Obtain(AttackPath.Type.Line, null, dashVector, skillInfo.speed, AttackPath.EndCondition.Distance, 4f);
            runStep2.checker = DamageChecker.Obtain(attackTargetType, null, attack.damage, false, DamageChecker.Type.Rectangle, skillInfo.area, skillInfo.area + orthogonalDistance);
            attack.attackStep.Add(runStep2);
            // The return dash enters 4 units behind the agent along the dash line and runs until
            // it reaches the agent.
            var backDashVector = dashVector.normalized * -4.0f;
            AttackStep runStep3 = AttackStep.Obtain(attackWss, "Yanna");
            runStep3.path = AttackPath.Obtain(AttackPath.Type.Line, agent, dashVector, skillInfo.speed, AttackPath.EndCondition.Target);
            runStep3.path.SetEnterPos(agent._x + backDashVector.x, agent._y + backDashVector.y, 0.001f);
            runStep3.checker = DamageChecker.Obtain(attackTargetType, null, attack.damage, false, DamageChecker.Type.Rectangle, skillInfo.area, skillInfo.area + orthogonalDistance);
            attack.attackStep.Add(runStep3);

            // The final step shows the agent again with SkillHideOut, using the same visual that
            // was hidden in step one.
            AttackStep showStep = AttackStep.Obtain(string.Empty, "VFX");
            showStep.path = AttackPath.Obtain(AttackPath.Type.Line, null, dashVector, 0f, AttackPath.EndCondition.Immediately);
            showStep.checker = DamageChecker.Obtain(DamageChecker.TargetType.Specified, agent, 0f, true, DamageChecker.Type.Circle, skillInfo.area);
            showStep.checker.InitialTime(false);
            showStep.handler = HeroActiveSkillHelper.SkillHideOut;
            showStep.handlerParam = animObj;
            attack.attackStep.Add(showStep);
        } else if (skillInfo.skillID == ActiveSkillInfo.ACT_SKI_SHURIKEN) {
            // Size grows with evolution: scale 1.2, 1.6, then 2 for tier 3 and above. The start is
            // pushed forward by scale × 0.2.
            if (evolveLv == 1) {
                attack.scale = 1.2f;
            } else if (evolveLv == 2) {
                attack.scale = 1.6f;
            } else {
                attack.scale = 2f;
            }
            attack.faceDirection = agent.faceDirection;
            attack.x = attack._x + attack.scale * 0.2f;
            attack.SetPosition();

            // The search runs after the attack has been positioned. If no hero is found, the
            // attack is released and null is returned.
            var target = HeroActiveSkillHelper.FindClosedEnemyHero(agent);
            if (target == null) {
                attack.Release();
                return null;
            }
            attackWss = "shuriken";

            attack.damage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(skillInfo.damage, skillInfo.damage_add, agent.skillLv));
            Vector2 vector = new Vector2(target._x - agent._x, target._y - agent._y);
            DamageChecker.TargetType targetType = agent.isLeft ? DamageChecker.TargetType.EnemyHero
                                                                 : DamageChecker.TargetType.CommonEnemy;
            attack.SetCameraFocus(true, 0.5f, 0.06f);

            AttackStep step = AttackStep.Obtain(attackWss, "VFX");
            // Flight time equals distance over speed and is given to the trail effect, so the
            // trail lasts as long as the flight.
            float time = vector.magnitude / skillInfo.speed;
            step.path = AttackPath.Obtain(AttackPath.Type.Line, target, vector, skillInfo.speed, AttackPath.EndCondition.TargetExtend);
            step.checker = DamageChecker.Obtain(targetType, null, attack.damage, false, DamageChecker.Type.Circle, skillInfo.area);
            step.onStartStep = delegate(Attack atkEntity) {
                GameCamera.instance.SkillSetPPM((int)agent.playerID, 200f);
                ShurikenTrail shurikenTrail = null;
                if (evolveLv == 1) {
                    shurikenTrail = GameObjectPool.Instantiate<ShurikenTrail>("Particles/arcaneMissileBase_small", atkEntity.transform);
                } else if (evolveLv == 2) {
                    shurikenTrail = GameObjectPool.Instantiate<ShurikenTrail>("Particles/arcaneMissileBase_middle", atkEntity.transform);
                } else if (evolveLv == 3) {
                    shurikenTrail = GameObjectPool.Instantiate<ShurikenTrail>("Particles/arcaneMissileBase_big", atkEntity.transform);
                }
                shurikenTrail.Play(atkEntity, time);
                SoundManager.PlaySFX("Sounds/sfx/skill_1003_effect_1");
            };
            attack.attackStep.Add(step);
              
            // On arrival, silences the target. The duration comes from the evolution parameter for
            // the current skill level. The trail is then destroyed and the camera unlocked.
            AttackStep hitStep = AttackStep.Obtain(string.Empty, "VFX");
            hitStep.path = AttackPath.Obtain(AttackPath.Type.Line, null, vector, 0f, AttackPath.EndCondition.Immediately);
            hitStep.checker = DamageChecker.Obtain(DamageChecker.TargetType.Specified, target, 0f, true, DamageChecker.Type.Circle, skillInfo.area);
            hitStep.checker.InitialTime(false);
            hitStep.handler = HeroActiveSkillHelper.SkillSilence;
            hitStep.handlerParam = (float)skillInfo.evo_real_param[agent.skillLv - 1];
            hitStep.onFinishStep = delegate(Attack atkEntity) {
                GameCamera.instance.SkillUnlockCamera((int)agent.playerID);
                ShurikenTrail shurikenTrail = atkEntity.GetComponentInChildren<ShurikenTrail>();
                if (shurikenTrail != null) {
                    GameObject.Destroy(shurikenTrail.gameObject);
                }
            };
            attack.attackStep.Add(hitStep);
              
        } else if(skillInfo.skillID == ActiveSkillInfo.ACT_SKI_SWORD_SPIRIT) {
            // Sword spirit: one attack per blade, with the count taken from the evolution
            // parameter. The blades fly straight ahead for skillInfo.range.
            var attackCount = (int)(float)skillInfo.evo_real_param[agent.skillLv - 1];
            Vector2 directVector = agent.isLeft ? Vector2.right : Vector2.left;
            DamageChecker.TargetType targetType = agent.isLeft ? DamageChecker.TargetType.EnemyHero
                                                                 : DamageChecker.TargetType.CommonEnemy;

            attackWss = string.Empty;
            attack.SetCameraFocus(true, 0.3f, 0.08f);

            var attackList = new List<Attack>();
            attackList.Add(attack);
            for (int i = 1; i < attackCount; ++i) {
                var tempAttack = _initAttack(string.Empty, agent, null, 0f, delay);
                tempAttack.needHurtEffect = true;
                attackList.Add(tempAttack);
            }
            for (int i = 0; i < attackList.Count; i++) {
                Attack tempAttack = attackList[i];

                tempAttack.damage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(skillInfo.damage, skillInfo.damage_add, agent.skillLv));
                tempAttack.z = agent.z;
                AttackStep step = AttackStep.Obtain(attackWss, "VFX");
                float range = (float)skillInfo.range;
                skillInfo.speed = 3.9f;
                step.path = AttackPath.Obtain(AttackPath.Type.Line, null, directVector, skillInfo.speed, AttackPath.EndCondition.Distance, range);
                // Only the first blade carries a checker and unlocks the camera. Its rectangle
                // grows by 0.1 per extra blade, so five blades add 0.4 to the area.
                if (i == 0) {
                    step.checker = DamageChecker.Obtain(targetType, null, tempAttack.damage, false, DamageChecker.Type.Rectangle,
                                                        skillInfo.area, (attackList.Count - 1) * 0.5f * 0.2f + skillInfo.area);
                    step.onFinishStep = delegate(Attack atkEntity) {
                        GameCamera.instance.SkillUnlockCamera((int)agent.playerID);
                    };
                }
                // Each blade spawns its effect under a holder object that is destroyed after 3 s.
                // The holder is rotated 180° when facing right. The blade prefab is chosen by
                // scale: above 1.5 gives blade_1, above 1.2 gives blade_2, and anything else gives
                // blade_3.
                step.onStartStep = delegate(Attack atkEntity) {
                    if (atkEntity == attack) {
                        GameCamera.instance.SkillSetPPM((int)agent.playerID, 140f);
                        SoundManager.PlaySFX("Sounds/sfx/skill_1004_effect_1");
                    }
                    
                    var bombObj = new GameObject();
                    GameObject.Destroy(bombObj, 3f);
                    bombObj.transform.SetParent(DFE.instance.transform);
                    atkEntity.SetPosition();
                    bombObj.transform.position = atkEntity.transform.position;
                    if (atkEntity.faceDirection > 0f) {
                        bombObj.transform.localRotation = Quaternion.Euler(new Vector3(0f, 180f, 0f));
                    }
                    GameObject obj = null;
                    if (atkEntity.scale > 1.5f) {
                        obj = GameObjectPool.Instantiate("Particles/blade_1", bombObj.transform);
                    } else if (atkEntity.scale > 1.2f) {
                        obj = GameObjectPool.Instantiate("Particles/blade_2", bombObj.transform);
                    } else {
                        obj = GameObjectPool.Instantiate("Particles/blade_3", bombObj.transform);
                    }
                    var anim = obj.GetComponent<Animation>();
                    if (anim != null) {
                        anim.Play();
                    }
                };
                tempAttack.attackStep.Add(step);

                // Blade layout: layer = ceil(i / 2). Odd indices shrink their offset by 5% per
                // layer, and even ones grow it by 15%, with x cut to 40% in the first layer.
                int layerDistance = Mathf.CeilToInt(i * 0.5f);
                float yRatio = i % 2 == 0 ? 1.0f : -1.0f;
                float xRatio = agent.isLeft ? -1f : 1f;
                if (yRatio < 0.0f) {
                    yRatio *= 1.0f - 0.05f * layerDistance;
                    xRatio *= 1.0f - 0.05f * layerDistance;
                } else {
                    yRatio *= 1.0f + 0.15f * layerDistance;
                    xRatio *= 1.0f + 0.15f * layerDistance;
                    if (layerDistance == 1) {
                        xRatio *= 0.4f;
                    }
                }
                tempAttack.x = tempAttack._x + xRatio * 0.15f * layerDistance;
                tempAttack.y = tempAttack._y + yRatio * 0.2f * layerDistance;

                // Scale falls by 20% per layer from 1.7. i 0 gives 1.7 (blade_1), i 1 and 2 give
                // 1.36 (blade_2), and i 3 and 4 give 1.02 (blade_3).
                tempAttack.scale = (1.0f - 0.2f * layerDistance) * 1.7f;
                tempAttack.faceDirection = tempAttack.faceDirection;
            }
        } else if (skillInfo.skillID == ActiveSkillInfo.ACT_SKI_DRAGON) {
            // Dragon: one attack per head. The count is the evolution parameter rounded to an
            // integer. All heads start 0.3 ahead of and 0.3 above the agent.
            var dragonHeadCount = Mathf.RoundToInt((float)skillInfo.evo_real_param[agent.skillLv - 1]);
            var atkList = new List<Attack>();
            Vector2 directVec = agent.isLeft ? Vector2.right : Vector2.left;
            DamageChecker.TargetType targetType = agent.isLeft ? DamageChecker.TargetType.EnemyHero
                                                                 : DamageChecker.TargetType.CommonEnemy;
            attack.SetCameraFocus(true, 0.4f, 0.05f);
            attack.needHurtEffect = true;
            attack.damage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(skillInfo.damage, skillInfo.damage_add, agent.skillLv));
            attack.z = agent.z;
            atkList.Add(attack);

            var offVec = agent.isLeft ? 0.3f : -0.3f;
            attack.y = agent._y + 0.3f;
            attack.x = agent._x + offVec;
            attack.SetPosition();

            for (int i = 1; i < dragonHeadCount; ++i) {
                var atkObj = _initAttack(string.Empty, agent, null, 0f, delay);
                atkObj.needHurtEffect = true;
                atkObj.damage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(skillInfo.damage, skillInfo.damage_add, agent.skillLv));
                atkObj.z = agent.z;
                atkList.Add(atkObj);

                atkObj.y = attack._y;
                atkObj.x = attack._x;
                atkObj.SetPosition();
            }

            // Horizontal window the DragonFly path works in: from 0.5 to 2.5 units ahead of the
            // agent on its facing side. The vertical values start from agent.z.
            var startOffX = agent.isLeft ? agent._x + 0.5f : agent._x - 2.5f;
            var endOffX = agent.isLeft ? agent._x + 2.5f : agent._x - 0.5f;
            var offLocalY = agent.z + 0.5f;
            var offLocalEndY = agent.z + 1.5f;
            var finalTime = skillInfo.paramDic.GetValue<float>("time");
            // Per-head anchor points ahead of the agent for one to four heads. For any other
            // count, the entries keep their default zero vector.
            Vector2[] randPosVec = new Vector2[atkList.Count];
            if (atkList.Count == 1) {
                randPosVec[0] = new Vector2(directVec.x * 0.5f + attack._x, attack._y);
            } else if (atkList.Count == 2) {
                randPosVec[0] = new Vector2(directVec.x * 1.0f + attack._x, attack._y + 0.5f);
                randPosVec[1] = new Vector2(directVec.x * 1.0f + attack._x, attack._y - 0.5f);
            } else if (atkList.Count == 3) {
                randPosVec[0] = new Vector2(directVec.x * 1.2f + attack._x, attack._y);
                randPosVec[1] = new Vector2(directVec.x * 1.0f + attack._x, attack._y + 0.5f);
                randPosVec[2] = new Vector2(directVec.x * 1.0f + attack._x, attack._y - 0.5f);
            } else if(atkList.Count == 4) {
                randPosVec[0] = new Vector2(directVec.x * 1.1f + attack._x, attack._y - 0.15f);
                randPosVec[1] = new Vector2(directVec.x * 1.1f + attack._x, attack._y + 0.15f);
                randPosVec[2] = new Vector2(directVec.x * 1.0f + attack._x, attack._y + 0.5f);
                randPosVec[3] = new Vector2(directVec.x * 1.0f + attack._x, attack._y - 0.5f);
            }
            float interval = skillInfo.paramDic.GetValue<float>("interval");
            for (int i = 0; i < atkList.Count; ++i) {
                var atkObj = atkList[i];
                //AI移动
                AttackStep step = AttackStep.Obtain(attackWss, "VFX");                
                step.path = AttackPath.Obtain(AttackPath.Type.DragonFly, null, directVec, 2.4f,
                                              AttackPath.EndCondition.Custom, startOffX, endOffX, offLocalY, offLocalEndY, finalTime,
                                              randPosVec[i].x, randPosVec[i].y, (float)skillInfo.range);
                // Seed built only from the room's created value, netId and troopId. With created
                // 100, netId 2 and troopId 3, integer math gives 106 / 6 = 17, times 4 plus 9 =
                // 77. Shifting left by i × i then gives 77, 154 and 1232 for heads 0 to 2.
                int baseRandomInt = Mathf.CeilToInt((((Singleton<RoomData>.Instance.created + (int)agent.netId * (int)agent.netId + (int)agent.netId) /
                                                     ((int)agent.netId + (int)agent.troopId + 1)) * ((int)agent.troopId + 1) + 9) << i * i);
                step.path.ran = new RandomIns(baseRandomInt);
                // Repeated circle damage, re-applied at the "interval" parameter.
                step.checker = DamageChecker.Obtain(targetType, null, attack.damage, true, DamageChecker.Type.Circle, skillInfo.area);
                step.checker.InitialTime(true, interval, false);
                GameObject body = null;
                GameObject fire = null;
                // At start, each head moves next to the agent and gets its dragon visual, fire and
                // body particles. Only the main attack adds the black hole effect, the zoom and
                // the sound.
                step.onStartStep = delegate(Attack atkEntity) {
                    Vector3 pos = agent.isLeft ? agent.transform.position + new Vector3(0.5f, 0.05f, 0.0f) :
                                                       agent.transform.position + new Vector3(-0.5f, 0.05f, 0.0f);
                    atkEntity.y = atkEntity._y + 0.27f;
                    atkEntity.x = pos.x;

                    if (atkEntity == attack) {
                        GameObjectPool.Instantiate("Particles/blackHoleBase", DFE.instance.transform, atkEntity.transform.position + Vector3.down * 0.2f);
                        GameCamera.instance.SkillSetPPM((int)agent.playerID, 200f);
                        SoundManager.PlaySFX("Sounds/sfx/skill_1005_effect_1");
                    }
                    float dragonFaceDirection = -1f;
                    Vector3 offset = new Vector3(0.0f, 0.0f, -0.2f);
                    AnimObj animObj = AnimObj.Init("VFX", "dragon_head_up", atkEntity, offset, 0f);
                    animObj.transform.position = pos + offset;
                    animObj.InitDragonBody("dragon_head_up", "dragon_head_up", 1, dragonFaceDirection);

                    animObj.isOver = true;
                    fire = GameObjectPool.Instantiate("Particles/fireBreathBase", animObj.transform, new Vector3(0.14f, 0f, -0.009f));
                    body = GameObjectPool.Instantiate("Particles/dragon", animObj.transform, new Vector3(0f, 0f, 0.5f));
                    var pc = body.GetComponent<ParticleVector>();
                    if (pc != null) {
                        pc.Play();
                    }                    
                    GameCamera.instance.SkillUnlockCamera((int)agent.playerID);
                };
                atkObj.attackStep.Add(step);
                

                AttackStep endStep = AttackStep.Obtain(string.Empty, "VFX");
                endStep.path = AttackPath.Obtain(AttackPath.Type.Line, null, directVec, 0f,
                                                AttackPath.EndCondition.Immediately);
                endStep.checker = DamageChecker.Obtain(targetType, null, 0f, false, DamageChecker.Type.Rectangle,
                                                        2f, 1f);
                endStep.checker.InitialTime(false);
                // At the end, the body particles are moved up to the visual's parent so they
                // outlive it, and are destroyed after 1.5 s. The fire is removed at once.
                endStep.onStartStep = delegate (Attack atkEntity) {
                    GameObjectPool.Instantiate("Particles/blackHoleBase", DFE.instance.transform, atkObj.transform.position + Vector3.down * 0.2f);
                    if (body != null) {
                        body.transform.SetParent(body.transform.parent.parent);
                        GameObject.Destroy(body, 1.5f);
                    }

                    if (fire != null) {
                        GameObject.Destroy(fire);
                    }
                };
                atkObj.attackStep.Add(endStep);
            }

        } else if (skillInfo.skillID == ActiveSkillInfo.ACT_SKI_TORNADO) {
            attackWss = string.Empty;
            attack.damage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(skillInfo.damage, skillInfo.damage_add, agent.skillLv));
            attack.z = agent.z;
            Vector2 directVec = agent.isLeft ? Vector2.right : Vector2.left;
            DamageChecker.TargetType targetType = agent.isLeft ? DamageChecker.TargetType.EnemyHero
                                                                 : DamageChecker.TargetType.CommonEnemy;

            List<TornadoObj> attackVec = new List<TornadoObj>();
            // Tornado objects per evolution tier. Tier 1 gives one at the centre, tier 2 gives two
            // orbiting 180° apart at 0.75 × area, and tier 3 gives three 120° apart at the full
            // area. Any other tier creates none.
            int attackType = evolveLv;
            if (attackType == 1) {
                var atkObj = GameObjectPool.Instantiate<TornadoObj>("Particles/Skill_Tornado_v3", DFE.instance.transform, new Vector3(1000f, 1000f));
                atkObj.Init(attack, 0f, 0f, 0f, delay);
                attackVec.Add(atkObj);
            } else if (attackType == 2) {
                var atkObj = GameObjectPool.Instantiate<TornadoObj>("Particles/Skill_Tornado_v3", DFE.instance.transform, new Vector3(1000f, 1000f));
                atkObj.Init(attack, skillInfo.area * 0.75f, 0f, 360f, delay);
                var atkObj2 = GameObjectPool.Instantiate<TornadoObj>("Particles/Skill_Tornado_v3", DFE.instance.transform, new Vector3(1000f, 1000f));
                atkObj2.Init(attack, skillInfo.area * 0.75f, 180f, 360f, delay);
                attackVec.Add(atkObj);
                attackVec.Add(atkObj2);
            } else if (attackType == 3) {
                var atkObj1 = GameObjectPool.Instantiate<TornadoObj>("Particles/Skill_Tornado_v3", DFE.instance.transform, new Vector3(1000f, 1000f));
                atkObj1.Init(attack, skillInfo.area, 0f, 360f, delay);
                var atkObj2 = GameObjectPool.Instantiate<TornadoObj>("Particles/Skill_Tornado_v3", DFE.instance.transform, new Vector3(1000f, 1000f));
                atkObj2.Init(attack, skillInfo.area, 120f, 360f, delay);
                var atkObj3 = GameObjectPool.Instantiate<TornadoObj>("Particles/Skill_Tornado_v3", DFE.instance.transform, new Vector3(1000f, 1000f));
                atkObj3.Init(attack, skillInfo.area, 240f, 360f, delay);
                attackVec.Add(atkObj1);
                attackVec.Add(atkObj2);
                attackVec.Add(atkObj3);
            }


            // Each tornado starts fading at 90% of the flight time plus the delay, over the last
            // 10%. With range 6 and speed 3, that is at 1.8 s + delay, over 0.2 s.
            float duration = skillInfo.range / skillInfo.speed;
            foreach (var atkTempObj in attackVec) {
                var pc = atkTempObj.GetComponent<ParticleVector>();
                if (pc != null) {
                    pc.Play();
                    pc.SetFadeOut(duration * 0.9f + delay, 0.1f * duration);
                }
            }
            attack.SetCameraFocus(true, 0.5f, 0.06f);
            
            AttackStep step = AttackStep.Obtain(attackWss, "VFX");
            float range = (float)skillInfo.range;
            step.path = AttackPath.Obtain(AttackPath.Type.Line, null, directVec, skillInfo.speed,
                                              AttackPath.EndCondition.Distance, range);
            // Radius grows with the tier: area × 1, 1.5 or 2 for tiers 1, 2 and 3.
            step.checker = DamageChecker.Obtain(targetType, null, attack.damage, false, DamageChecker.Type.Circle, skillInfo.area * (1f + (attackType - 1) / 2f));
            step.onStartStep = delegate(Attack atkEntity) {
                GameCamera.instance.SkillSetPPM((int)agent.playerID, 200f);
                SoundManager.PlaySFX("Sounds/sfx/skill_1007_effect_1");
            };
            step.onFinishStep = delegate (Attack atkEntity) {
                GameCamera.instance.SkillUnlockCamera((int)agent.playerID);
            };
            attack.attackStep.Add(step);

            // The tornado objects are handed to SkillTornadoHide as its parameter when the step
            // ends.
            attack.SetEndHandler(HeroActiveSkillHelper.SkillTornadoHide, attackVec);

        } else if (skillInfo.skillID == ActiveSkillInfo.ACT_SKI_GATE_OF_BABYLON) {
            // Gate of Babylon: one attack per shot. Each shot runs its own AttackInRow logic from
            // an impact point 0.35 units behind the agent.
            int shootingCount = (int)(float)skillInfo.evo_real_param[agent.skillLv - 1];
            float shutDelayTime = 0.05f;
            float impactX = agent.isLeft ? agent.transform.position.x - 0.35f : agent.transform.position.x + 0.35f;
            Vector2 vec = agent.isLeft ? Vector2.right : Vector2.left;

            float perDamage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(skillInfo.damage, skillInfo.damage_add, agent.skillLv));
            float time = skillInfo.paramDic.GetValue<float>("time");

            // Shared logic parameters. The last entry is half the total stagger, so ten shots at
            // 0.05 s give 0.25.
            float[] paramArray = {impactX, agent._y, 0.15f, (shootingCount * shutDelayTime) * 0.5f};
            for (int i = 0; i < shootingCount; ++i) {
                // Shot 0 reuses the primary attack. The others are new pooled attacks with the
                // same per-shot damage.
                Attack tempAttack = i == 0 ? attack : _initAttack(string.Empty, agent, null, perDamage, delay);
                tempAttack.damage = Mathf.FloorToInt(ActiveSkillInfo.RealValue(skillInfo.damage, skillInfo.damage_add, agent.skillLv));
                float rotate = UnityEngine.Random.Range(0.0f, 1f);
                // The first shot runs 2 s shorter than the others, and every step lasts 3 s longer
                // than its logic time.
                float currentTime = i == 0 ? time - 2f : time;

                AttackStep step = AttackStep.Obtain(string.Empty, "VFX");
                AttackInRow logic = new AttackInRow();
                logic.Init(agent, "lighting_arrow", perDamage, skillInfo.speed, skillInfo.range, skillInfo.area,
                           currentTime, paramArray, rotate);
                step.path = AttackPath.Obtain(AttackPath.Type.Line, null, vec, 0f, AttackPath.EndCondition.Time,
                                              currentTime + 3f);
                step.logic = logic;
                // Only the first shot drives the camera. When its step ends, it unlocks the camera
                // and plays the agent's "skill_out" animation state.
                if (i == 0) {
                    logic.SetCameraFocus(true);
                    step.onStartStep = delegate(Attack atkEntity) {
                        GameCamera.instance.SkillSetPPM((int)agent.playerID, 200f);
                    };
                    step.onFinishStep = delegate(Attack atkEntity) {
                        GameCamera.instance.SkillUnlockCamera((int)agent.playerID);
                        AnimState leaveState = atkEntity.agent.GetOtherState() as AnimState;
                        if (leaveState != null) {
                            leaveState.Init(atkEntity.agent, "skill_out");
                            leaveState.SetTime(-1.0f);
                            leaveState.Enter();
                        }
                    };
                } else {
                    logic.SetCameraFocus(false);
                }
                tempAttack.attackStep.Add(step);
                // Every shot attack is parked at (-1000, -1000). The logic object, not the attack
                // position, places the effects.
                tempAttack.x = -1000;
                tempAttack.y = -1000;
            }
        }
        return attack;
    }
}
