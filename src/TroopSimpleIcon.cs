/*
 * Shows a troop icon using the sprite named troop_ plus its id.
 */
using UnityEngine;

public class TroopSimpleIcon : MonoBehaviour
{
    public UISprite icon_spr;

    public void SetTroopID(int id)
    {
        icon_spr.spriteName = string.Format("troop_{0}",id);
    }
}
