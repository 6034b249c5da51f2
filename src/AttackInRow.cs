/// <summary>
/// Moves an attack to random spots inside an area and fires sideways projectiles from it until
/// keepTime runs out. Init supplies the owner, damage, area and timings, and it must run before
/// Begin. Begin places the attack and creates a hidden ripple effect. Each Update counts down an
/// initial delay and then keepTime. Whenever the shot timer expires, it calls Flash to move the
/// attack and Shoot to spawn a new three-step Attack there.
/// </summary>
public class AttackInRow : AttackLogicBase
{
    const float INTERVAL_MIN = 1f;
    const float INTERVAL_MAX = 2f;
    const float FLASH_INTERVAL_MIN = 2.5f;
    const float FLASH_INTERVAL_MAX = 4.5f;

    bool isLeft;
    Troop fromHero;
    string wss;
    float damage;
    float speed;
    float range;
    float radius;
    float keepTime;
    /// <summary>
    /// area holds centre x, centre y, horizontal extent and vertical extent at indices 0 to 3, as
    /// Flash reads them.
    /// </summary>
    float[] area;
    float timer;
    float flash_timer;
    float delay_timer;
    ParticleVector vfx;
    float factorY;

    bool camera_focus;
    public AttackInRow()
        : base()
    { }

    #region public function
    public void SetCameraFocus(bool focus)
    {
        this.camera_focus = focus;
    }
    #endregion

    #region inherit
    public override void Begin(Attack agent)
    {
        // The first shot comes 1.5 to 2.5 seconds after Begin; camera focus replaces this with a
        // fixed 1.5.
        timer = UnityEngine.Random.Range(INTERVAL_MIN, INTERVAL_MAX) + 0.5f;
        flash_timer += UnityEngine.Random.Range(FLASH_INTERVAL_MIN, FLASH_INTERVAL_MAX) + 0.5f;
        if (camera_focus)
        {
            timer = 1.5f;
            flash_timer = 3f;
        }
        Flash(agent);
        // The ripple is parented to the agent and mirrored in x when the owner is not on the left;
        // it stays hidden until _shotEffect.
        vfx = GameObjectPool.Instantiate("Particles/ripple", agent.transform, UnityEngine.Vector3.zero).GetComponent<ParticleVector>();
        if (!isLeft)
            vfx.transform.localScale = new UnityEngine.Vector3(-1, 1, 1);
        vfx.gameObject.SetActive(false);
    }

    public override bool Update(Attack agent, float deltaTime)
    {
        delay_timer -= deltaTime;
        if (delay_timer > 0)
            return false;
        keepTime -= deltaTime;
        if (keepTime <= 0)
            return false;
        timer -= deltaTime;
        if (timer <= 0)
        {
            if (keepTime <= 0)
                return true;
            Flash(agent);
            Shoot(agent);
            // The next shot comes 1 to 2 seconds later, clamped to the remaining keepTime; for
            // example, keepTime 0.7 and a roll of 1.4 set timer to 0.7.
            timer += UnityEngine.Random.Range(INTERVAL_MIN, INTERVAL_MAX);
            if(keepTime < timer)
            {
                timer = keepTime;
            }
        }
        return false;
    }

    public override void End(Attack agent)
    {
        _endEffect();
    }
    #endregion

