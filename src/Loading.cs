using UnityEngine;

/// <summary>
/// The busy cover over every page while a request runs, with an optional message.
/// </summary>
public class Loading : MonoBehaviour
{
    public UILabel lbl_msg;

    static Loading _instance;

    static Loading instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = HUD.instance.FindObject<Loading>();
            }
            return _instance;
        }
    }

    public static void Show(string msg = "")
    {
        instance.lbl_msg.text = msg;
        instance.gameObject.SetActive(true);
        instance.transform.SetAsLastSibling();
    }

    public static void Hide()
    {
        instance.gameObject.SetActive(false);
    }
}
