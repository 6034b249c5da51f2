using UnityEngine;

/// <summary>
/// A part of a CustomUIBase page that refreshes itself each time the page is entered.
/// </summary>
public abstract class CustomUIComBase : MonoBehaviour
{
    public abstract void OnEnter();
}
