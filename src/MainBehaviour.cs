/// <summary>
/// A troop's normal behaviour, run each logic step while no state holds the troop. It keeps the
/// target and the lock: while locked (lock time in milliseconds above 0) the troop does nothing.
/// </summary>
public abstract class MainBehaviour
{
    protected Troop _target;
    protected int _lockTime;

    public Troop target
    {
        get { return _target; }
    }

    public bool isLock
    {
        get { return _lockTime > 0; }
    }

    public void SetLockTime(int time)
    {
        _lockTime = time;
    }

    public void ClearTarget()
    {
        _target = null;
    }

    public virtual void Init(Troop troop, EnetityInfo info)
    {
        _target = null;
        _lockTime = 0;
    }

    public abstract void Update(Troop troop, float deltaTime);

    /// <summary>
    /// weaponSpeedFixed is the new time between two attacks, in milliseconds.
    /// </summary>
    public abstract void OnWeaponSpeedChanged(int weaponSpeedFixed);

    public abstract void Release();
}
