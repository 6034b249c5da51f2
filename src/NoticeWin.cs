/*
 * Shows sliding notice bars for social, team, guild and mentor events, plus a server-shutdown
 * countdown. The static Show picks the title and the OK and cancel actions from the notice type,
 * then centres the two labels in the space left of the OK button. Each bar slides down from above
 * when enabled, closes itself after ten seconds or on a button press, and is returned to the pool.
 * Open bars share a static list of panel depths, so that newer bars draw above older ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class NoticeWin : MonoBehaviour
{
	public enum NoticeType
	{
		notice_friend_request,
		notice_friend_accept,
		notice_game_invite,
		notice_liked,
		notice_friend_declined,
		notice_team_request,
		notice_team_declined,
		notice_guild_match_invite,
		notice_guild_donate,
		notice_gvg_start,
		notice_gvg_end,
		notice_apprentice_invite,
		notice_mertor_accept
	}

	public UISprite bg;

	public UILabel info_txt;

	public UILabel title_txt;

	public GameObject btn_ok;

	public GameObject btn_close;

	public string friendName;

	public int friendId;

	/// <summary>
	/// Depths of the open bars, in ascending order; each new bar takes the last depth plus 1, and
	/// Close removes its own.
	/// </summary>
	private static List<int> depth_list = new List<int>();

	/// <summary>
	/// Seconds left before the bar closes itself; it is set to 10 in OnEnable.
	/// </summary>
	private float delay;

	private float startPoint;

	private float endPoint;

	private NoticeType crtType;

	private Action onClickOk;

	private Action onClickCancel;

	private UIPanel selfPanel;

	private void Awake()
	{
		UIEventListener uIEventListener = UIEventListener.Get(btn_ok);
		// Both buttons share one handler, which decides by the clicked object.
		uIEventListener.onClick = (UIEventListener.VoidDelegate)Delegate.Combine(uIEventListener.onClick, new UIEventListener.VoidDelegate(onClick));
		UIEventListener uIEventListener2 = UIEventListener.Get(btn_close);
		uIEventListener2.onClick = (UIEventListener.VoidDelegate)Delegate.Combine(uIEventListener2.onClick, new UIEventListener.VoidDelegate(onClick));
		selfPanel = GetComponent<UIPanel>();
	}

	/// <summary>
	/// Unless force2Appear is set, game and team invites are dropped while SingleGameManager is
	/// enabled, and every notice is dropped while a non-preview game runs. data must contain "id";
	/// an id of 0 shows nothing.
	/// </summary>
	public static void Show(NoticeType type, IDictionary<string, string> data, bool force2Appear = false)
	{
		if (!force2Appear)
		{
			if (SingleGameManager.instance.enabled && (type == NoticeType.notice_game_invite || type == NoticeType.notice_team_request))
			{
				return;
			}
			if (DFE.instance.gameRunning && DFE.instance.roomType != DFE.RoomType.Preview)
			{
				return;
			}
		}
		int senderId = Convert.ToInt32(data["id"]);
		if (senderId == 0)
		{
			return;
		}
		string senderName = string.Empty;
		if (data.ContainsKey("name"))
		{
			// Line breaks are stripped so the name stays on one line.
			senderName = data["name"].Replace("\n", string.Empty).Replace("\r", string.Empty);
		}
		int depth = 100;
		if (depth_list.Count == 0)
		{
			depth_list.Add(100);
		}
		else
		{
			// For example, with bars at 100 and 101 open, closing the 100 bar leaves [101], so the
			// next bar gets 102; once all bars are closed, the next one starts at 100 again.
			depth_list.Add(depth_list[depth_list.Count - 1] + 1);
		}
		depth = depth_list[depth_list.Count - 1];
		NoticeWin noticeWin = GameObjectPool.Instantiate<NoticeWin>("NoticeWin", HUD.instance.transform, default(Vector3));
		noticeWin.selfPanel.depth = depth;
		noticeWin.crtType = type;
		noticeWin.friendId = senderId;
		noticeWin.friendName = senderName;
		// info_txt always shows the sender's name; title_txt carries the type-specific message.
		noticeWin.info_txt.text = noticeWin.friendName;
		noticeWin.btn_ok.SetActive(true);
		// The window comes from a pool, so callbacks left over from an earlier use are cleared
		// first.
		noticeWin.onClickOk = null;
		noticeWin.onClickCancel = null;
		if (type == NoticeType.notice_friend_request)
		{
			noticeWin.onClickOk = noticeWin.AddFriend;
			noticeWin.onClickCancel = noticeWin.AddFriendDecline;
			noticeWin.title_txt.text = Localization.Get("notice-addfriend");
		}
		else if (type == NoticeType.notice_friend_accept)
		{
			noticeWin.btn_ok.SetActive(false);
			noticeWin.title_txt.text = Localization.Get("notice-addfriend-succeed");
		}
		else if (type == NoticeType.notice_friend_declined)
		{
			noticeWin.btn_ok.SetActive(false);
			double seconds = Convert.ToDouble(data["second"]);
			// The "second" value is truncated to whole seconds before it is formatted as the time
			// left.
			noticeWin.title_txt.text = Localization.Format("notice-addfriend-declined", DataParser.GetLeftTime(new TimeSpan(0, 0, (int)seconds)));
		}
		else if (type == NoticeType.notice_team_declined)
		{
			noticeWin.btn_ok.SetActive(false);
			noticeWin.title_txt.text = Localization.Get("notice-team-declined");
		}
		else if (type == NoticeType.notice_liked)
		{
			noticeWin.btn_ok.SetActive(false);
			noticeWin.title_txt.text = Localization.Get("notice-liked");
		}
		else if (type == NoticeType.notice_game_invite)
		{
			// The JoinPrivateMatch result only passes through; nothing else happens on success
			// here.
			noticeWin.onClickOk = delegate
			{
				WebSocketClient.instance.JoinPrivateMatch(data["room"], delegate(bool s)
				{
					if (s)
					{
						return true;
					}
					return false;
				});
			};
			noticeWin.title_txt.text = Localization.Get("notice-game");
		}
		else if (type == NoticeType.notice_team_request)
		{
			noticeWin.onClickOk = delegate
			{
				// A "challenge" entry turns the team accept into a challenge accept for that
				// challenge id; both paths call EnlistCallback.
				if (data.ContainsKey("challenge"))
				{
					WebSocketClient.instance.ChallengeAccept(senderId, int.Parse(data["challenge"]), EnlistCallback);
				}
				else
				{
					WebSocketClient.instance.TeamAccept(senderId, EnlistCallback);
				}
			};
			noticeWin.onClickCancel = delegate
			{
				WebSocketClient.instance.TeamDecline(senderId);
			};
			noticeWin.title_txt.text = Localization.Get("notice-teamrequest");
		}
		else if (type == NoticeType.notice_guild_match_invite)
		{
			noticeWin.onClickOk = delegate
			{
				WebSocketClient.instance.GuildMatchAccept();
			};
			noticeWin.title_txt.text = Localization.Get("notice-game");
		}
		else if (type == NoticeType.notice_guild_donate)
		{
			noticeWin.btn_ok.SetActive(false);
			// The "card" value is an entity id whose localized name is shown with the donated
			// count, for example "name x 5".
			noticeWin.title_txt.text = Localization.Get("donated-shards") + " " + $"{Localization.Get(Grid.GetEnetityInfoByID(int.Parse(data["card"])).name)} x {data["num"]}";
		}
		else if (type == NoticeType.notice_gvg_start)
		{
			noticeWin.btn_ok.SetActive(false);
			noticeWin.title_txt.text = Localization.Format("notice-gvg-start", data["name"].Replace("\n", string.Empty).Replace("\r", string.Empty));
		}
		else if (type == NoticeType.notice_gvg_end)
		{
			noticeWin.btn_ok.SetActive(false);
			noticeWin.title_txt.text = Localization.Get("notice-gvg-over");
		}
		else if (type == NoticeType.notice_apprentice_invite)
		{
			noticeWin.onClickOk = delegate
			{
				// A player who was kicked recently cannot accept. With the default 24-hour
				// penalty, a kick 10 hours ago shows an alert with the 14 hours that remain, and
				// no accept request is sent.
				if (Singleton<PlayerData>.Instance.mentorShip != null && Singleton<PlayerData>.Instance.mentorShip.kickAt != null)
				{
					float gameConfig = Grid.GetGameConfig("mentor_kick_punish", 24f);
					UnityEngine.Debug.LogError(Singleton<PlayerData>.Instance.mentorShip.kickAt.GetType());
					DateTime dateTime = DataParser.ParseDateTime(Singleton<PlayerData>.Instance.mentorShip.kickAt);
					TimeSpan timeSpan = Singleton<ServerData>.Instance.Now - dateTime;
					double totalHours = timeSpan.TotalHours;
					if (totalHours < (double)gameConfig)
					{
						timeSpan = dateTime.AddHours(gameConfig) - Singleton<ServerData>.Instance.Now;
						Alert.Init(Localization.Format("mentor-kick-punish", MyUtils.FormatTimeSpan(timeSpan)));
						return;
					}
				}
				WebSocketClient.instance.MentorApprenticeAccept(noticeWin.friendId, delegate(bool s)
				{
					if (s)
					{
						Singleton<NotificationCenter>.Instance.Notify(NotificationID.MENTOR_ALLOW);
						return true;
					}
					return false;
				});
			};
			noticeWin.title_txt.text = Localization.Get("mentor-apprentice");
		}
		else if (type == NoticeType.notice_mertor_accept)
		{
			noticeWin.btn_ok.SetActive(false);
			noticeWin.title_txt.text = Localization.Get("notice-mentor-accept");
			// The notification is sent as soon as the bar is shown, not on any click.
			Singleton<NotificationCenter>.Instance.Notify(NotificationID.MENTOR_ACCEPT);
		}
		// In single mode outside a preview room, the OK button on invite-type notices is hidden,
		// so the invite cannot be accepted there.
		if (noticeWin.btn_ok.activeSelf && DFE.instance.IsSingleMode() && DFE.instance.roomType != DFE.RoomType.Preview && (type == NoticeType.notice_game_invite || type == NoticeType.notice_team_request || type == NoticeType.notice_guild_match_invite))
		{
			noticeWin.btn_ok.gameObject.SetActive(false);
		}
		Vector3 localPosition = noticeWin.bg.transform.localPosition;
		// The labels are centred in the span between the background's left edge and the OK button,
		// which is used for this even when hidden. For example, with the background centred at 0
		// and 1000 wide, bgLeft is -500; with OK at 300 the span's centre is -100; widths of 100
		// and 200 give totalWidth 310 and labelX -155.
		float bgLeft = localPosition.x - (float)noticeWin.bg.localSize.x * 0.5f;
		float x = noticeWin.btn_ok.transform.localPosition.x;
		float okOffset = x - bgLeft;
		float infoWidth = (noticeWin.info_txt.isVisible && noticeWin.info_txt.isActiveAndEnabled) ? ((float)noticeWin.info_txt.localSize.x) : 0f;
		float titleWidth = (noticeWin.title_txt.isVisible && noticeWin.title_txt.isActiveAndEnabled) ? ((float)noticeWin.title_txt.localSize.x) : 0f;
		float totalWidth = infoWidth + titleWidth + 10f;
		// labelX is the split point between the labels, with the info width to its left. The
		// labels are placed 5 either side of it, which splits the 10-unit gap; a hidden or
		// inactive label counts as 0 width.
		float labelX = bgLeft + okOffset * 0.5f - totalWidth * 0.5f + infoWidth;
		noticeWin.info_txt.transform.localPosition = new Vector3(labelX - 5f, noticeWin.info_txt.transform.localPosition.y, noticeWin.info_txt.transform.localPosition.z);
		noticeWin.title_txt.transform.localPosition = new Vector3(labelX + 5f, noticeWin.title_txt.transform.localPosition.y, noticeWin.title_txt.transform.localPosition.z);
	}

	/// <summary>
	/// Uses the same window without Show's filters or depth stacking. 125 seconds gives the minute
	/// text with 2; 45 gives the second text; 0 or less gives the plain closing text.
	/// </summary>
	public static void ShowServerClose(int second)
	{
		NoticeWin noticeWin = GameObjectPool.Instantiate<NoticeWin>("NoticeWin", HUD.instance.transform, default(Vector3));
		noticeWin.onClickOk = null;
		noticeWin.onClickCancel = null;
		int minutes = second / 60;
		noticeWin.info_txt.text = Localization.Get("system");
		if (minutes > 0)
		{
			noticeWin.title_txt.text = Localization.Format("server-close-minute", minutes);
		}
		else if (second > 0)
		{
			noticeWin.title_txt.text = Localization.Format("server-close-second", second);
		}
		else
		{
			noticeWin.title_txt.text = Localization.Format("server-close", second);
		}
		noticeWin.btn_ok.SetActive(false);
		Vector3 localPosition = noticeWin.bg.transform.localPosition;
		float bgLeft = localPosition.x - (float)noticeWin.bg.localSize.x * 0.5f;
		float x = noticeWin.btn_ok.transform.localPosition.x;
		float okOffset = x - bgLeft;
		float infoWidth = (noticeWin.info_txt.isVisible && noticeWin.info_txt.isActiveAndEnabled) ? ((float)noticeWin.info_txt.localSize.x) : 0f;
		float titleWidth = (noticeWin.title_txt.isVisible && noticeWin.title_txt.isActiveAndEnabled) ? ((float)noticeWin.title_txt.localSize.x) : 0f;
		float totalWidth = infoWidth + titleWidth + 10f;
		float labelX = bgLeft + okOffset * 0.5f - totalWidth * 0.5f + infoWidth;
		noticeWin.info_txt.transform.localPosition = new Vector3(labelX - 5f, noticeWin.info_txt.transform.localPosition.y, noticeWin.info_txt.transform.localPosition.z);
		noticeWin.title_txt.transform.localPosition = new Vector3(labelX + 5f, noticeWin.title_txt.transform.localPosition.y, noticeWin.title_txt.transform.localPosition.z);
	}

	private void OnEnable()
	{
		UIPanel component = MyPage.root.currentPage.GetComponent<UIPanel>();
		int y = (int)component.GetWindowSize().y;
		bg.width = (int)component.GetWindowSize().x;
		// The bar starts just above the window's top edge and slides to rest 2 units inside it;
		// integer division is used. For example, a window 720 high and a bar 80 high give a start
		// of 400 and an end of 322.
		startPoint = (y + bg.height) / 2;
		endPoint = (y - bg.height) / 2 + 2;
		base.transform.localPosition = new Vector2(0f, startPoint);
		TweenPosition.Begin(base.gameObject, 0.2f, new Vector2(0f, endPoint));
		delay = 10f;
		// Close removes this listener; the two calls must stay paired.
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GAME_MODE_CHANGED, OnChangedGameMode);
	}

	private void Update()
	{
		if (delay > 0f)
		{
			delay -= Time.deltaTime;
			// The timer fires once; delay then stays negative, so Close is not repeated by Update.
			if (delay < 0f)
			{
				Close();
			}
		}
	}

	private void onClick(GameObject go)
	{
		// Each button runs its own optional callback and then closes the bar.
		if (go == btn_ok)
		{
			if (onClickOk != null)
			{
				onClickOk();
			}
			Close();
		}
		if (go == btn_close)
		{
			if (onClickCancel != null)
			{
				onClickCancel();
			}
			Close();
		}
	}

	private void AddFriend()
	{
		// Below the friend limit the request is accepted at once; otherwise the alert offers to
		// buy a slot and passes AddFriend to PurchaseWin as the callback.
		if (Singleton<PlayerData>.Instance.friendsInfo.Count < Singleton<PlayerData>.Instance.friendsLimit)
		{
			WebSocketClient.instance.FriendAccept(friendId);
			return;
		}
		Alert.Init(Localization.Format("friend-needmore", Grid.GetAFriendPrice()), delegate
		{
			PurchaseWin.Init(2, AddFriend);
		});
	}

	private void AddFriendDecline()
	{
		WebSocketClient.instance.FriendDecline(friendId);
	}

	private void Close()
	{
		// Recycle waits 0.3 s so the 0.2 s slide-out finishes before the object goes back to the
		// pool.
		TweenPosition.Begin(base.gameObject, 0.2f, new Vector2(0f, startPoint));
		Invoke("Recycle", 0.3f);
		depth_list.Remove(selfPanel.depth);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GAME_MODE_CHANGED, OnChangedGameMode);
	}

	private void OnChangedGameMode(Notification no)
	{
		// If the player enters any embattle mode while a game or team invite is showing, its OK
		// button is hidden.
		if (no.id == NotificationID.GAME_MODE_CHANGED && (crtType == NoticeType.notice_game_invite || crtType == NoticeType.notice_team_request))
		{
			DFE.GameMode gameMode = (DFE.GameMode)(int)no.GetInfo(0);
			if (gameMode == DFE.GameMode.Embattle_Mode || gameMode == DFE.GameMode.Embattle_Prepare || gameMode == DFE.GameMode.Embattle_View)
			{
				btn_ok.gameObject.SetActive(false);
			}
		}
	}

	private void Recycle()
	{
		GameObjectPool.Recycle(base.gameObject);
	}

	private static bool EnlistCallback(bool s)
	{
		if (s)
		{
			HUD.instance.OnEnlist(2);
			return true;
		}
		return false;
	}

	public static void _onGVGFightStart()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary["name"] = Singleton<GuildData>.Instance.crtBattleData.defender.name;
		// An id of -1 passes Show's check for an id of 0; force2Appear bypasses the in-game
		// filters.
		dictionary["id"] = "-1";
		Show(NoticeType.notice_gvg_start, dictionary, true);
	}

	public static void _onGVGFightOver()
	{
		Dictionary<string, string> dictionary = new Dictionary<string, string>();
		dictionary["id"] = "-1";
		Show(NoticeType.notice_gvg_end, dictionary, true);
	}
}
