/*
 * Scene singleton holding UI widget references and troop-related values for other code to read or
 * set.
 */
using UnityEngine;

public class TestComponent : MonoSingleton<TestComponent>
{
    public UILabel lbl_troop_id;
    public UISprite spr_minus;
    public UISprite spr_add;
    public UISprite spr_damage;
    public UISprite spr_clear;

    public UISprite spr_minus2;
    public UISprite spr_add2;

    public UISprite spr_move_part;
    public UILabel lbl_move_part;
    public UISprite spr_minus3;
    public UISprite spr_add3;

    public UILabel lbl_troop_num;
    public UISprite spr_minus4;
    public UISprite spr_add4;

    public UILabel lbl_find_rate;

    public UILabel lbl_status;

    private float timer;

    public int troop_id;
    public bool need_damage;
    public int move_part;
    public bool use_part_move;
    public int troop_num;
    public int find_target_rate;

    /// <summary>
    /// Hides the panel by moving its UIWidget far off in local space and then deactivating the
    /// object; a UIWidget must be on the same GameObject.
    /// </summary>
    public void Initial()
    {
        UIWidget widget = gameObject.GetComponent<UIWidget>();
        widget.transform.localPosition = new Vector3(10000, 10000, 10000);
        widget.gameObject.SetActive(false);
    }
}
