using UnityEngine;

/// <summary>
/// One point of a tk2dParticleBase: colour (with alpha), position in the effect's space and scale.
/// </summary>
public struct tk2dPartilePoint
{
    public Color color;
    public Vector2 localPos;
    public Vector2 scale;
}
