/*
 * Shows a one-off message panel that is found lazily through the HUD. Init joins the messages,
 * shows the panel and sets isInit. The OK button hides the panel and goes to the lobby, and a
 * closed connection hides it.
 */
using UnityEngine;
using System.Collections.Generic;

public class StartWin : MonoBehaviour {
	private static StartWin _instance;
	public UILabel msg;
	public GameObject btn_ok;
	public static bool isInit;

	/// <summary>
	/// The panel is looked up on first use and then cached. Static callers therefore work before
	/// any reference is assigned.
	/// </summary>
	static StartWin instance {
		get {
			if (_instance == null) {
				_instance = HUD.instance.FindObject<StartWin>();
			}
			return _instance;
		}
	}

	public static void Init(List<string> msgList) {
		instance.gameObject.SetActive(true);
		instance.transform.localPosition = Vector3.zero;
		var m_msg = string.Empty;
		// Messages are separated by one blank line, with no leading separator. For example,
		// ["A","B"] becomes "A\n\nB", and an empty list gives empty text.
		for (int i = 0; i < msgList.Count; i++) {
			if (m_msg.Length > 0) {
				m_msg += "\n\n";
			}
			m_msg += msgList[i];
		}
		instance.msg.text = m_msg;
		// The collider and scroll view are reset after the text changes, so that scrolling fits
		// the new message length.
		instance.msg.ResizeCollider();
		instance.GetComponentInChildren<UIScrollView> ().ResetPosition ();
		isInit = true;
	}

	void Awake() {
		UIEventListener.Get(btn_ok).onClick += onClick;
		// The subscription made here is removed in OnDestroy, so a destroyed panel no longer
		// receives connection events.
		WebSocketClient.instance.onConnectClosed += OnConnectClosed;
	}

	void OnDestroy() {
		WebSocketClient.instance.onConnectClosed -= OnConnectClosed;
	}

	void onClick(GameObject go) {
		SoundManager.PlaySFX("Sounds/sfx/decide");
		instance.gameObject.SetActive(false);
		HUD.instance.GotoLobby();
	}

	void OnConnectClosed() {
		instance.gameObject.SetActive(false);
	}

}
