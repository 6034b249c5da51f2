/*
 * An icon with a selection state: when selected, the overlay shows and the icon and frame are
 * tinted gray.
 */
using UnityEngine;

public class SelectIcon : IconBase
{
	public UISprite selectIcon;
	
	private bool _isSelect = false;
	public bool isSelect
	{
		get { return _isSelect; }
		set
		{
			// Assigning the same value does nothing, so Awake first forces true and then assigns
			// false to apply the unselected visuals.
			if (_isSelect == value)
				return;
			
			_isSelect = value;
			
			if(selectIcon != null) selectIcon.gameObject.SetActive(_isSelect);
			if(spr_icon != null) spr_icon.color = _isSelect ? Color.gray : Color.white;
			if(spr_icon_frame != null) spr_icon_frame.color = _isSelect ? Color.gray : Color.white;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		
		_isSelect = true;
		isSelect = false;
	}
}
