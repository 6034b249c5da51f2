using System.Collections.Generic;

/// <summary>
/// MyUtils' list helpers called on the list itself.
/// </summary>
public static class ListExtension
{
    // Shuffles the list in place.
    public static void ListRandom(this List<int> list)
    {
        MyUtils.ListRandom(list);
    }
}
