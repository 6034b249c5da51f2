// Stand-in for 2D Toolkit's tk2dSprite: see README.md.
using System.Collections.Generic;
using UnityEngine;

/// <summary>A sprite of a sprite collection. Nothing is drawn: scale, color and spriteId keep their values.</summary>
public class tk2dSprite : MonoBehaviour
{
    // No sprite collection ships, so there is one collection of names: each name gets the next id the
    // first time it is asked for, and the same id after.
    static readonly List<string> spriteNames = new List<string>();

    [SerializeField] Vector3 _scale = Vector3.one;
    [SerializeField] Color _color = Color.white;
    [SerializeField] int _spriteId;

    public Vector3 scale { get { return _scale; } set { _scale = value; } }
    public Color color { get { return _color; } set { _color = value; } }
    public int spriteId { get { return _spriteId; } set { _spriteId = value; } }

    public int GetSpriteIdByName(string name)
    {
        int id = spriteNames.IndexOf(name);
        if (id < 0)
        {
            id = spriteNames.Count;
            spriteNames.Add(name);
        }
        return id;
    }
}
