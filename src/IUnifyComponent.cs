/// <summary>
/// Updated by DFE with the synced step while frame sync is on.
/// </summary>
public interface IUnifyComponent
{
    void UpdateUnify(float deltaTime);
}
