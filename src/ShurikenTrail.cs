using UnityEngine;

/// <summary>
/// The trail behind a flying shuriken (a child of its attack): it emits for the flight time, then
/// stops and waits to be removed.
/// </summary>
public class ShurikenTrail : MonoBehaviour
{
    private Attack _attack;
    private float _timer;

    public void Play(Attack attack, float time)
    {
        _attack = attack;
        _timer = time;
        transform.localScale = new Vector3(attack.faceDirection < 0 ? -1f : 1f, 1f, 1f);
        foreach (ParticleVector pv in GetComponentsInChildren<ParticleVector>())
        {
            pv.Play();
        }
    }

    void Update()
    {
        if (_attack == null)
        {
            return;
        }
        _timer -= Time.deltaTime;
        if (_timer <= 0f)
        {
            _attack = null;
            foreach (ParticleVector pv in GetComponentsInChildren<ParticleVector>())
            {
                pv.Stop();
            }
        }
    }
}
