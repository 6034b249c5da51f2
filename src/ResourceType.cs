/// <summary>
/// Kinds of cached resource; each is also its default cache priority (ResourceCacheManager).
/// </summary>
public static class ResourceType
{
    public const int Texture = 1;
    public const int STATIC_ASSET = 2;
}
