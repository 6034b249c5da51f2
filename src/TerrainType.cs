/// <summary>
/// Battle map terrains; a room's terrain number picks one by (terrain - 1) % 3.
/// </summary>
public enum TerrainType
{
    castle,
    town,
    snow
}
