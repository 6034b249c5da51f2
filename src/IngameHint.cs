/// <summary>
/// The hints of the battle page, put away together when a battle starts or ends.
/// </summary>
public static class IngameHint
{
    public static void HideAll()
    {
        AutoHintManager.instance.Clear();
        IngamePage.Instance.HideTooltip(true);
    }
}
