/// <summary>
/// Activity types (ActivityInfo.type) the code names.
/// </summary>
public static class ActivityType
{
    public const int CHECK_IN_TASK = 14;
    public const int Activity_Give_Back = 16;
    public const int CHEST_UNLOCK = 17;
}
