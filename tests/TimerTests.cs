/*
 * Checks the timer driver that frame stepping runs through: TimeTrigger raises its update and
 * late-update events once per stepped frame, and any Timer inserted into it calls back once when
 * its delay has passed and is then dead. Callbacks may insert further timers while the driver is
 * working through its timers.
 */
using Game.Timer;
using Xunit;

public class TimerTests : SceneTest
{
    [Fact]
    public void TimeTriggerRaisesUpdateAndLateUpdateEveryFrame()
    {
        int updates = 0, lateUpdates = 0;
        TimeTrigger.Instance.OnUpdate += () => updates++;
        TimeTrigger.Instance.OnLateUpdate += () => lateUpdates++;
        // Three frames of 0.1 s each should give exactly one update and one late update per frame.
        Frames(3, 0.1f);
        Assert.Equal(3, updates);
        Assert.Equal(3, lateUpdates);
    }

    [Fact]
    public void TimerCallsBackOnceWhenItsDelayHasRunOut()
    {
        int calls = 0;
        Timer timer = new Timer(0.5f, () => calls++);
        TimeTrigger.Instance.InsertTimer(timer);
        // After four frames only about 0.4 s has passed, which is short of the 0.5 s delay. Two
        // more frames take it past 0.5 s.
        Frames(4, 0.1f);
        Assert.Equal(0, calls);
        Frames(2, 0.1f);
        Assert.Equal(1, calls);
        Assert.True(timer.IsDead);
        // A dead timer stays silent on later frames, so the count stays at one.
        Frames(5, 0.1f);
        Assert.Equal(1, calls);
    }

    [Fact]
    public void TimerWithNoDelayNeverCallsBack()
    {
        int calls = 0;
        // A zero delay and a negative delay both count as having no delay, so neither timer ever
        // calls back.
        TimeTrigger.Instance.InsertTimer(new Timer(0f, () => calls++));
        TimeTrigger.Instance.InsertTimer(new Timer(-1f, () => calls++));
        Frames(5, 0.1f);
        Assert.Equal(0, calls);
    }

    [Fact]
    public void ATimersCallbackMayInsertTheNextTimerWithoutStoppingTheOthers()
    {
        int calls = 0;
        // Both outer timers run out on the third frame, at about 0.3 s. The first one inserts a
        // new 0.25 s timer, and the second one must still fire in that same pass. The inserted
        // timer then fires during the next three frames.
        TimeTrigger.Instance.InsertTimer(new Timer(0.25f, () => TimeTrigger.Instance.InsertTimer(new Timer(0.25f, () => calls++))));
        TimeTrigger.Instance.InsertTimer(new Timer(0.25f, () => calls++));
        Frames(3, 0.1f);
        Assert.Equal(1, calls);
        Frames(3, 0.1f);
        Assert.Equal(2, calls);
    }
}
