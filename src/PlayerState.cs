/// <summary>
/// What a friend is doing, as the server reports it.
/// </summary>
public enum PlayerState
{
    IDLE,
    ENLIST,
    PRIVATE,
    PLAYING,
    RESULT
}
