using UnityEngine;

/// <summary>
/// Picks the row of a chat line scrolling across the battle screen: the row that frees up first,
/// so lines overlap as little as possible. A row is busy until the tail of its last line has
/// entered the screen.
/// </summary>
public class MsgPosGetter
{
    private const int ROW_COUNT = 5;
    private const float ROW_HEIGHT = 40f;
    private const float TOP = 200f;
    private const float SECONDS_PER_CHAR = 0.2f;

    private float[] _freeTime = new float[ROW_COUNT];

    public void Reset()
    {
        for (int i = 0; i < ROW_COUNT; i++)
        {
            _freeTime[i] = 0f;
        }
    }

    /// <summary>
    /// The y of the row for msg, counted down from TOP.
    /// </summary>
    public float GetPosY(string msg)
    {
        int row = 0;
        for (int i = 1; i < ROW_COUNT; i++)
        {
            if (_freeTime[i] < _freeTime[row])
            {
                row = i;
            }
        }
        _freeTime[row] = Mathf.Max(_freeTime[row], Time.time) + msg.Length * SECONDS_PER_CHAR;
        return TOP - row * ROW_HEIGHT;
    }
}
