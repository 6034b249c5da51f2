using UnityEngine;

/// <summary>
/// Leaves fading afterimages of a moving attack: while running and the attack is seen, one copy of
/// its clip every interval, each fading out over lifeTime.
/// </summary>
public class GhostShadow : AttackStateBase
{
    private Attack _attack;
    private string _lib;
    private string _wss;
    private float _interval;
    private float _lifeTime;
    private float _timer;
    private bool _paused;

    public void Init(Attack attack, string lib, string wss, float interval, float lifeTime)
    {
        _attack = attack;
        _lib = lib;
        _wss = wss;
        _interval = interval;
        _lifeTime = lifeTime;
        _timer = 0f;
        _paused = false;
    }

    public void Pause()
    {
        _paused = true;
    }

    public void Resume()
    {
        _paused = false;
    }

    /// <summary>
    /// No more afterimages; those left fade out on their own.
    /// </summary>
    public void Remove()
    {
        Destroy(this);
    }

    void Update()
    {
        if (_paused || _attack == null || _attack.alpha <= 0f)
        {
            return;
        }
        _timer -= Time.deltaTime;
        if (_timer <= 0f)
        {
            _timer += _interval;
            AnimObj ghost = AnimObj.Init(_lib, _wss, _attack._x, _attack._y, _attack.z, _lifeTime);
            ghost.InitGhostShadow(_attack.scale, _attack.faceDirection, _lifeTime, 0.6f);
        }
    }
}
