/// <summary>
/// Fades an attack's alpha linearly from start_a to end_a over total_time seconds; Init must run
/// before Begin.
/// </summary>
public class AttackFadeOut : AttackLogicBase
{
    private float total_time;
    private float timer;
    private float start_a;
    private float end_a;
    public AttackFadeOut()
        :base()
    { }

    public override void Begin(Attack agent)
    {
        timer = 0;
        agent.alpha = start_a;
    }

    public override bool Update(Attack agent, float deltaTime)
    {
        timer += deltaTime;
        // Clamping caps the lerp factor at 1 on overshoot, so the last frame lands exactly on
        // end_a and returns true.
        timer = timer > total_time ? total_time : timer;
        agent.alpha = UnityEngine.Mathf.Lerp(start_a, end_a, timer / total_time);
        return timer >= total_time;
    }

    public override void End(Attack agent)
    {

    }

    public void Init(float time, float start_a, float end_a)
    {
        this.total_time = time;
        this.start_a = start_a;
        this.end_a = end_a;
    }
}
