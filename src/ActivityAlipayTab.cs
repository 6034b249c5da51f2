/*
 * A clipboard-code activity tab. The tab is available only when config holds a non-empty ali_code
 * in a Chinese build, and the play button copies that code.
 */
using UnityEngine;

public class ActivityAlipayTab : TabSubviewBase
{
    public UIButton btn_play;
    
	public static bool HasAlipayActivity()
	{
		string code = BraneVioConfig.GetString ("ali_code", string.Empty);
		return !string.IsNullOrEmpty (code) && BuildSettings.instance.IsChinese;
	}

    void Awake()
    {
        EventDelegate.Add(btn_play.onClick, OnClickPlay);
    }


    public override void Refresh()
    {
        
    }
    
	void OnClickPlay()
	{
		SoundManager.PlaySFX ("Sounds/sfx/decide");
        
		string s = BraneVioConfig.GetString ("ali_code", "TQtvdE70zb");
		MobileNative.SetClipboard (s);
	}
    
}
