/// <summary>
/// The two sides of a battle, as the seat (PlayerSyncData.SetPos) of each side's first player.
/// </summary>
public enum BattleTeam
{
    Left = 1,
    Right = 2
}
