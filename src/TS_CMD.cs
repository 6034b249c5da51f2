/// <summary>
/// What a troop's skill handler answers to an event, telling the troop what to do.
/// </summary>
public enum TS_CMD
{
    NONE,
    REVIVE,
    RESIST_HIT,
    USE_RESIST_FACTOR,
    UPDATE_2_CUSTOM_NUM
}
