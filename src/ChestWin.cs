/*
 * Chest detail panel that slides in beside a lobby chest. Show picks an offer from the chest state
 * and the number of other chests already unlocking: start a timed unlock, open at once for
 * crystals, or nothing for other states. ClickOK sends the matching request. ClickCancel slides
 * the panel out, and OnTweenFinished hides the object once isShow is false. Update keeps the
 * remaining-time text live while the chest unlocks, and a language change re-runs Show for the
 * current chest.
 */
using UnityEngine;

public class ChestWin : MonoBehaviour {

	public UILabel title_txt;
	public UILabel content_txt;
	public UILabel arena_txt;
	public UIButton ok_btn;
	public GameObject cancel_btn;
	public UILabel ok_text;
	public UISprite win_spr;

	private TweenPosition tween;
	private System.Action ok_action;

	private Chest _chest;
	private int crystalForOpen;
	private bool isShow;
	private bool isOtherUnlocking;

	public bool IsShow {
		get {
			return isShow;
		}
	}

    private void Awake() {
		Localization.onLocalize += OnLocalize;
    }

	private void OnDestroy() {
		Localization.onLocalize -= OnLocalize;
	}

    private void OnLocalize()
    {
        if (gameObject.activeInHierarchy && _chest != null)
        {
            Show(_chest);
        }
    }

	private void Start () {
		ok_btn.onClick.Add( new EventDelegate( ClickOK ) );
		UIEventListener.Get( cancel_btn ).onClick += ClickCancel;
		tween = GetComponent<TweenPosition>();
	}
	
	// Update is called once per frame
	private void Update () {
		if ( _chest == null ) {
			return;
		}
		// Only the unlocking state has live text; other states keep the text that Show set.
		if ( _chest.chestState == Chest.ChestState.Unlocking ) {
			string content = Localization.Get( "unlocking", true ) + " " + _chest.GetLeftTime();
			content_txt.text = content;
		}
	}

	public void Show ( Chest chest ) {
		_chest = chest;
		string content = string.Empty;
		string ok = string.Empty;

		isOtherUnlocking = false;

		// The limit on chests unlocking at once is 1, or 2 with the unlock_2 VIP right.
		int unlockChestMax = 1;
		if (Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.unlock_2))
		{
			unlockChestMax = 2;
		}

		int otherUnlockCount = 0;
		for(int i=0;i<LobbyPage.instance.chests.Length;++i)
		{
			// Skips the shown chest itself when counting other unlocking chests.
			if(LobbyPage.instance.chests[i] == _chest)
			{
				continue;
			}
			if(LobbyPage.instance.chests[i].chestState == Chest.ChestState.Unlocking)
			{
				otherUnlockCount++;
				// Counting stops once the other unlocking chests reach the limit; from then on a
				// locked chest can only be opened with crystals.
				if(otherUnlockCount >= unlockChestMax)
				{
					isOtherUnlocking = true;
					break;
				}
			}
		}

		crystalForOpen = 0;
		if ( chest.chestState == Chest.ChestState.Unlocking ) {
			crystalForOpen = _chest.CrystalForOpen();
			content = Localization.Get( "unlocking", true );
            ok = string.Format("(c){0}\n{1}", crystalForOpen, Localization.Get("open-now", true));
		} else if ( chest.chestState == Chest.ChestState.Locked ) {
            if (isOtherUnlocking)
            {
				crystalForOpen = _chest.CrystalForOpen();
                content = Localization.Get("other-chest-unlocking", true);
                ok = string.Format("(c){0}\n{1}", crystalForOpen, Localization.Get("open-now", true));
                
            }
            else
            {
                float _unlockTime = _chest.config.time;

                ActivityInfo info = Grid.GetActivityByType((int)ActivityType.CHEST_UNLOCK);
                if (info != null)
                {
                    // value1 is parsed with the invariant culture and cuts the unlock time by that
                    // fraction; for example, a rate of 0.5 turns 3 into 1.5.
                    var rate = float.Parse(info.value1, System.Globalization.CultureInfo.InvariantCulture);
                    _unlockTime *= (1 - rate);
                }

                // float to timespan
                int _hour = (int)_unlockTime;
                _unlockTime = (_unlockTime - _hour) * 60;
                int _min = (int)_unlockTime;
                _unlockTime = (_unlockTime - _min) * 60;
                int _sec = (int)_unlockTime;

                // TimeSpan carries hours over 23 into days, so 30 hours reads as 1 day 6 hours and
                // uses the day-hour format.
                System.TimeSpan _timeSpan = new System.TimeSpan(_hour, _min, _sec);

                string str = string.Empty;

                // Formats with the largest unit and the next one. In the hour and minute branches,
                // a zero next unit falls back to the single-unit key, so 2 h 0 min uses hours.
                if (_timeSpan.Days > 0)
                {
                    str = Localization.Format("day-hour", _timeSpan.Days, _timeSpan.Hours);
                }
                else if (_timeSpan.Hours > 0)
                {
                    if (_timeSpan.Minutes > 0)
                    {
                        str = Localization.Format("hour-minute", _timeSpan.Hours, _timeSpan.Minutes);
                    }
                    else
                    {
                        str = Localization.Format("hours", _timeSpan.Hours);
                    }
                }
                else if (_timeSpan.Minutes > 0)
                {
                    if (_timeSpan.Seconds > 0)
                    {
                        str = Localization.Format("minute-second", _timeSpan.Minutes, _timeSpan.Seconds);
                    }
                    else
                    {
                        str = Localization.Format("minutes", _timeSpan.Minutes);
                    }
                }
                else
                {
                    str = Localization.Format("second", _timeSpan.Seconds);
                }

                content = Localization.Format("chest-unlock-time", str);
                ok = Localization.Get("unlock", true);
            }
		} else {
			// Any other state leaves the panel unchanged, although _chest already points at the
			// new chest.
			return;
		}
		
