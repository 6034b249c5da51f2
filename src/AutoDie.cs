using UnityEngine;

/// <summary>
/// Gives a troop a lifetime (a summoned one): when it has run out the troop dies. The death comes
/// after the troop's component pass, because dying destroys its components.
/// </summary>
public class AutoDie : MonoBehaviour, ITroopComponent
{
    private Troop _troop;
    private float _lifeTime;

    public void Init(Troop troop, float lifeTime)
    {
        _troop = troop;
        _lifeTime = lifeTime;
    }

    public void UpdateUnify(float deltaTime)
    {
        _lifeTime -= deltaTime;
    }

    public void OnDie()
    {
        _troop = null;
    }

    void LateUpdate()
    {
        if (_troop == null || _lifeTime > 0f || !_troop.isAlive || !RoomData.isRoomMaster)
        {
            return;
        }
        if (DFE.FRAME_SYNC_ENABLE)
        {
            _troop.tryDie();
        }
        else
        {
            _troop.die();
        }
    }
}
