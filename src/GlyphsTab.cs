/*
 * Drives the glyph tab: it shows the glyphs placed in the player's first team's seats, a
 * free-explore countdown, and the buttons for exploring, the bag and composing. Refresh subscribes
 * to four glyph notifications and OnDisable unsubscribes from them, and each handler redraws
 * either the seats or the explore panel. RefreshExpore sets hasFreeExplore, which Update and
 * OnClickExplore1 then read. Dragging a seat moves the shared tempCell icon through the mouse
 * callbacks, and a drop becomes a server swap followed by a redraw.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
using System.Collections.Generic;

public class GlyphsTab : TabSubviewBase
{
	public UILabel explore_num;
	public UILabel explore_cd;
	public UILabel explore_1;
	public UILabel explore_10;
	public UILabel explore_10_ex;
	public UIButton btn_explore_1;
	public UIButton btn_explore_10;
	public UIButton btn_explore_10_ex;
	public UIButton btn_bag;
	public UIButton btn_compose;

	private bool hasFreeExplore = false;
	public GlyphsSeat[] seat_list;
	public GlyphsTips glyphs_tips;
	public IconBase tempCell;

	void Awake()
	{
		// The ten-explore button runs explore config 3 and the extended one runs config 4, which
		// matches the labels RefreshExpore writes.
		btn_explore_1.onClick.Add(new EventDelegate(OnClickExplore1));
		btn_explore_10.onClick.Add(new EventDelegate(OnClickExplore3));
		btn_explore_10_ex.onClick.Add(new EventDelegate(OnClickExplore4));
		btn_bag.onClick.Add(new EventDelegate(OnClickBag));
		btn_compose.onClick.Add(new EventDelegate(OnClickCompose));

		// Every seat reports drag and swap events back to this tab.
		for (int i = 0;i<seat_list.Length;++i)
		{
			seat_list[i].OnSwap = OnSwap;
			seat_list[i].OnMouseUp = OnMouseUp;
			seat_list[i].OnMouseDown = OnMouseDown;
			seat_list[i].OnMouseMove = OnMouseMove;
		}
		Localization.onLocalize += OnLocalize;
	}

	void OnDestroy()
	{
		Localization.onLocalize -= OnLocalize;
	}

	void OnLocalize()
	{
		if (gameObject.activeInHierarchy)
		{
			RefreshGlyphs();
			RefreshExpore();
		}
	}

	/// <summary>
	/// Each frame this shows the time left until the next free explore. With explores left, the
	/// countdown runs from exploreFreeAt plus the free_explore_cd minutes, measured against server
	/// time. With none left, it runs to the next local midnight.
	/// </summary>
	void Update()
	{
		string timeString = string.Empty;
		TimeSpan t;
		if (Singleton<PlayerData>.Instance.exploreNum > 0)
		{
			DateTime freeAt = Singleton<PlayerData>.Instance.exploreFreeAt;
			int interval = (int)Grid.GetGameConfig("free_explore_cd");
			t = freeAt.AddMinutes(interval) - Singleton<ServerData>.Instance.Now;
		}
		else
		{
			t = Singleton<ServerData>.Instance.LocalNow.Date.AddDays(1) - Singleton<ServerData>.Instance.LocalNow;
		}
		if (t.TotalSeconds > 0)
		{
			// Only the two largest units are shown, so 1h05m20s becomes "hour-minute" with 1 and
			// 5, and 45s becomes "second".
			if (t.Hours > 0)
			{
				timeString = Localization.Format("hour-minute", t.Hours, t.Minutes);
			}
			else if (t.Minutes > 0)
			{
				timeString = Localization.Format("minute-second", t.Minutes, t.Seconds);
			}
			else
			{
				timeString = Localization.Format("second", t.Seconds);
			}
			explore_cd.text = Localization.Format("next-free-explore-time", timeString);
		}
		else
		{
			explore_cd.text = string.Empty;
			// Once the countdown reaches zero, the panel is recomputed until RefreshExpore finds a
			// free explore and sets the flag.
			if (!hasFreeExplore)
			{
				RefreshExpore();
			}
		}
	}

	public override void Refresh()
	{
		MyPage.ReplaceSubview("TroopTabPage", "GlyphsTab");
		// These listeners are removed again in OnDisable, so they stay live only while the tab is
		// shown after Refresh.
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GLYPHS_SEAT, OnOpenSeat);
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GLYPHS_SELECT, OnSelectGlyphs);
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GLYPHS_EXPLORE,OnExplore);
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GLYPHS_CHANGE,OnGlyphsChanged);
		RefreshGlyphs();
		RefreshExpore();
	}

	void OnDisable()
	{
		glyphs_tips.gameObject.SetActive(false);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GLYPHS_SEAT, OnOpenSeat);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GLYPHS_SELECT, OnSelectGlyphs);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GLYPHS_EXPLORE,OnExplore);
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GLYPHS_CHANGE,OnGlyphsChanged);
	}
	void MoveAway(MonoBehaviour unused)
	{
		unused.gameObject.SetActive(false);
	}

	void OnSelectGlyphs(Notification no)
	{
		RefreshGlyphs();
	}
	void OnOpenSeat(Notification no)
	{
		RefreshGlyphs();
	}
	void OnExplore(Notification no)
	{
		RefreshExpore();
	}

	void OnGlyphsChanged(Notification no)
	{
		RefreshGlyphs();
	}

	/// <summary>
	/// Seats at or past the length of team 0 are hidden. An open seat, meaning glyphsSeat above
	/// zero, shows that team's glyph id. Every other seat gets -1, and only the first of those gets
	/// true as the second argument.
	/// </summary>
	public void RefreshGlyphs()
	{
		bool shouldOpenPanel = false;
		List<ObscuredInt> team = Singleton<PlayerData>.Instance.glyphsList[0];
		for (int i = 0; i < seat_list.Length; ++i)
		{
			seat_list[i].glyphs_tips = glyphs_tips;
			seat_list[i].index = i;
			if (i >= team.Count)
			{
				seat_list[i].gameObject.SetActive(false);
				continue;
			}
			else seat_list[i].gameObject.SetActive(true);
			if (Singleton<PlayerData>.Instance.glyphsSeat[i] > 0)
			{
				seat_list[i].Initial(team[i],false);
			}
			else
			{
				seat_list[i].Initial(-1,!shouldOpenPanel);
				shouldOpenPanel = true;
			}
		}
	}

	public void OnClickExit()
	{
		SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
		MyPage.RootSwitchBack();
	}

	public void OnClickBag()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		GlyphsBagWin.state = GlyphsBagWin.BagState.Bag;
		MyPage.RootPopUp("GlyphsBagWin");
	}
	public void OnClickCompose()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		GlyphsBagWin.state = GlyphsBagWin.BagState.Compose;
		MyPage.RootPopUp("GlyphsBagWin");
	}
	public void OnClickExplore1()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		// A free explore goes straight to the server, while a paid one goes through the purchase
		// window.
		if (hasFreeExplore)
		{
			Explore(1,true);
		}
		else
		{
			Explore(1, false);
		}
	}
	public void OnClickExplore3()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		Explore(3, false);
	}
	public void OnClickExplore4()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		Explore(4, false);
	}
	/// <summary>
	/// The id picks a GlyphsExploreConfig, whose times and price fill the purchase window for a
	/// paid explore.
	/// </summary>
	private void Explore(int id, bool isFree)
	{
		GlyphsExploreConfig config = Grid.GetGlyphsExploreConfig(id);
		if (!isFree)
		{
			PurchaseWin.Init2(12, Localization.Format("explore-num",config.times), "(c)", config.price, id);
			return;
		}
		// The callback returns true only on success, and then refreshes the panel so that the used
		// free explore shows.
		WebSocketClient.instance.GlyphsExplore(id, true, delegate(bool s) 
		{
			if (s)
			{
				if (isFree) SoundManager.PlaySFX("Sounds/sfx/battle_loot");
				SoundManager.PlaySFX("Sounds/sfx/decide");
				RefreshExpore();
				return true;
			}
			return false;
		});
	}
	public void RefreshExpore()
	{
		// The free-explore cap is free_explore_max, plus one when the player's charge grants the
		// glyphs_explore VIP right. For example, a config of 3 with the right gives 4.
		int times = (int)Grid.GetGameConfig("free_explore_max");
		if (Grid.HasVIPRights(Singleton<PlayerData>.Instance.charge, VIPRights.glyphs_explore))
		{
			times++;
		}
		explore_num.text = Localization.Format("explore-free-times", string.Format("  {0}/{1}", 
			Singleton<PlayerData>.Instance.exploreNum, times));
		GlyphsExploreConfig c1 = Grid.GetGlyphsExploreConfig(1);
		GlyphsExploreConfig c3 = Grid.GetGlyphsExploreConfig(3);
		GlyphsExploreConfig c4 = Grid.GetGlyphsExploreConfig(4);
		hasFreeExplore = false;
		// An explore is free only with a remaining count and either a default exploreFreeAt or a
		// cooldown that has already passed on server time.
		if (Singleton<PlayerData>.Instance.exploreNum > 0)
		{
			if (Singleton<PlayerData>.Instance.exploreFreeAt == default(DateTime))
			{
				hasFreeExplore = true;
			}
			else
			{
				DateTime freeAt = Singleton<PlayerData>.Instance.exploreFreeAt;
				int cd = (int)Grid.GetGameConfig("free_explore_cd");
				if (freeAt.AddMinutes(cd) < Singleton<ServerData>.Instance.Now)
				{
					hasFreeExplore = true;
				}
			}
		}
		if (hasFreeExplore)
		{
			explore_1.text = Localization.Get("free",true) + Localization.Format("explore-num", 1);
		}
		else
		{
			explore_1.text = string.Format("(c){0}\n{1}", c1.price, Localization.Format("explore-num", 1));
		}
		explore_10.text = string.Format("(c){0}\n{1}", c3.price, Localization.Format("explore-num", 10));
		explore_10_ex.text = string.Format("(c){0}\n{1}", c4.price, Localization.Format("explore-num", 10));
		explore_10_ex.text += "\n" + Localization.Format("explore-extend", 3);
	}
	private void OnSwap(int lSeatIndex, int rSeatIndex)
	{
		// Team 0 is the same team that RefreshGlyphs draws, and the seats are redrawn only after
		// the server confirms the swap.
		WebSocketClient.instance.GlyphsSwap(0, lSeatIndex, rSeatIndex, delegate (bool s)
		{
			if (s)
			{
				RefreshGlyphs();
				return true;
			}
			return false;
		});
	}
	
	void OnMouseUp(int seatIndex)
	{
		tempCell.gameObject.SetActive(false);
	}

	void OnMouseDown(int seatIndex)
	{
		tempCell.gameObject.SetActive(true);
		// The icon is parked far away until the first OnMouseMove places it under the pointer.
		tempCell.transform.localPosition = Vector3.one * 100000f;
		var seat = seat_list[seatIndex];
		tempCell.SetIconInfo(string.Format("glyphs{0}", seat.glyphsId), 1, IconBase.Shape.Square);
	}

	void OnMouseMove(int seatIndex, Vector2 localPos)
	{
		tempCell.transform.localPosition = localPos;
	}
}
