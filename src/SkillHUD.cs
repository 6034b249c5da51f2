using UnityEngine;

/// <summary>
/// The overlay that a hero skill shows on the battle page; it is put away when a battle starts
/// or ends.
/// </summary>
public class SkillHUD : MonoBehaviour
{
    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
