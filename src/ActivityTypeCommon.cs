/// <summary>
/// Activity types (ActivityInfo.type) shared by several screens.
/// </summary>
public static class ActivityTypeCommon
{
    public const int FirstCharge = 1;
}
