using UnityEngine;

/// <summary>
/// A tornado that goes with a moving attack: after its delay it circles the attack at radius,
/// starting at angle degrees and turning angularSpeed degrees a second (radius 0 stays on it).
/// It stops following when the attack goes back to its pool.
/// </summary>
public class TornadoObj : MonoBehaviour
{
    private Attack _attack;
    private float _radius;
    private float _angle;
    private float _angularSpeed;
    private float _delay;

    public void Init(Attack attack, float radius, float angle, float angularSpeed, float delay)
    {
        _attack = attack;
        _radius = radius;
        _angle = angle;
        _angularSpeed = angularSpeed;
        _delay = delay;
    }

    void Update()
    {
        if (_attack == null)
        {
            return;
        }
        if (!_attack.gameObject.activeSelf)
        {
            _attack = null;
            return;
        }
        if (_delay > 0f)
        {
            _delay -= Time.deltaTime;
            return;
        }
        _angle += _angularSpeed * Time.deltaTime;
        float rad = _angle * Mathf.PI / 180f;
        Vector3 center = _attack.transform.position;
        transform.position = new Vector3(center.x + Mathf.Cos(rad) * _radius, center.y + Mathf.Sin(rad) * _radius * 0.5f, center.z);
    }
}
