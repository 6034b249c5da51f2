using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// State of the formation editor: whether a tap removes a placed troop, and the areas of the field
/// where troops may be placed.
/// </summary>
public static class EmbattleHelper
{
    public static bool RemoveTroopMode = false;

    private static List<Rect> _ranges = new List<Rect>();

    public static void ClearEmbattleRange()
    {
        _ranges.Clear();
    }

    public static void PushEmbattleRange(float left, float right, float down, float up)
    {
        _ranges.Add(new Rect(left, down, right - left, up - down));
    }
}
