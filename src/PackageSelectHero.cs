/*
 * A popup for picking one hero from a grid of TroopIcon entries, which reports the chosen id
 * through callback when confirmed. SetEnable is the entry point: it shows or hides root and, when
 * showing, builds one of three lists chosen by Mode, then preselects an icon by moving
 * select_frame_spr under it. Each list builder resets the container, places icons five per row,
 * sizes drag_view to the rows used, and passes the leftover entries to MoveAway. Confirm and exit
 * both close the popup through SetEnable(false). Confirm calls callback before closing, and exit
 * calls closeCallback after closing.
 */
using System;
using UnityEngine;

public class PackageSelectHero : MonoBehaviour
{
	/// <summary>
	/// Chooses which list SetEnable builds: ShowChipList, ShowNotOwner or ShowExploreHero.
	/// </summary>
	public enum Mode
	{
		HeroTop,
		HeroExchange,
		HeroExplore
	}

	public GameObject root;
	public UIButton confrim_btn;
	public UIButton exit_btn;
	public UIScrollView scrollview;
	public TroopIcon troop_icon;
	public UISprite select_frame_spr;
	public UIWidget drag_view;
	public UILabel lbl_title;

	/// <summary>
	/// Built from the troop_icon template. Each list calls Reset, then GetObject and MoveNext once
	/// per shown hero, and then UnifyRest to pass the unused entries to MoveAway.
	/// </summary>
	private ListContainer<TroopIcon> container;
	/// <summary>
	/// Set by OnClickChipIcon and read on confirm. Nothing clears it between openings of the popup.
	/// </summary>
	private int crt_select_id;

	/// <summary>
	/// Grid layout: the first icon sits at (-458, -30), and each step moves 120 right. Every fifth
	/// icon wraps the next one to a new row 120 lower, so the sixth icon lands at (-458, -150).
	/// </summary>
	private const float START_OFFSET_X = -458f;
	private const float START_OFFSET_Y = -30f;
	private const float ICON_DISTANCE_X = 120f;
	private const float ICON_DISTANCE_Y = 120f;
	private const int NUM_PER_LINE = 5;

	public Action<int> callback;
	public Action closeCallback;


	void Awake()
	{
		container = new ListContainer<TroopIcon> (troop_icon, true, null);
		exit_btn.onClick.Add(new EventDelegate(new EventDelegate.Callback(OnClickExit)));
		confrim_btn.onClick.Add(new EventDelegate(new EventDelegate.Callback(OnClickConfrim)));
	}


	private void ShowChipList()
	{
		// The frame is pulled back under this panel before the icons are reused, because hiding an
		// icon with MoveAway would also hide a frame parented to it.
		select_frame_spr.transform.parent = this.transform;
		container.Reset();

		var written_x = START_OFFSET_X;
		var written_y = START_OFFSET_Y;
		var cnt = 1;

		foreach( var pair in Singleton<PlayerData>.Instance.heroList )
		{
			// Skips heroes with level 0 or below, and heroes that have reached both level 30 and
			// skillLV 18.
			if( pair.Value.level <= 0 || (pair.Value.level >= 30 && pair.Value.skillLV >= 18) )
				continue;
			var entity = Grid.GetEnetityInfoByID( pair.Value.id );
			if( !entity.IsHero() )
				continue;
			var icon = container.GetObject();
			container.MoveNext();
			icon.SetTroopID( (int)entity.id, true );
			icon.SetClickCallback( OnClickChipIcon );
			icon.transform.localPosition = new Vector3( written_x, written_y, 0f );
			if( cnt % NUM_PER_LINE == 0 )
			{
				written_x = START_OFFSET_X;
				written_y -= ICON_DISTANCE_Y;
			}
			else
				written_x += ICON_DISTANCE_X;
			cnt++;
		}
		// written_y is where the next icon would go. With 3 icons it stays at -30, giving height
		// 150. With 5 icons it has already dropped to -150, giving height 270.
		drag_view.height = Mathf.CeilToInt( ICON_DISTANCE_Y - written_y );
		scrollview.ResetPosition();
		container.UnifyRest( MoveAway );
	}


	private void ShowNotOwner()
	{
		select_frame_spr.transform.parent = this.transform;
		container.Reset();

		var written_x = START_OFFSET_X;
		var written_y = START_OFFSET_Y;
		int n = 1;

		// Lists every hero entity the player does not own, so it is driven by the entity table
		// rather than by heroList.
		foreach( var pair in Grid.enetityDic )
		{
			if( !pair.Value.IsHero() )
				continue;
			if( Singleton<PlayerData>.Instance.HasHero( pair.Key ) )
				continue;
			var entity = pair.Value;
			var icon = container.GetObject();
			container.MoveNext();
			icon.SetTroopID( (int)entity.id, true );
			icon.SetClickCallback( OnClickChipIcon );
			icon.transform.localPosition = new Vector3( written_x, written_y, 0f );
			if( n % NUM_PER_LINE == 0 )
			{
				written_x = START_OFFSET_X;
				written_y -= ICON_DISTANCE_Y;
			}
			else
				written_x += ICON_DISTANCE_X;
			n++;
		}
		drag_view.height = Mathf.CeilToInt( ICON_DISTANCE_Y - written_y );
		scrollview.ResetPosition();
		container.UnifyRest( MoveAway );
	}


