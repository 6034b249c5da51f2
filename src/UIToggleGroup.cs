/*
 * Acts as a radio group over sprites: a click selects the clicked sprite by swapping sprite names
 * and reports the new index through onSelect.
 */
using UnityEngine;
using System;

public class UIToggleGroup : MonoBehaviour
{
	public UISprite[] spr_toggles;
	public string selectSpriteName;
	public string unselectSpriteName;

	public Action<int> onSelect;
	private int curIndex;

	void Awake()
	{
		foreach (var item in spr_toggles) {
			var listener = UIEventListener.Get (item.gameObject);
			listener.onClick = OnClickToggle;
		}
	}

	public void SetIndex(int id,bool notify = true)
	{
		// curIndex starts at 0, so an early SetIndex(0) refreshes the sprites without notifying.
		var same = id == curIndex;
		curIndex = id;
		_refreshToggleSprite ();
		if (notify && !same && onSelect!=null) {
			onSelect (curIndex);
		}
	}

	void _refreshToggleSprite()
	{
		for (int i = 0; i < spr_toggles.Length; i++) {
			spr_toggles [i].spriteName = curIndex == i ? selectSpriteName : unselectSpriteName;
		}
	}

	void OnClickToggle(GameObject go)
	{
		SoundManager.PlaySFX ("Sounds/sfx/decide");
		// If the clicked object is not in spr_toggles, FindIndex gives -1 and every toggle shows
		// the unselected sprite.
		var id = Array.FindIndex<UISprite>(spr_toggles, (UISprite spr) => {
			return spr.gameObject == go;
		} );
		SetIndex (id);
	}
}
