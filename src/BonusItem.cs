/*
 * Login bonus cell: Init parses a "type|count" value into an icon and enables the button only for
 * the current, non-god bonus. OnClickBtn claims through the server and marks the bonus as taken on
 * success.
 */
using UnityEngine;
using System;
public class BonusItem : MonoBehaviour {
    public IconBase icon;
    public UIButton btn;
    public UILabel lab;
    public UISprite spr;

    void Start()
    {
	
    }
	
    void Update() 
    {
	
    }

    public void Init(string value, bool isGodBonus, bool isCurrent)
    {
        // Expects at least two '|'-separated parts with an integer second part; otherwise the
        // indexing or int.Parse throws.
        var kv = value.Split('|');
        icon.SetIconInfo(kv[0], int.Parse(kv[1]), IconBase.Shape.Square);
        btn.enabled = !isGodBonus && isCurrent;
        lab.gameObject.SetActive(isGodBonus);
        btn.normalSprite = isCurrent ? "choose" : string.Empty;
    }

    public void OnClickBtn()
    {
        WebSocketClient.instance.Activity(8, "login", 0, b =>
        {
            if (b)
            {
                btn.enabled = false;
                lab.gameObject.SetActive(true);
                return true;
            }
            return false;
        });
    }
}
