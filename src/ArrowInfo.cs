using UnityEngine;

/// <summary>
/// A tutorial arrow: where it points on the UI, its rotation in degrees, its size and its sprite.
/// </summary>
public class ArrowInfo
{
    public Vector3 position;
    public float angle;
    public Vector2 size;
    public string spriteName;

    public ArrowInfo(Vector3 position, float angle, Vector2 size, string spriteName)
    {
        this.position = position;
        this.angle = angle;
        this.size = size;
        this.spriteName = spriteName;
    }
}
