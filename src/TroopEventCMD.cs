/// <summary>
/// Events a troop passes to its skill handler.
/// </summary>
public enum TroopEventCMD
{
    ON_DIE,
    ON_REVIVE,
    ON_HURT,
    ON_RESIST_FACTOR,
    ON_KILL_NUM_CHANGED,
    ON_CUSTOM_NUM_CHANGED
}
