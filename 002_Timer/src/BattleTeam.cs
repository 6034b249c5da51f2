/// <summary>
/// The two sides of a battle.
/// </summary>
public enum BattleTeam
{
    Left,
    Right
}
