/*
 * A popup for sending a friend request by numeric id or by nickname. Two radio buttons switch the
 * type field, which sets the input's hint, keyboard and validation and is sent along with the
 * request. Submit checks the friend limit and a per-input cooldown table before sending.
 */
using UnityEngine;

public class AddFriendWin : MonoBehaviour
{

    public UIInput input_txt;

    // 输入途径(id/nickName).
    string type = "id";

	public UIButton	btn_id;
    public UIButton	btn_name;
    public GameObject btn_submit;
    public GameObject btn_close;
    


    // Use this for initialization.
    void Awake ()
    {
		UIEventListener.Get(btn_id.gameObject).onClick += onToggle;
		UIEventListener.Get(btn_name.gameObject).onClick += onToggle;
		UIEventListener.Get(btn_submit).onClick += onClick;
		UIEventListener.Get(btn_close).onClick += onClick;

    }



    private void onClick(GameObject go)
    {
        if (go == btn_submit)
        {
            SoundManager.PlaySFX("Sounds/sfx/decide");
            Submit();
        }
        if (go == btn_close)
        {
            SoundManager.PlaySFX("Sounds/sfx/cancel");
            Close();
        }
    }

    /// <summary>
    /// Callback on toggle(组件)
    /// </summary>
    /// <param name="go">Go.</param>
    private void onToggle(GameObject go)
    {
        if (go == btn_id.gameObject)
        {
            SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
            // The input is cleared only when the type actually changes, so tapping the current
            // option again keeps the text.
            if (!type.Equals("id"))
            {
                input_txt.value = string.Empty;
                type = "id";
            }
            btn_id.normalSprite = "radio_on";
            btn_name.normalSprite = "radio_off";
            
            
        }
        else if (go == btn_name.gameObject)
        {
            SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
            if(!type.Equals("name"))
            {
				input_txt.value = string.Empty;
                type = "name";
            }
            btn_id.normalSprite = "radio_off";
            btn_name.normalSprite = "radio_on";
        }
        
        // Runs on every toggle so the hint and validation follow the chosen type.
        SetDefaultText();
        
    }

    private void Submit()
    {
		string inputTxt = input_txt.value;

		// At the limit, the alert shows the price of one more slot; OK closes this window and
		// opens PurchaseWin with Init as a callback.
		if (PlayerData.Instance.friendsInfo.Count < PlayerData.Instance.friendsLimit)
        {
            //需要冷却

			bool invite_too_fast = FriendList.s_add_friend_cd.ContainsKey (inputTxt);

			// s_add_friend_cd is keyed by the typed text, so entering the same id or name again
			// finds an entry and shows the too-fast alert. Otherwise a new entry records
			// Time.time.
			if (invite_too_fast) {
				Alert.Init(Localization.Get("friend-invite-too-fast"));
				
			} else {
				// The request is sent with a null callback and the popup closes immediately.
				WebSocketClient.instance.FriendRequest (inputTxt, type, null);
				FriendList.s_add_friend_cd [inputTxt] = Time.time;

				MyPage.RootPopDown ("");
			}
        }
        else
		{
            Alert.Init(Localization.Format("friend-needmore", Grid.GetAFriendPrice()) , () =>
            {
                Close();
                PurchaseWin.Init(2, Init , null, null);
            });
        }
    }

    // Close.
    public void Close()
    {
        MyPage.RootPopDown("");
        
    }

    /// <summary>
    /// 设置输入框提示文字.
    /// </summary>
    private void SetDefaultText()
    {
        if (type == "id")
        {
            input_txt.defaultText = Localization.Get("input-friend-id");
            input_txt.keyboardType = UIInput.KeyboardType.NumberPad;
            // Id mode limits input to integers on a number pad, while name mode accepts any text.
            input_txt.validation = UIInput.Validation.Integer;
        }
        else if (type == "name")
        {
            input_txt.defaultText = Localization.Get("input-friend-name");
            input_txt.keyboardType = UIInput.KeyboardType.Default;
            input_txt.validation = UIInput.Validation.None;
        }
    }
    
    /// <summary>
    /// Raises the enter event.
    /// </summary>
    public void OnEnter()
    {
        // The hint follows whichever type was last chosen, and the input starts empty.
        SetDefaultText();
        input_txt.value = string.Empty;
    }

    /// <summary>
    /// 创建UI.
    /// </summary>
    public static void Init()
    {
        MyPage.RootPopUp("AddFriendWin");
    }


}
