using UnityEngine;

/// <summary>
/// Holds the labels and sprites of one prefab node, so a window can fill them by index.
/// </summary>
public class InterfaceBinder : MonoBehaviour
{
    public UILabel[] labels;
    public UISprite[] sprites;
}
