/*
 * Popup for entering a room code: Join passes the typed code to LobbyPage.JoinPrivateGame, and
 * Close hides the popup.
 */
using UnityEngine;

public class JoinRoomPopup : MonoBehaviour {

	public UIButton btn_join;
	public UIButton btn_close;
	public UIInput input;

	void Awake()
	{
        input.defaultText = Localization.Get("input-roomcode");
        // Clearing first leaves only these two handlers on the buttons.
        btn_join.onClick.Clear ();
		btn_close.onClick.Clear ();
		btn_join.onClick.Add(new EventDelegate(OnClickJoin));
		btn_close.onClick.Add(new EventDelegate(OnClickClose));
	}

    public void Reset()
    {
        input.value = string.Empty;
    }

	private void OnClickClose()
	{
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        gameObject.SetActive (false);
	}

	private void OnClickJoin()
	{
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // An empty code plays MyUtils.Bob on the input and sends nothing.
        if (string.IsNullOrEmpty(input.value))
        {
            MyUtils.Bob(input.gameObject);
            return;
        }
        LobbyPage.instance.JoinPrivateGame(input.value);
	}
}
