/// <summary>
/// Names of the animation libraries of attack steps.
/// </summary>
public static class ComponentTag
{
    public const string VFX = "VFX";
}
