/*
 * Holds a troop untargetable for ENTER_TIME seconds while an effect plays under it. Init must run
 * before Enter; Update marks the state over when the timer runs out, and Leave restores targeting
 * and drops the effect.
 */
using UnityEngine;

/// <summary>
/// A summoned troop's entrance: it stands in an effect and cannot be targeted for a moment.
/// </summary>
public class SpecialEnterState : StateBase
{
    private const float ENTER_TIME = 0.5f;

    private Troop target;
    private string effectPath;
    private GameObject effect;
    private float timer;

    public SpecialEnterState()
    {
    }

    public void Init(Troop troop, string effectPath)
    {
        target = troop;
        this.effectPath = effectPath;
        // Priority 10 lets this state replace any current state of priority 10 or less.
        _priority = 10;
    }

    public override void Enter()
    {
        _isOver = false;
        // Each Enter restarts the countdown, so a reused pooled state runs the full half second.
        timer = ENTER_TIME;
        target.UntargetableIn();
        target.play("idle");
        effect = GameObjectPool.Instantiate(effectPath, target.transform, Vector3.zero);
        ParticleVector pv = effect.GetComponent<ParticleVector>();
        if (pv != null)
        {
            pv.Play();
        }
    }

    public override void Update(float deltaTime)
    {
        timer -= deltaTime;
        if (timer <= 0f)
        {
            _isOver = true;
        }
    }

    public override void Leave()
    {
        target.UntargetableOut();
        if (effect != null)
        {
            GameObject.Destroy(effect, 1f);
            effect = null;
        }
    }

    protected override void Reset()
    {
        base.Reset();
        target = null;
        effect = null;
    }
}
