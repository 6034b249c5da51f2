/// <summary>
/// Lobby activity buttons by their role.
/// </summary>
public static class ActivityCellType
{
    // The button that opens the activity window.
    public const ActivityCell.TopButtonType OPEN = ActivityCell.TopButtonType.TopActivity;
}