    #region private function
    void Shoot(Attack agent)
    {
        _shotEffect();
        Attack newAttack = Attack.InitEmpty(wss, fromHero, damage, true);
        newAttack.z = 0.1f;
        newAttack.x = agent._x;
        newAttack.y = agent._y;
        newAttack.scale = UnityEngine.Random.Range(0.75f, 1.25f);
        newAttack.SetPosition();
        UnityEngine.GameObject blink = GameObjectPool.Instantiate("Particles/blink", newAttack.transform, UnityEngine.Vector3.zero);
        UnityEngine.Vector3 dir = isLeft ? UnityEngine.Vector3.right : UnityEngine.Vector3.left;
        DamageChecker.TargetType tType = isLeft ? DamageChecker.TargetType.RightSide : DamageChecker.TargetType.LeftSide;
        // The warn step has no sprite and zero speed, so the new attack waits at alpha 0 for 0.4
        // seconds before moving.
        AttackStep warn = AttackStep.Obtain(string.Empty, "VFX");
        warn.path = AttackPath.Obtain(AttackPath.Type.Line, null, dir, 0, AttackPath.EndCondition.Time, 0.4f);
        newAttack.attackStep.Add(warn);
        AttackStep charge = AttackStep.Obtain(wss, "VFX");
        float factor = UnityEngine.Random.Range(0.75f, 1f);
        charge.path = AttackPath.Obtain(AttackPath.Type.Line, null, dir, factor * speed, AttackPath.EndCondition.Distance, range);
        // Single damage makes the charge step end on its first hit, because DamageChecker.Update
        // then returns true.
        charge.checker = DamageChecker.Obtain(tType, null, damage, false, DamageChecker.Type.Circle, radius);
        charge.checker.SetSingleDamage(true);
        newAttack.attackStep.Add(charge);
        AttackStep laser = AttackStep.Obtain(wss, "VFX");
        float laser_range = 0.3f * factor;
        // laser_time equals laser_range divided by the laser speed, so the fade lasts exactly as
        // long as the short final travel; for example, speed 10 and factor 0.8 move 0.24 units at
        // 8 per second, which takes 0.03 seconds.
        float laser_time = 0.3f / speed;
        laser.path = AttackPath.Obtain(AttackPath.Type.Line, null, dir, factor * speed, AttackPath.EndCondition.Distance, laser_range);
        AttackFadeOut fade = new AttackFadeOut();
        laser.logic = fade;
        laser.onFinishStep = (atkEntity) => 
        {
            UnityEngine.Object.DestroyImmediate(blink);
        };
        fade.Init(laser_time, 1f, 0.3f);
        newAttack.attackStep.Add(laser);
        if (camera_focus)
        {
            newAttack.SetCameraFocus(true, 0f, 0.06f);
            // Clearing the flag limits the camera focus to the first shot.
            camera_focus = false;
        }
    }

    void _shotEffect()
    {
        vfx.gameObject.SetActive(true);
        vfx.Play();
    }

    void _endEffect()
    {
        if(vfx != null)
        {
            UnityEngine.Object.Destroy(vfx.gameObject);
            vfx = null;
        }
        
    }

    void Flash(Attack agent)
    {
        float x_pos = UnityEngine.Random.Range(0f, 1f);
        // y is squared and divided by area[3], which keeps it below area[3] and biases it towards
        // the centre line.
        float y_pos = UnityEngine.Random.Range(0, area[3]);
        y_pos = y_pos * y_pos / factorY;
        // x shrinks as y grows; for example, area[2] 4, area[3] 2 and a raw y of 1 give y 0.5 and
        // a factor of 1 - 0.25/4 = 0.9375, so a roll of 0.5 gives x 1.875.
        x_pos = x_pos * area[2] * (1 - y_pos * y_pos / area[3] / area[3]);
        // The integer Random.Range excludes 1000, so the rolls are 1 to 999, and each sign flips
        // on an even roll.
        if (UnityEngine.Random.Range(1, 1000) % 2 == 0)
            x_pos = -x_pos;
        if (UnityEngine.Random.Range(1, 1000) % 2 == 0)
            y_pos = -y_pos;
        agent.x = x_pos + area[0];
        agent.y = y_pos + area[1];
        if (camera_focus)
            agent.y = area[1];
        agent.SetPosition();
    }
    #endregion

    #region hack
    public void Init(Troop hero, string wss, float damage, float speed, float range, float radius, float keepTime, float[] area, float delay)
    {
        this.isLeft = (bool)hero.isLeft;
        this.fromHero = hero;
        this.wss = wss;
        this.damage = damage;
        this.speed = speed;
        this.range = range;
        this.radius = radius;
        this.keepTime = keepTime;
        this.area = area;
        this.delay_timer = delay;
        this.factorY = area[3];
    }
    #endregion
}
