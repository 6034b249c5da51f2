using UnityEngine;

namespace TroopGrid
{
    /// <summary>
    /// Cells of the battlefield: a 64 by 32 field centred on the origin, cut into squares of
    /// CELL_SIZE, numbered from the bottom left.
    /// </summary>
    public class TroopGrid
    {
        public const float CELL_SIZE = 0.5f;
        private const float HALF_WIDTH = 32f;
        private const float HALF_HEIGHT = 16f;

        public void GetCoord(Vector3 position, out int x, out int y)
        {
            x = Mathf.FloorToInt((position.x + HALF_WIDTH) / CELL_SIZE);
            y = Mathf.FloorToInt((position.y + HALF_HEIGHT) / CELL_SIZE);
        }
    }
}
