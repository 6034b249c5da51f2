using UnityEngine;

/// <summary>
/// The ring of the time-slow skill: sized to the skill's area, it plays after an optional delay
/// and goes back to the pool duration seconds later.
/// </summary>
public class SlowdownAura : MonoBehaviour
{
    public float duration = 3f;

    private float _delay;
    private float _timer;
    private bool _started;

    public void SetScale(float area)
    {
        transform.localScale = new Vector3(area, area, 1f);
    }

    public void Play(float delay = 0f)
    {
        _delay = delay;
        _timer = duration;
        _started = false;
    }

    void Update()
    {
        if (!_started)
        {
            _delay -= Time.deltaTime;
            if (_delay > 0f)
            {
                return;
            }
            _started = true;
            foreach (ParticleVector pv in GetComponentsInChildren<ParticleVector>())
            {
                pv.Play();
            }
        }
        _timer -= Time.deltaTime;
        if (_timer <= 0f)
        {
            GameObjectPool.Recycle(gameObject);
        }
    }
}
