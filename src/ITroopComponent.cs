/// <summary>
/// A component a troop updates each logic step (Troop.PushTroopComponent); it hears of the troop's
/// death before it is destroyed.
/// </summary>
public interface ITroopComponent
{
    void UpdateUnify(float deltaTime);

    void OnDie();
}
