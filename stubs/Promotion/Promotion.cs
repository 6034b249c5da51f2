// Stand-in for the cross-promotion plug-in Promotion: see README.md. Nothing is drawn: the
// promotion that the remote config asks for is kept, so that it can be seen.
using UnityEngine;

public static class Promotion
{
    /// <summary>The promotion last asked for (the remote config's "ad" value).</summary>
    public static string current;

    public static void ShowPromotion(string ad)
    {
        current = ad;
        Debug.Log("Promotion: " + ad);
    }
}