		title_txt.text = Localization.Get( _chest.config.name, true );
		ArenaConfig arenaConfig = Grid.GetArenaConfig( _chest.arena > 0 ? _chest.arena : 1 );
		arena_txt.text = Localization.Format( "arena-level", Localization.Get( arenaConfig.name,true ) );
		content_txt.text = content;
		ok_text.text = ok;
		win_spr.transform.position = new Vector3( win_spr.transform.position.x, chest.transform.position.y, win_spr.transform.position.z );
		gameObject.SetActive( true );
		isShow = true;

		UIPanel arenaPanel = win_spr.transform.parent.GetComponent<UIPanel>();
		// The target x places a centred sprite against the panel's left edge; a panel 800 wide and
		// a sprite 300 wide give -400 + 150 = -250.
		var toX =arenaPanel.width * -0.5f + win_spr.width * 0.5f;	
		tween = TweenPosition.Begin( win_spr.gameObject, 0.2f, new Vector3( toX, win_spr.gameObject.transform.localPosition.y, win_spr.gameObject.transform.localPosition.z ) );
		tween.AddOnFinished( OnTweenFinished );

		Singleton<NotificationCenter>.Instance.Notify( NotificationID.SHOW_CHEST_VIEW );
	}

	public void OnTweenFinished() {
		if ( !isShow ) {
			gameObject.SetActive( false );
		}
	}

	private void ClickOK() {
		SoundManager.PlaySFX( "Sounds/sfx/decide" );
		// A locked chest with a free unlock slot starts the timed unlock; every other case here is
		// an instant open paid with crystalForOpen.
		if ( _chest.chestState == Chest.ChestState.Locked && !isOtherUnlocking) {
			WebSocketClient.instance.UnlockChest( _chest.index, ( s ) => {
				if(s)
				{
					LobbyPage.instance.SetChest();
					ClickCancel();
					return true;
				}
				return false;
			} );
			return;
		}
		// When crystals are short, confirming the alert closes this panel and asks for the charge
		// view instead of sending a request.
		if ( Singleton<PlayerData>.Instance.crystal < crystalForOpen ) {
			Alert.Init( Localization.Get( "not-enough-crystal" , true ), () => {
				ClickCancel();
                Singleton<NotificationCenter>.Instance.Notify(NotificationID.SHOW_CHARGE);
			} );
			return;
		}
		WebSocketClient.instance.OpenChestByCrystal( _chest.index, ( s ) => {
			if ( s ) {
				_chest.Reset();
				ClickCancel();
				return true;
			}
			return false;
		} );
	}

	/// <summary>
	/// If visible, slides out to x = -810 and lets OnTweenFinished deactivate; if already hidden,
	/// deactivates at once. The optional GameObject parameter lets this method serve as the cancel
	/// button's click handler.
	/// </summary>
	public void ClickCancel( GameObject go = null ) {
		if ( isShow ) {
			isShow = false;
			tween = TweenPosition.Begin( win_spr.gameObject, 0.2f, new Vector3( -810, win_spr.gameObject.transform.localPosition.y, win_spr.gameObject.transform.localPosition.z ) );
			tween.AddOnFinished( OnTweenFinished );
		} else {
			gameObject.SetActive( false );
		}
	}
}