	/// <summary>
	/// Lists owned heroes and returns the first clickable icon, or null if none can be clicked.
	/// </summary>
	private TroopIcon ShowExploreHero()
	{
		select_frame_spr.transform.parent = this.transform;
		container.Reset();

		var written_x = START_OFFSET_X;
		var written_y = START_OFFSET_Y;
		int n = 1;
		var targetIcon = (TroopIcon)null;
		bool isexplore = false;

		foreach( var pair in Singleton<PlayerData>.Instance.heroList )
		{
			if( pair.Value.level <= 0 )
				continue;
			bool canclick = false;
			// Only the dates are compared. A hero can be clicked only when its explore date is
			// strictly before today's server date.
			var now = Singleton<ServerData>.Instance.Now.Date;
			var expiretime = pair.Value.explore.Date;
			if( expiretime < now )
				canclick = true; 
			var entity = Grid.GetEnetityInfoByID( pair.Value.id );
			if( !entity.IsHero() )
				continue;
			var icon = container.GetObject();
			container.MoveNext();
			icon.SetTroopID( (int)entity.id, canclick );
			if( canclick )
			{
				icon.SetClickCallback( OnClickChipIcon );
				if( targetIcon == null )
					targetIcon = icon;
				isexplore = true;
			}
			else
			{
				// Icons that cannot be clicked get a null callback, so an earlier handler on a
				// reused icon does not remain.
				icon.SetClickCallback( null );
			}
			icon.transform.localPosition = new Vector3( written_x, written_y, 0f );
			if( n % NUM_PER_LINE == 0 )
			{
				written_x = START_OFFSET_X;
				written_y -= ICON_DISTANCE_Y;
			}
			else
				written_x += ICON_DISTANCE_X;
			n++;
		}
		drag_view.height = Mathf.CeilToInt( ICON_DISTANCE_Y - written_y );
		scrollview.ResetPosition();
		container.UnifyRest( MoveAway );

		// Runs after SetEnable has turned confirm on, so it disables confirm when no listed hero
		// can be clicked.
		confrim_btn.isEnabled = isexplore;
		return targetIcon;
	}


	void MoveAway(MonoBehaviour unused) { unused.gameObject.SetActive( false ); }


	private void OnClickChipIcon(GameObject go, int chipID)
	{
		// Centers the frame on the clicked icon. Toggling it inactive and then active makes Unity
		// run its OnDisable and OnEnable even if it was already showing.
		select_frame_spr.transform.parent = go.transform;
		select_frame_spr.transform.localPosition = Vector3.zero;
		select_frame_spr.gameObject.SetActive( false );
		select_frame_spr.gameObject.SetActive( true );
		crt_select_id = chipID;
	}

	void OnClickConfrim()
	{
		SoundManager.PlaySFX("Sounds/sfx/decide");
		if( callback != null )
		{
			// Passes whatever id was last selected, which can be the preselected template id if
			// the user never clicked an icon.
			callback( crt_select_id );
		}
		SetEnable( false );
	}

	void OnClickExit()
	{
		SoundManager.PlaySFX("Sounds/sfx/cancel");
		SetEnable( false );
		if( closeCallback != null )
			closeCallback();
	}

	public void SetEnable(bool enable, string title = "", Mode mode = Mode.HeroTop)
	{
		root.SetActive( enable );
		if( enable )
		{
			lbl_title.text = title;
			confrim_btn.isEnabled = true;
			if( mode == Mode.HeroExchange )
			{
				ShowNotOwner();
				// The preselection uses the troop_icon template's object and its current id, not
				// an entry from the list just built.
				OnClickChipIcon( this.troop_icon.gameObject, this.troop_icon.GetTroopID() );
			}
			else if( mode == Mode.HeroTop )
			{
				ShowChipList();
				OnClickChipIcon( this.troop_icon.gameObject, this.troop_icon.GetTroopID() );
			}
			else if( mode == Mode.HeroExplore )
			{
				var firstItem = ShowExploreHero();
				if( firstItem != null )
				{
					OnClickChipIcon( firstItem.gameObject, firstItem.GetTroopID() );
				}
				else
				{
					// When no hero can be clicked, the frame stays active but is moved to world
					// position (100000, 100000, 100000), well away from the grid.
					select_frame_spr.transform.position = Vector3.one * 100000f;
				}
			}
		}
	}
}
