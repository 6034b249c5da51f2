/*
 * A pooled modal dialog on the HUD with OK, cancel and close buttons and an optional auto-close
 * countdown. The static Init overloads turn error codes or localization keys into text, size the
 * window to fit it, place the buttons and arm the countdown. Update ticks the countdown, and every
 * button path ends in Close, which recycles the object and notifies the current view.
 */
using System;
using UnityEngine;

public class Alert : MonoBehaviour
{
	public UILabel info_txt;
	public UISprite window;
	public UIButton btn_ok;
	public UIButton btn_cancel;
    public UIButton btn_close;
    
	public Action okAction;
	public Action closeAction;
    
    public string info_str;
    public bool countdownEnable;
    public DateTime countdownTime;
    public bool isLvUp = false;

	public static Alert Init (int errCode)
	{
		// Only these six codes produce an alert; any other code returns null and shows nothing.
		switch (errCode) {
		case 4002:
			return Alert.Init (Localization.Get ("kick-by-login"));
		case 4004:
			return Alert.Init (Localization.Get ("account-be-ban"));
		case 4005:
			return Alert.Init (Localization.Get ("account-verify-failed"));
		case 4006:
			return Alert.Init (Localization.Get ("ping-too-fast"));
		case 4007:
			return Alert.Init (Localization.Get ("reconnect"));
		case 4008:
			return Alert.Init (Localization.Get ("server-maintain"));
		default:
			return null;
		}
	}
    
    public static Alert InitFromServer(string localizeKey, Action action = null, Action action2 = null, int countdown = 0)
	{
		string info = localizeKey;
		// friend-needmore needs the friend price as a format argument, while other keys are looked
		// up directly.
		if (localizeKey.Equals ("friend-needmore"))
		{
			info = Localization.Format ("friend-needmore", Grid.GetAFriendPrice());
		}else{
			info = Localization.Get (localizeKey);
		}
        
		return Init (info, action, action2, countdown);
	}

    public static Alert Init(string info, Action action = null, Action action2 = null, int countdown = 0)
    {
        if (HUD.instance == null)
        {
            return null;
        }

        Alert a1 = GameObjectPool.Instantiate<Alert>("Alert", HUD.instance.transform, Vector3.zero);
        a1.info_str = info;
        a1.info_txt.text = info;

        a1.okAction = action;
        a1.closeAction = action2;
        
        // Height is the label height plus 220, clamped to 270–500: a 100 label gives 320, 20 gives
        // 270 and 400 gives 500.
        a1.window.height = Mathf.Max (270, Mathf.Min (a1.info_txt.height + 220, 500));
        
        Vector3 pos1 = a1.btn_ok.transform.localPosition;
        Vector3 pos2 = a1.btn_cancel.transform.localPosition;
        // With a cancel action, OK shifts to x 120; without one it is centred and cancel is
        // hidden. Both buttons sit 60 above the bottom edge, which is y -100 for height 320.
        pos1.x = a1.closeAction != null ? 120 : 0;
        pos1.y = pos2.y = a1.window.height / -2 + 60;
        a1.btn_ok.transform.localPosition = pos1;
        a1.btn_cancel.transform.localPosition = pos2;
        
        // 是否隐藏取消按钮.
        a1.btn_cancel.gameObject.SetActive(a1.closeAction != null);
        
        if (countdown > 0)
        {
            a1.countdownEnable = true;
            TimeSpan delta = new TimeSpan(0,0, countdown);
            a1.countdownTime = DateTime.Now + delta;
        }
        else
        {
            a1.countdownEnable = false;
        }
        
        // Reset on every Init, so a caller that wants the level-up tracking event must set isLvUp
        // after Init returns.
        a1.isLvUp = false;
        return a1;
    }

    // Use this for initialization
    void Awake()
    {
        // 加载clone样本时系统自动加了点击事件. 先行清除.
        btn_ok.onClick.Clear();
        btn_cancel.onClick.Clear();
        btn_close.onClick.Clear();
        // 设置点击事件.
        EventDelegate.Add(btn_ok.onClick, onClickOK);
        EventDelegate.Add(btn_cancel.onClick, onClickCancel);
        // The close button shares the cancel handler, so closeAction runs for it too.
        EventDelegate.Add(btn_close.onClick, onClickCancel);
    }
    
    void Update()
    {
        if (countdownEnable)
        {
            if (countdownTime <= DateTime.Now)
            {
                Close();
            }
            else
            {
                TimeSpan deltaTime = countdownTime - DateTime.Now;
                // Remaining time is cut to whole seconds and shown under the message, so 4.7 s
                // left shows 00:00:04. Expiry closes the dialog without running either action.
                info_txt.text = info_str + "\n" + new TimeSpan(0, 0, (int)deltaTime.TotalSeconds).ToString();
            }
        }
    }

    // 确定回调.
    private void onClickOK()
    {
        if (isLvUp)
        {
            NewPlayerTracking.Event("F_LvUpButton", null);
        }
        
        SoundManager.PlaySFX ("Sounds/sfx/decide");
        if (okAction != null)
        {
            okAction();
        }
        
        this.Close();
    }

    // 取消回调.
    private void onClickCancel()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        if (closeAction != null)
        {
            closeAction();
        }
        
        this.Close();
    }

    // Close.
    public void Close()
    {
        GameObjectPool.Recycle(gameObject);

    	MyPage.root.NotifyCurrentView();
    }
    
}
