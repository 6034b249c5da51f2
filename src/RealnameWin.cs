/*
 * Asks for a real name and an id before going on. OK requires a non-empty name and exactly 18 id
 * characters. Either button sets the static isDone, calls RootPopDown with an empty name and opens
 * BattleSingle.
 */
using UnityEngine;

public class RealnameWin : MonoBehaviour 
{
    public UILabel error_txt;
    public UILabel realname_txt;
    public UILabel id_txt;
    public UIButton btnOK;
    public UIButton btnClose;

    public static bool isDone = false;

	// Use this for initialization
	void Start () 
    {
        EventDelegate.Add(btnOK.onClick, OnClickOK);
        EventDelegate.Add(btnClose.onClick, OnClickClose);
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    void OnClickOK()
    {
        if (string.IsNullOrEmpty(realname_txt.text) || id_txt.text.Length != 18)
        {
            // On bad input the error label is shown and the window stays open.
            error_txt.gameObject.SetActive(true);
            MyUtils.Bob(error_txt.gameObject, true);
            return;
        }

        OnClickClose();
    }

    void OnClickClose()
    {
        isDone = true;
        MyPage.RootPopDown(string.Empty);
        MyPage.RootPopUp("BattleSingle");
    }

}
