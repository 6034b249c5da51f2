using UnityEngine;

/// <summary>
/// A page whose OnEnter (sent by MyPage) also enters the CustomUIComBase parts shown inside it.
/// </summary>
public abstract class CustomUIBase : MonoBehaviour
{
    protected virtual void OnEnter()
    {
        foreach (CustomUIComBase com in GetComponentsInChildren<CustomUIComBase>())
        {
            com.OnEnter();
        }
    }
}
