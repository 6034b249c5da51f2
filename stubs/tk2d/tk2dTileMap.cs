// Stand-in for 2D Toolkit's tk2dTileMap: see README.md.
using UnityEngine;

/// <summary>A tile map. The game only keeps a reference to it, and nothing is drawn, so it holds no tiles.</summary>
public class tk2dTileMap : MonoBehaviour
{
}
