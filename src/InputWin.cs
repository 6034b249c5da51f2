/*
 * Popup with a title and a text field. The static Init opens it through MyPage, fills the fields
 * and stores the submit callback. Submit hands the window itself to that callback, so the callback
 * can read content_txt, but Submit does not close the window. Close plays a cancel sound and pops
 * the window.
 */
using System;
using UnityEngine;

public class InputWin : MonoBehaviour {

	public UILabel title_txt;
	public UIInput content_txt;
	public GameObject btn_submit;
	public GameObject btn_close;

	//input content submit callback.
	private Action<InputWin> onSubmit;

	void Awake () {
		UIEventListener.Get(btn_submit).onClick += onClick;
		UIEventListener.Get(btn_close).onClick  += onClick;
	}

	public void OnEnter () { 
	}

	private void onClick(GameObject go)
	{
		// Both buttons share this handler, and the clicked object decides the action.
		if (go == btn_submit)
		{
			Submit();
		}
		if (go == btn_close) 
		{
			Close();
		}
	}

	private void Submit()
	{
		if (onSubmit != null)
		{
			onSubmit(this);
		}
		SoundManager.PlaySFX("Sounds/sfx/decide");
	}

	public void Close() {
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		MyPage.RootPopDown(string.Empty);
	}

	public static InputWin Init(string title, string content, UIInput.InputType inputType, Action<InputWin> onSubmit)
	{
		InputWin win = MyPage.RootPopUp("InputWin").GetComponent<InputWin>();
		win.title_txt.text         = title;
		// The initial content goes to both the input's value and its label, so it shows at once.
		win.content_txt.label.text = win.content_txt.value = content;
		win.content_txt.inputType  = inputType;
		// Replaces any callback stored by an earlier Init on the same window.
		win.onSubmit = onSubmit;
		return win;
	}
}
