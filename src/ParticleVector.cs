using UnityEngine;

/// <summary>
/// The particle systems of one effect, played, paused and stopped together. SetFadeOut lets them
/// fade away later. Nothing is drawn: the systems only keep their state.
/// </summary>
public class ParticleVector : MonoBehaviour
{
    public ParticleSystem[] particles;

    private float _fadeDelay = -1f;
    private float _fadeTime;
    private float _fadeTimer;
    private bool _faded;

    void Awake()
    {
        if (particles == null || particles.Length == 0)
        {
            particles = GetComponentsInChildren<ParticleSystem>(true);
        }
    }

    /// <summary>
    /// Negative mirrors the effect on x.
    /// </summary>
    public float faceDirection
    {
        get { return transform.localScale.x < 0 ? -1f : 1f; }
        set
        {
            Vector3 s = transform.localScale;
            s.x = value < 0 ? -Mathf.Abs(s.x) : Mathf.Abs(s.x);
            transform.localScale = s;
        }
    }

    /// <summary>
    /// An effect faded out before plays at full alpha again.
    /// </summary>
    public void Play()
    {
        foreach (ParticleSystem p in particles)
        {
            if (_faded)
            {
                SetAlpha(p, 1f);
            }
            p.Play();
        }
        _faded = false;
    }

    public void Pause()
    {
        foreach (ParticleSystem p in particles)
        {
            p.Pause();
        }
    }

    public void Stop()
    {
        _fadeDelay = -1f;
        foreach (ParticleSystem p in particles)
        {
            p.Stop();
        }
    }

    /// <summary>
    /// After delay seconds the particles fade out over time seconds, then stop.
    /// </summary>
    public void SetFadeOut(float delay, float time)
    {
        _fadeDelay = delay;
        _fadeTime = time;
        _fadeTimer = 0f;
    }

    void Update()
    {
        if (_fadeDelay < 0f)
        {
            return;
        }
        if (_fadeDelay > 0f)
        {
            _fadeDelay = Mathf.Max(0f, _fadeDelay - Time.deltaTime);
            return;
        }
        _fadeTimer += Time.deltaTime;
        _faded = true;
        float a = _fadeTime > 0f ? 1f - _fadeTimer / _fadeTime : 0f;
        foreach (ParticleSystem p in particles)
        {
            SetAlpha(p, Mathf.Clamp01(a));
        }
        if (a <= 0f)
        {
            Stop();
        }
    }

    private static void SetAlpha(ParticleSystem p, float a)
    {
        ParticleSystem.MainModule main = p.main;
        Color c = main.startColor.color;
        c.a = a;
        main.startColor = c;
    }
}
