using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The troop AI. Each logic step it keeps a target in range or takes the nearest one (a healer: the
/// nearest wounded ally), walks to it until it is within range (heroes hold their ground), then
/// strikes once per weapon period. Positions and times are in fixed point (thousandths), so every
/// client takes the same steps.
/// </summary>
public class TroopNormal : MainBehaviour
{
    /// <summary>
    /// armorTypeID of heavy armour, which takes damage2; any other value is light armour and takes
    /// damage1.
    /// </summary>
    public const int HEAVY_ARMOR = 1;

    private static Stack<TroopNormal> _pool = new Stack<TroopNormal>();

    private int _weaponTimer;       // ms until the next strike may start
    private int _weaponSpeedFixed;  // ms between two strikes

    public TroopNormal()
    {
    }

    public static TroopNormal Obtain()
    {
        return _pool.Count > 0 ? _pool.Pop() : new TroopNormal();
    }

    public override void Init(Troop troop, EnetityInfo info)
    {
        base.Init(troop, info);
        _weaponTimer = 0;
        _weaponSpeedFixed = troop.weaponSpeedFixed;
    }

    public override void Release()
    {
        _target = null;
        _pool.Push(this);
    }

    public override void OnWeaponSpeedChanged(int weaponSpeedFixed)
    {
        // The wait already running changes in step: half the speed doubles what is left of it.
        if (_weaponSpeedFixed > 0)
        {
            _weaponTimer = (int)((long)_weaponTimer * weaponSpeedFixed / _weaponSpeedFixed);
        }
        _weaponSpeedFixed = weaponSpeedFixed;
    }

    public override void Update(Troop troop, float deltaTime)
    {
        int dt = MyUtils.FloatToFixed(deltaTime);
        if (_weaponTimer > 0)
        {
            _weaponTimer -= dt;
        }
        if (_lockTime > 0)
        {
            _lockTime -= dt;
            return;
        }

        bool heal = troop.crtDamageType == Troop.DamageType.Heal;
        if (!IsValidTarget(troop, _target, heal) || !InRange(troop, _target))
        {
            // A target walked to is kept until a valid one is found, so the troop does not stop.
            Troop found = FindTarget(troop, heal);
            if (found != null || !IsValidTarget(troop, _target, heal))
            {
                _target = found;
            }
        }

        if (_target == null)
        {
            // A healer with nobody to heal keeps up with the front of its own side.
            Troop front = heal ? MyUtils.FindFirstTroop(troop.isLeft) : null;
            if (front != null && front != troop && !troop.isBoss && !InRange(troop, front))
            {
                MoveTo(troop, front, deltaTime);
            }
            else if (troop.isAnimOver)
            {
                troop.play("idle");
            }
            return;
        }

        if (InRange(troop, _target))
        {
            troop.FaceTarget();
            if (_weaponTimer <= 0)
            {
                Strike(troop, _target, heal);
                _weaponTimer = _weaponSpeedFixed;
            }
            else if (troop.isAnimOver)
            {
                troop.play("idle");
            }
        }
        else if (!troop.isBoss)
        {
            MoveTo(troop, _target, deltaTime);
        }
        else if (troop.isAnimOver)
        {
            troop.play("idle");
        }
    }

    /// <summary>
    /// Damage of one normal strike. damage1 hits light armour and damage2 heavy armour; the
    /// attacker's bonuses add up to one factor (general, against the armour kind, against heroes
    /// less the hero's own protection, less anti_attack); armor takes its share away. A critical
    /// hit (chance critical - anti_cri, from the attacker's seeded random) multiplies by
    /// Troop.criticalFactor - anti_cri_damage, never below 1.
    /// Example: damage1 10, attack_factor 0.2, light target with armor 0.1: 10 * 1.2 * 0.9 = 10.8.
    /// </summary>
    public static float GetDamage(Troop attacker, Troop target, out bool isCritical)
    {
        bool heavy = target.armorTypeID == HEAVY_ARMOR;
        float damage = heavy ? (float)attacker.damage2 : (float)attacker.damage1;
        float factor = 1f + attacker.attack_factor - attacker.anti_attack
            + (heavy ? attacker.attack_heavy_factor : attacker.attack_lite_factor);
        if (target.isBoss)
        {
            factor += attacker.attack_to_hero_factor - target.anti_attack_to_hero_factor;
        }
        damage *= Mathf.Max(0f, factor) * Mathf.Max(0f, 1f - target.armor);

        float chance = (float)attacker.critical - (float)target.anti_cri;
        isCritical = chance > 0f && attacker.ran.Range(0, 1000) < chance * 1000f;
        if (isCritical)
        {
            damage *= Mathf.Max(1f, (float)Troop.criticalFactor - (float)target.anti_cri_damage);
        }
        return damage;
    }

    /// <summary>
    /// A strike is an Attack: an enemy may dodge it when its dodge beats the attacker's
    /// anti_dodge; a healer's strike heals its ally by damage1.
    /// </summary>
    private void Strike(Troop troop, Troop target, bool heal)
    {
        bool isCritical = false;
        float damage = heal ? (float)troop.damage1 : GetDamage(troop, target, out isCritical);
        bool isDodge = !heal && (float)target.dodge - (float)troop.anti_dodge > 0f;
        string wss = troop.isLongRange ? (string)troop.hwss : (string)troop.wss;

        troop.play("attack");
        troop.PlayAttackSfx();
        Attack.InitAttackNormal(wss, troop, target, damage, isCritical, 0f, null, isDodge, troop.crtDamageType);
    }

    private static bool IsValidTarget(Troop troop, Troop target, bool heal)
    {
        if (target == null || target == troop || !target.isAlive || target.untargetable)
        {
            return false;
        }
        return !heal || target.hp < target.maxHp;
    }

    /// <summary>
    /// The nearest valid troop; one already doomed by the damage on its way (willDie) only when
    /// there is no other.
    /// </summary>
    private static Troop FindTarget(Troop troop, bool heal)
    {
        List<Troop> list = heal ? troop.flagList : troop.targetList;
        Troop best = null;
        Troop spare = null;
        long bestDistance = long.MaxValue;
        long spareDistance = long.MaxValue;
        for (int i = 0; i < list.Count; i++)
        {
            Troop t = list[i];
            if (!IsValidTarget(troop, t, heal))
            {
                continue;
            }
            long d = Distance2(troop, t);
            if (!heal && t.willDie)
            {
                if (d < spareDistance)
                {
                    spare = t;
                    spareDistance = d;
                }
            }
            else if (d < bestDistance)
            {
                best = t;
                bestDistance = d;
            }
        }
        return best != null ? best : spare;
    }

    private static long Distance2(Troop a, Troop b)
    {
        long dx = b._fixedX - a._fixedX;
        long dy = b._fixedY - a._fixedY;
        return dx * dx + dy * dy;
    }

    private static bool InRange(Troop troop, Troop target)
    {
        long range = MyUtils.FloatToFixed(troop.range);
        return Distance2(troop, target) <= range * range;
    }

    /// <summary>
    /// One step of moveSpeed toward the other troop, never past it, then out of allies closer
    /// than Troop.spacing.
    /// </summary>
    private static void MoveTo(Troop troop, Troop other, float deltaTime)
    {
        float dx = other._fixedX - troop._fixedX;
        float dy = other._fixedY - troop._fixedY;
        float length = Mathf.Sqrt(dx * dx + dy * dy);
        float step = Mathf.Min(Mathf.CeilToInt(troop.moveSpeedFixed * deltaTime), length);
        if (step > 0f)
        {
            troop.fixedX = troop._fixedX + Mathf.RoundToInt(dx / length * step);
            troop.fixedY = troop._fixedY + Mathf.RoundToInt(dy / length * step);
            Separate(troop);
        }
        troop.FaceTarget(other);
        troop.play("walk");
    }

    /// <summary>
    /// Moves the troop half the overlap away from each live ally (heroes aside) within spacing;
    /// one on the very same spot is sidestepped up or down by the parity of netId.
    /// </summary>
    private static void Separate(Troop troop)
    {
        List<Troop> allies = troop.flagList;
        for (int i = 0; i < allies.Count; i++)
        {
            Troop other = allies[i];
            if (other == troop || other.isBoss || !other.isAlive)
            {
                continue;
            }
            int ox = troop._fixedX - other._fixedX;
            int oy = troop._fixedY - other._fixedY;
            long d2 = (long)ox * ox + (long)oy * oy;
            if (d2 >= Troop.spacing2_i)
            {
                continue;
            }
            if (d2 == 0)
            {
                troop.fixedY = troop._fixedY + ((troop.netId & 1) == 0 ? Troop.spacing_i : -Troop.spacing_i) / 2;
                continue;
            }
            float d = Mathf.Sqrt(d2);
            float push = (Troop.spacing_i - d) * 0.5f;
            troop.fixedX = troop._fixedX + Mathf.RoundToInt(ox / d * push);
            troop.fixedY = troop._fixedY + Mathf.RoundToInt(oy / d * push);
        }
    }
}
