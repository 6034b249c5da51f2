using UnityEngine;

/// <summary>
/// Heals its troop by a fixed amount every interval seconds while it lives.
/// </summary>
public class AutoHeal : MonoBehaviour, ITroopComponent
{
    private Troop _troop;
    private float _value;
    private float _interval;
    private float _timer;

    public void Init(Troop troop, float value, float interval)
    {
        _troop = troop;
        _value = value;
        _interval = interval;
        _timer = interval;
    }

    public void UpdateUnify(float deltaTime)
    {
        if (_troop == null || !_troop.isAlive)
        {
            return;
        }
        _timer -= deltaTime;
        if (_timer <= 0f)
        {
            _timer += _interval;
            _troop.Heal(_value);
        }
    }

    public void OnDie()
    {
        _troop = null;
    }
}
