/// <summary>
/// Entity ids of heroes the code names.
/// </summary>
public enum HeroID
{
    Lisa = 1001
}
