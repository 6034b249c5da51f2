/*
 * Shows the current hero with the player's selected halo and a vertical list of every halo in
 * HaloConfig. OnEnter draws both. While the window is enabled, HALO_INFO_CHANGED notifications
 * redraw only the hero and halo display. Disabling clears the display and removes the listener.
 */
using UnityEngine;

public class HaloWin : MonoBehaviour
{
	public LobbyHeroAnim heroAnim;
	public HaloDisplay haloDisplay;
	public UIButton btn_exit;
	public UIScrollView scrollview;
	public HaloCell temp_cell;

	private ListContainer<HaloCell> container;

	public void Awake()
	{
		btn_exit.onClick.Clear();
		btn_exit.onClick.Add(new EventDelegate(OnClickExit));

		container = new ListContainer<HaloCell>(temp_cell);
	}
	
	void OnEnable()
	{
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.HALO_INFO_CHANGED, OnHaloInfoChanged);
	}

	void OnDisable()
	{
		haloDisplay.Clear();
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.HALO_INFO_CHANGED, OnHaloInfoChanged);
	}

	void OnEnter()
	{
		RefreshInfo();
		RefreshScrollview();
	}

	void RefreshInfo()
	{
		heroAnim.SetHeroID(Singleton<PlayerData>.Instance.currentHero, LobbyHeroAnim.View.Halo);

		// haloList may be null; Find returns the first entry with select set, or null if none is
		// selected, and the display is then cleared below.
		HaloInfo haloInfo = Singleton<PlayerData>.Instance.haloList != null ? Singleton<PlayerData>.Instance.haloList.Find(e=>e.select) : null;
		if (haloInfo != null)
		{
			HaloEffectData haloData = Singleton<HaloConfig>.Instance.GetConfig(haloInfo.id);
			// The evolution level comes from the halo's stored energy: level 0 clears the display,
			// and higher levels choose the prefab for that id and level.
			int evoLevel = haloData.GetEvoLv(haloInfo.energy);
			if (evoLevel > 0)
			{
				string resPath = HaloConfig.GetHaloPrefabPath((int)haloData.id, evoLevel);
				haloDisplay.Display(resPath, 100);
			}
			else
			{
				haloDisplay.Clear();
			}
			return;
		}
		
		haloDisplay.Clear();
	}

	void RefreshScrollview()
	{
		container.Reset();
	
		Vector3 pos = Vector3.zero;

		int startHaloID = 1;
		// Halo ids run from 1 to Count inclusive, so a Count of 4 asks for ids 1, 2, 3 and 4.
		for (int i = startHaloID, n = startHaloID + Singleton<HaloConfig>.Instance.Count; i < n; i++)
		{
			HaloEffectData haloData = Singleton<HaloConfig>.Instance.GetConfig(i);
			HaloCell renddy = container.GetObject();
			container.MoveNext();
			renddy.gameObject.SetActive(true);
			renddy.Refresh(haloData);
			renddy.transform.localPosition = pos;
			// Each cell sits 200 units below the previous one, starting at the origin.
			pos.y -= 200;
		}

		container.UnifyRest(MyUtils.MoveAway);

		scrollview.panel.ResetAnchors();
		scrollview.panel.UpdateAnchors();
		scrollview.ResetPosition();
	}

	private void OnHaloInfoChanged(Notification no)
	{
		// Ignores any other notification id that reaches this handler.
		if (no.id != NotificationID.HALO_INFO_CHANGED) return;
		RefreshInfo();
	}

	#region EventListener

	private void OnClickExit()
	{
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		MyPage.RootPopDown(string.Empty);
	}

	#endregion
}
