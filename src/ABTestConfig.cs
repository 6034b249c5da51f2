/// <summary>
/// The A/B test table (abtestconfig). Players are split by MyABTest, so nothing reads the table
/// and no copy of it is kept.
/// </summary>
public static class ABTestConfig
{
    public static void OnConfigUpdated(string key)
    {
        // No copy of abtestconfig is kept, so a new one leaves nothing to drop.
    }
}
