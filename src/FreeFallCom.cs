using System.Collections.Generic;

/// <summary>
/// A height that starts at 0 with an upward speed and falls under gravity until it lands back on
/// 0. Pooled: Create, then Release.
/// </summary>
public class FreeFallCom
{
    /// <summary>Gravity, negative: gameconfig global_gravity.</summary>
    public static float globalG = -9.8f;

    private static Stack<FreeFallCom> _pool = new Stack<FreeFallCom>();

    private float _startSpeed;
    private float _time;
    private bool _isLand;

    public bool isLand
    {
        get { return _isLand; }
    }

    /// <summary>
    /// The start speed that lands after allTime seconds: v0 * t + g * t² / 2 = 0 gives
    /// v0 = -g * t / 2, e.g. 0.5 s under -9.8 gives 2.45.
    /// </summary>
    public static float GetStartSpeed(float allTime)
    {
        return -globalG * allTime * 0.5f;
    }

    public static FreeFallCom Create(float startSpeed)
    {
        FreeFallCom com = _pool.Count > 0 ? _pool.Pop() : new FreeFallCom();
        com._startSpeed = startSpeed;
        com._time = 0f;
        com._isLand = false;
        return com;
    }

    /// <summary>
    /// Moves time on and gives the height, 0 once landed.
    /// </summary>
    public float Update(float deltaTime)
    {
        if (_isLand)
        {
            return 0f;
        }
        _time += deltaTime;
        float height = _startSpeed * _time + globalG * _time * _time * 0.5f;
        if (height <= 0f)
        {
            _isLand = true;
            return 0f;
        }
        return height;
    }

    public void Release()
    {
        _pool.Push(this);
    }
}
