/// <summary>
/// How each active skill is shown in a preview room (skillpreviewconfig). No screen shows a
/// preview, so nothing reads the table and no copy of it is kept.
/// </summary>
public static class SkillPreviewConfig
{
    public static void OnConfigUpdated(string key)
    {
        // No copy of skillpreviewconfig is kept, so a new one leaves nothing to drop.
    }
}
