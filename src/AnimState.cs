/// <summary>
/// Plays clips one after another on a troop, then ends. A clip lasts its time from SetTime, or,
/// without a time (or with a negative one), until it has played through.
/// </summary>
public class AnimState : StateBase
{
    private Troop target;
    private string[] anims;
    private float[] times;
    private int index;
    private float timer;

    public AnimState()
    {
    }

    public void Init(Troop troop, string anim)
    {
        Init(troop, new string[] { anim });
    }

    public void Init(Troop troop, string[] anims)
    {
        target = troop;
        this.anims = anims;
        // Init clears any earlier times, so SetTime must be called after Init, not before it.
        times = null;
        _priority = 1;
    }

    public void SetTime(float time)
    {
        SetTime(new float[] { time });
    }

    public void SetTime(float[] times)
    {
        this.times = times;
    }

    public override void Enter()
    {
        _isOver = false;
        Play(0);
    }

    private void Play(int i)
    {
        index = i;
        target.play(anims[i]);
        // A clip with no time gets -1, which means it plays through. With times {0.5} and two
        // clips, the first clip ends after 0.5 s and the second ends when it has played through.
        timer = times != null && i < times.Length ? times[i] : -1f;
    }

    public override void Update(float deltaTime)
    {
        if (_isOver)
        {
            return;
        }
        bool next;
        // A time of exactly 0 still counts as timed, so that clip moves on at the next Update.
        if (timer >= 0f)
        {
            timer -= deltaTime;
            next = timer <= 0f;
        }
        else
        {
            next = target.isAnimOver;
        }
        if (next)
        {
            if (index + 1 < anims.Length)
            {
                Play(index + 1);
            }
            else
            {
                _isOver = true;
            }
        }
    }

    public override void Leave()
    {
        // Only a troop that is still alive goes back to idle, so a dead one keeps its last clip.
        if (target.isAlive)
        {
            target.play("idle");
        }
    }

    protected override void Reset()
    {
        base.Reset();
        // Drops the troop and its clip arrays, so the state keeps no reference to them once reset.
        target = null;
        anims = null;
        times = null;
    }
}
