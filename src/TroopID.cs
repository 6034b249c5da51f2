/// <summary>
/// Entity ids of troops the code names; ids from Grid.TROOP_HERO_START_ID up are heroes.
/// </summary>
public enum TroopID
{
    Wall = 1,
    Thunder = 2,
    Wolf = 3,
    Plane = 4,
    ElfArcher = 5,
    MagicBall = 6,
    Gunner = 7,
    Rifleman = 8,
    Ninja = 9,
    Horse = 10,
    Horse2 = 11,
    Snake = 12,
    // Not offered to players.
    Player = 100,
    Boss = 101,
    Tower = 102
}
