/*
 * Shows one mentor-relationship entry (mentor, apprentice or fellow apprentice) in a list and
 * offers the matching kick or leave action. Awake wires the two buttons once, and Init must run
 * before either is clicked, because both handlers read the stored _info. A successful server call
 * only broadcasts a notification, so refreshing the list is left to whoever listens.
 */
using UnityEngine;

public class MentorApprenticeItem : MonoBehaviour
{
	public UILabel name_txt;

	public UISprite icon_spr;

	public UIButton kick_btn;

	public UIButton away_btn;

	public UILabel state_txt;

	public UILabel relationship_txt;

	public UILabel level_txt;

	private MentorPlayerInfo _info;

	private void Awake()
	{
		// Clearing before adding leaves exactly one handler per button, even if the buttons were
		// already wired in the prefab.
		kick_btn.onClick.Clear();
		away_btn.onClick.Clear();
		kick_btn.onClick.Add(new EventDelegate((EventDelegate.Callback)OnClockKick));
		away_btn.onClick.Add(new EventDelegate((EventDelegate.Callback)OnClockAway));
	}

	public void Init(MentorPlayerInfo info)
	{
		_info = info;
		name_txt.text = info.nickname;
		// Hero ids below 1000 fall back to the sprite for troop 1001, so an unset hero (for
		// example 0) still shows an icon.
		if (info.currentHero < 1000)
		{
			icon_spr.spriteName = string.Format("troop_{0}_circle", 1001);
		}
		else
		{
			icon_spr.spriteName = string.Format("troop_{0}_circle", info.currentHero);
		}
		// Kick is offered only on apprentice rows and leave only on the mentor row, so a fellow
		// apprentice row shows neither button.
		kick_btn.gameObject.SetActive(info.type == MentorPlayerInfo.MentorType.Apprentice);
		away_btn.gameObject.SetActive(info.type == MentorPlayerInfo.MentorType.Mentor);
		level_txt.text = Localization.Format("lv-display", info.lv);
		if (info.type == MentorPlayerInfo.MentorType.Apprentice)
		{
			relationship_txt.text = Localization.Get("apprentice");
			// finish must be exactly 1 to count as finished; any other value shows the unfinished
			// text.
			state_txt.text = ((info.finish == 1) ? Localization.Get("mentor-finish") : Localization.Get("mentor-unfinish"));
		}
		else if (info.type == MentorPlayerInfo.MentorType.Mentor)
		{
			relationship_txt.text = Localization.Get("mentor");
			state_txt.text = string.Empty;
		}
		else if (info.type == MentorPlayerInfo.MentorType.FellowApprentice)
		{
			relationship_txt.text = Localization.Get("fellow-apprentice");
			state_txt.text = ((info.finish == 1) ? Localization.Get("mentor-finish") : Localization.Get("mentor-unfinish"));
		}
	}

	private void OnClockKick()
	{
		// Sends the stored player's id; on success the MENTOR_KICK broadcast is the only local
		// effect.
		WebSocketClient.instance.MentorKick(_info.id, delegate(bool b)
		{
			if (b)
			{
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.MENTOR_KICK);
				return true;
			}
			return false;
		});
	}

	private void OnClockAway()
	{
		// Unlike kick, no id is sent: the request concerns the local player's own mentor.
		WebSocketClient.instance.MentorAway(delegate(bool b)
		{
			if (b)
			{
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.MENTOR_AWAY);
				return true;
			}
			return false;
		});
	}
}
