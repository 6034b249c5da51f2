/*
 * Opens url with Application.OpenURL when OnClick fires. While hideInMobile is set, Start disables
 * the sprite.
 */
using UnityEngine;

public class clickurl : MonoBehaviour {
    public string url;
    public bool hideInMobile = true;
	// Use this for initialization
	void Start () {
        if (hideInMobile)
        {
            GetComponent<UISprite>().enabled = false;
        }
	
	}

    public void OnClick()
    {
        Application.OpenURL(url);
    }

}
