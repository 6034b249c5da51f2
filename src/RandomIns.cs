/// <summary>
/// A seeded random sequence in integer arithmetic only, so every client given the same seed draws
/// the same numbers.
/// </summary>
public class RandomIns
{
    private ulong _state;

    public RandomIns(int seed)
    {
        _state = (ulong)(uint)seed;
    }

    /// <summary>
    /// An integer from min up to max, max excluded (min when max &lt;= min).
    /// </summary>
    public int Range(int min, int max)
    {
        if (max <= min)
        {
            return min;
        }
        // A 64-bit linear congruential step; its high bits are the well mixed ones.
        _state = _state * 6364136223846793005UL + 1442695040888963407UL;
        return min + (int)((_state >> 33) % (ulong)((long)max - min));
    }
}
