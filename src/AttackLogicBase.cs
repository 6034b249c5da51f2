/// <summary>
/// Contract for step logic: Begin once, Update until it returns true, then End.
/// </summary>
public abstract class AttackLogicBase
{
    protected AttackLogicBase()
    {

    }

    public abstract void Begin(Attack agent);

    public abstract bool Update(Attack agent, float deltaTime);

    public abstract void End(Attack agent);
}
