using UnityEngine;

/// <summary>
/// A small particle effect drawn as sprite points. A subclass moves its particles in Update and
/// writes the first curNum of points; room for maxNum points is made on Awake. Nothing is drawn.
/// </summary>
public abstract class tk2dParticleBase : MonoBehaviour
{
    protected tk2dPartilePoint[] points;

    public abstract int maxNum { get; }

    public abstract int curNum { get; }

    protected virtual void Awake()
    {
        points = new tk2dPartilePoint[maxNum];
    }

    protected abstract void Update();
}
