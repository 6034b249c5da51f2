/// <summary>
/// What a troop is strong against (EnetityInfo.antiType); the numbers are those of TroopAntiType.
/// </summary>
public enum AntiType
{
    FIGHT_BUILDING = 1,
    FIGHT_FLY = 2,
    FIGHT_SOLDIER = 3,
    FIGHT_VEHICLE = 4,
    FIGHT_ALL = 5,
    BOSS = 6
}
