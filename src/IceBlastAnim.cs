using UnityEngine;

/// <summary>
/// The burst where an ice arrow lands: plays its particles and goes back to the pool after
/// duration seconds.
/// </summary>
public class IceBlastAnim : MonoBehaviour
{
    public float duration = 1f;

    private float _timer;

    public void Play()
    {
        _timer = duration;
        foreach (ParticleVector pv in GetComponentsInChildren<ParticleVector>())
        {
            pv.Play();
        }
    }

    void Update()
    {
        _timer -= Time.deltaTime;
        if (_timer <= 0f)
        {
            GameObjectPool.Recycle(gameObject);
        }
    }
}
