/// <summary>
/// Told by a troop when its health changes and when it dies.
/// </summary>
public interface IHealthNotify
{
    void OnHealthChanged(float hp);
    void OnDead();
}
