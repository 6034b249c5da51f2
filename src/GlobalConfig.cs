/// <summary>
/// Fixed game limits and defaults that are not in the config tables.
/// </summary>
public static class GlobalConfig
{
    public const int HERO_LEVEL_MAX = 30;
    public const int SKILL_LEVEL_MAX = 18;
    // Every this many skill levels the active skill evolves once: levels 1-6 are stage 1.
    public const int SKILL_EVOLVE_LEVEL_NEED = 6;
    public const int EQUIPMENT_LEVEL_MAX = 5;
    // How many pieces of one equipment type a hero may wear.
    public const int EQUIPMENT_TYPE_LIMIT = 2;

    public const int TROOP_SELECTED_NUM = 6;
    public const int DEFAULT_HERO_ID = 1001;
    // Offline lineups: the default deck and the two tutorial decks. The first tutorial's AI
    // (room -10) answers Militia with Wolves, and Wolves only with dearer troops.
    public static readonly int[] DEFAULT_TROOP_SELECTED = { 0, 1, 2, 3, 4, 5 };
    public static readonly int[] TUTORIAL_TROOP_SELECTED_1 = { 0, 3 };
    public static readonly int[] TUTORIAL_TROOP_SELECTED_2 = { 0, 1, 3 };

    public const int ROOM_PLAYER_MAX = 4;
    public const int CLAN_NAME_LEN_LIMIT = 12;

    // Seconds before the same friend action may be repeated.
    public const float INVITE_COOLDOWN = 30f;
    public const float INVITE_TEAM_COOLDOWN = 30f;
    public const float ADD_FRIEND_COOLDOWN = 60f;
    public const float SEND_ROOM_NUM_COOLDOWN = 10f;
}
