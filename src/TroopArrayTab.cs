/*
 * Builds and drives a scrollable troop roster panel. It shows the current or trial hero in a fixed
 * slot, the player's selected troops in a top row, then owned and trial troops that are not
 * selected, then entities the player does not own, each as a clickable icon. ShowTroopList removes
 * the scroll view's children (except keepSet) and lays out all sections from top to bottom with a
 * running y cursor. It records the icons in selectSet, unselectSet and notownSet, which clicks,
 * refreshes and swap animations later search by troop id. Clicking an icon opens the hero or troop
 * info tab and remembers its id in crtTroopID. In the SwitchTroop state, a following click on a
 * selected troop sends ChooseTroop, and on success the list is rebuilt and the moved icons are
 * animated from their recorded positions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public  class TroopArrayTab : TabSubviewBase {

    /// <summary>
    /// Template for every roster icon. Pooled copies are parented to the scroll view, and its own
    /// TroopIcon is reused as the first selected slot, so keepSet spares it when the list is
    /// rebuilt.
    /// </summary>
    public UnityEngine.GameObject go_troopIcon;
    public UnityEngine.GameObject go_titleSelected;
    public UnityEngine.GameObject go_titleTroopGot;
    public UnityEngine.GameObject go_titleComingSoon;
    
    public UISprite spr_hero_icon;
    public UISprite spr_hero_frame;

    public UIScrollView scrollView;
    public UIWidget widget_dragScrollView;
    public UISprite spr_troopHelp;
    public UISprite spr_buffDetail;
    public HeroInfoTab tab_hero;
    public TroopInfoTab tab_troop;

    public UISprite srcoll_bg;

    public StrengthModule strengthModule;

    public BuffDetailView buffView;

    /// <summary>
    /// Component on go_troopIcon; ShowTroopList gives it the first entry of troopSelected instead
    /// of instantiating a pooled icon.
    /// </summary>
    private TroopIcon baseTroopIcon;
    /// <summary>
    /// Component on the fixed hero sprite. It shows the trial hero while one is active, otherwise
    /// the current hero, and SwopHero animates it.
    /// </summary>
    private TroopIcon heroIcon;

    /// <summary>
    /// Id of the last clicked icon whose info tab is open, or -1. In SwitchTroop it is the troop
    /// that will replace the next selected troop clicked.
    /// </summary>
    private int crtTroopID = -1;
    private int crtHeroID = -1;

    /// <summary>
    /// Children of the scroll view that DestroyChildren must keep on every rebuild; filled once in
    /// Awake.
    /// </summary>
    private HashSet<UnityEngine.GameObject> keepSet = new HashSet<UnityEngine.GameObject>();

    /// <summary>
    /// Icons for troopSelected, refilled by ShowTroopList. SetState shakes these, and the swap code
    /// finds positions here by troop id.
    /// </summary>
    private HashSet<TroopIcon> selectSet = new HashSet<TroopIcon>();
    public HashSet<TroopIcon> SelectSet { get { return selectSet; } }

    /// <summary>
    /// Owned heroes and troops plus unexpired trial troops that are not in troopSelected;
    /// RefreshHeroInfo and SwopHero search here.
    /// </summary>
    private HashSet<TroopIcon> unselectSet = new HashSet<TroopIcon>();
    public HashSet<TroopIcon> UnselectSet { get { return unselectSet; } }

    /// <summary>
    /// Entities the player has neither as hero nor as troop, minus hidden entries and ids 2001 and
    /// 2002.
    /// </summary>
    private HashSet<TroopIcon> notownSet = new HashSet<TroopIcon>();
    public HashSet<TroopIcon> NotOwnSet { get { return notownSet; } }

    /// <summary>
    /// Forgets the remembered click, so the next click on any icon counts as a new selection rather
    /// than a toggle.
    /// </summary>
    public void ClearID()
    {
        crtTroopID = -1;
    }

    private float titleStartY;
    private float titleStartX;
    private float iconStartX;

    private State _crtState;
    public State crtState
    {
        get { return _crtState; }
        private set { _crtState = value; }
    }

    public enum State
    {
        Normal,
        SwitchTroop
    }

    /// <summary>
    /// Selected troops end their row after the sixth icon, while owned and unowned grids wrap every
    /// nine. Spacing is in local units: 105 across, 114 down per row, 40 below each title.
    /// </summary>
    private const int NUM_PER_LINE = 6;
    private const int NUM_PER_LINE_TOTAL = 9;
    private const float ICON_DISTANCE_X = 105f;
    private const float ICON_DISTANCE_Y = 114f;
    private const float TITLE_DISTACE_Y = 40f;
    /// <summary>
    /// Static scratch lists shared by all instances, sized to the selected-troop count. Just before
    /// a ChooseTroop request they hold each selected id and its icon position, so the callback can
    /// animate icons that moved.
    /// </summary>
    private static dfList<int> _intBuffer = new dfList<int>(GlobalConfig.TROOP_SELECTED_NUM);
    private static dfList<Vector3> _v3Buffer = new dfList<Vector3>(GlobalConfig.TROOP_SELECTED_NUM);

    //internal update glyphs
    public static bool  glyphs_changed = false;

	/// <summary>
	/// Registers the click handlers, fills keepSet and grabs both TroopIcon components. The first
	/// ShowTroopList is deferred to the second Update through _init_frame_count rather than run
	/// here.
	/// </summary>
	void Awake(){
        UIEventListener.Get(spr_troopHelp.gameObject).onClick += OnClickHelp;
        UIEventListener.Get(spr_buffDetail.gameObject).onClick += OnClickBufferDetail;

        keepSet.Add(go_troopIcon);
        keepSet.Add(go_titleSelected);
        keepSet.Add(go_titleTroopGot);
        keepSet.Add(go_titleComingSoon);
        keepSet.Add(spr_hero_icon.gameObject);
        keepSet.Add(widget_dragScrollView.gameObject);
        keepSet.Add(srcoll_bg.gameObject);

        baseTroopIcon = go_troopIcon.GetComponent<TroopIcon>();
        heroIcon = spr_hero_icon.GetComponent<TroopIcon>();
        heroIcon.SetClickCallback(OnClickTroopIcon);

        scrollView.ResetPosition();
        _init_frame_count = 2;

        // The handler is only removed in OnDestroy, so it stays attached while the object is
        // inactive; OnLocalize therefore checks activeSelf itself.
        Localization.onLocalize += this.OnLocalize;
	}

	void OnDestroy(){
        Localization.onLocalize -= this.OnLocalize;
	}

	private void OnLocalize(){
        if( this.gameObject.activeSelf ){
            // Re-requests info for the id each open tab already shows, so its text is reloaded in
            // the new language.
            if(tab_troop.IsOpen()){
                tab_troop.RefreshInfo(tab_troop.CrtID);
            }
            if (tab_hero.IsOpen())
            {
                tab_hero.RefreshInfo(tab_hero.CrtID);
            }
		}
	}

    /// <summary>
    /// titleStartX and titleStartY come from the selected-troops title; ShowTroopList re-reads both
    /// and resets iconStartX on each rebuild.
    /// </summary>
    void Start()
    {
        titleStartY = go_titleSelected.transform.localPosition.y;
        titleStartX = go_titleSelected.transform.localPosition.x;
        iconStartX = -120f;
    }

    /// <summary>
    /// Awake sets this to 2 and each Update decrements it. When it reaches 0 on the second Update
    /// the list is built, and since it then stays 0 this happens once.
    /// </summary>
    private int _init_frame_count = 2;
	void Update(){
        if (_init_frame_count > 0)
        {
            _init_frame_count--;
            if (_init_frame_count == 0)
            {
                ShowTroopList();
            }
        }

	}

    /// <summary>
    /// Listeners are held only while enabled, so hero or glyph changes made while the tab is hidden
    /// are applied only by Refresh or a later rebuild.
    /// </summary>
    void OnEnable()
    {
        NotificationCenter.Instance.AddListener(NotificationID.HERO_INFO_CHANGED, OnHeroInfoChanged);
        NotificationCenter.Instance.AddListener(NotificationID.GLYPHS_CHANGE, OnGlyphsChanged);
    }

    void OnDisable()
    {
        NotificationCenter.Instance.RemoveListener(NotificationID.HERO_INFO_CHANGED, OnHeroInfoChanged);
        NotificationCenter.Instance.RemoveListener(NotificationID.GLYPHS_CHANGE, OnGlyphsChanged);
    }

    /// <summary>
    /// Full reset when the tab is shown. It swaps this subview into the page, rebuilds skill data,
    /// hides the buff view and closes both info tabs at once, leaves SwitchTroop and forgets the
    /// clicked id. It then rebuilds the list, the hero frame and the strength value in that order.
    /// </summary>
    public override void Refresh()
    {
        MyPage.ReplaceSubview("TroopTabPage", "TroopArrayTab");

        HeroSkillController.CreateCurrentSkillData();

        buffView.gameObject.SetActive(false);
        tab_hero.SuddenClose();
        tab_troop.SuddenClose();

        SetState(State.Normal);
        crtTroopID = -1;
        strengthModule.HideAddition();
        ShowTroopList();
        RefreshHeroInfo(true);
        RefreshStrength();
    }

    /// <summary>
    /// Setting the same state again does nothing; otherwise every selected icon starts or stops
    /// shaking to match.
    /// </summary>
    public void SetState(State s)
    {
        if (crtState == s)
            return;

        crtState = s;

        // 重新设置需要晃动的内容
        foreach (var icon in selectSet)
        {
            if (s == State.SwitchTroop)
            {
                icon.Shake();
            }
            else
            {
                icon.StopShake();
            }
        }

        // Entering SwitchTroop resets the scroll view, so the top of the list, where the selected
        // row is laid out, is visible.
        if(crtState == State.SwitchTroop)
        {
            scrollView.ResetPosition();
        }
    }

    /// <summary>
    /// Rebuilds the whole roster from PlayerData and Grid. The y cursor sy starts at the selected
    /// title and only moves down; each section places a title, then icons left to right with
    /// wrapped rows, and the final sy sets the drag area height. Passing resetPos false keeps the
    /// current scroll offset, as after swaps, glyph changes and purchases.
    /// </summary>
    private void ShowTroopList(bool resetPos = true)
    {
        var isOpen = false;
        //刷新技能数据
        //内部保存上一次已更新的结果，故icon改变不需要刷新
        if(glyphs_changed){
            // glyphs_changed is static, so one rebuild on any instance consumes it.
            HeroSkillController.CreateCurrentSkillData();
            glyphs_changed = false;
        }

        // Removes everything under the scroll view except keepSet entries, including icons from
        // the previous build. The three icon sets are each cleared just before their section is
        // refilled.
        GameObjectExtension.DestroyChildren(scrollView.gameObject, keepSet);


        // -448 is the left column for the owned and unowned grids; the selected row starts 60
        // further right.
        titleStartY = go_titleSelected.transform.localPosition.y;
        titleStartX = go_titleSelected.transform.localPosition.x;
        iconStartX = -448f;

        Vector3 pos = Vector3.zero;
        float sx;
        float sy = titleStartY;

        pos.x = titleStartX;
        pos.y = titleStartY;
        go_titleTroopGot.transform.localPosition = pos;

        sy -= TITLE_DISTACE_Y;

        // The hero slot shows the trial hero while hasTrailHero holds; otherwise it shows the
        // current hero, taken from heroList by hero id.
        if (Singleton<PlayerData>.Instance.hasTrailHero())
        {
            spr_hero_icon.spriteName = string.Format("troop_{0}", Singleton<PlayerData>.Instance.trialHero.id);
            HeroInfo curHero = Singleton<PlayerData>.Instance.trialHero;
            heroIcon.SetTroopID(curHero.id, true);
            heroIcon.SetTrial(Singleton<PlayerData>.Instance.trialId);

            // Frame tier: max skill level gives frame 3, else max hero level gives frame 2, else
            // frame 1. A hero at max level but below max skill level gets frame 2; RefreshHeroInfo
            // repeats this choice.
            if (curHero.skillLV >= GlobalConfig.SKILL_LEVEL_MAX)
            {
                spr_hero_frame.spriteName = "hero_frame_big_3";
            }
            else
            {


                if (curHero.level >= GlobalConfig.HERO_LEVEL_MAX)
                {
                    spr_hero_frame.spriteName = "hero_frame_big_2";
                }
                else
                {
                    spr_hero_frame.spriteName = "hero_frame_big_1";
                }
            }
        }
        else
        {
            // A hero trial that has expired is dropped by the server, as expired trial troops are.
            isOpen = Singleton<PlayerData>.Instance.trialHero != null;
            // Just above, isOpen is set when a trial hero object still exists although
            // hasTrailHero is false, which triggers the Trial request at the end.
            spr_hero_icon.spriteName = string.Format("troop_{0}", Singleton<PlayerData>.Instance.currentHero);
            HeroInfo curHero = Singleton<PlayerData>.Instance.heroList[Singleton<PlayerData>.Instance.currentHero];
            heroIcon.SetTroopID(curHero.id, true);
                
            if (curHero.skillLV >= GlobalConfig.SKILL_LEVEL_MAX)
            {
                spr_hero_frame.spriteName = "hero_frame_big_3";
            }
            else
            {


                if (curHero.level >= GlobalConfig.HERO_LEVEL_MAX)
                {
                    spr_hero_frame.spriteName = "hero_frame_big_2";
                }
                else
                {
                    spr_hero_frame.spriteName = "hero_frame_big_1";
                }
            }
        }

        // Fixed height for the big hero frame; the 131.1 drop moves the cursor below it to the
        // selected row.
        spr_hero_frame.height = 158;
        sy -= 131.1f;

        selectSet.Clear();
        // Selected row x positions: -388, -283 and -178 for the first three icons, then 137, 242
        // and 347 for the fourth to sixth because of the extra 210. After the sixth icon, sy drops
        // 114 and x returns to -448 without the 60 offset.
        sx = iconStartX + 60f;
        int numTroop = 1;
        int[] selected = Singleton<PlayerData>.Instance.troopSelected;
        for (int i = 0; i < selected.Length; i++)
        {
            int id = selected[i];

            EnetityInfo info = Grid.GetEnetityInfoByID(id);

            TroopIcon icon = null;

            // Slot 0 reuses the kept template icon; later slots come from GameObjectPool.
            if (i == 0)
                icon = baseTroopIcon;
            else
                icon = GameObjectPool.Instantiate<TroopIcon>(go_troopIcon, scrollView.transform, Vector3.zero);


            var detail = Grid.GetBattleEnetityInfo(Singleton<PlayerData>.Instance.id, selected[i], 1);
            icon.SetClickCallback(OnClickTroopIcon);
            icon.SetTroopID((int)info.id, true);
            // A selected troop missing from troopsInfo is treated as a trial troop. trialItems is
            // scanned for the item whose property JSON has this id, and that item's key becomes
            // the icon's trial id.
            if (!Singleton<PlayerData>.Instance.troopsInfo.ContainsKey(((int)info.id)))
            {
                foreach (var e in Singleton<PlayerData>.Instance.trialItems)
                {
                    // Expiry is checked before the id comparison, so any expired entry met before
                    // the match sets isOpen, even one for another troop.
                    if (DataParser.ParseDateTime(e.Value) <= Singleton<ServerData>.Instance.Now)
                    {
                        
                        isOpen = true;
                    }

                    // The item's value string is parsed as a string-to-int dictionary, and its
                    // "id" entry is compared with the entity id.
                    ItemProperty itemproperty = Singleton<ItemConfig>.Instance.GetItemProperty(e.Key);
                    Dictionary<string, int> propertyDic = DataParser.DeserializeObject<Dictionary<string, int>>(itemproperty.value);

                    if ((int)info.id == propertyDic["id"])
                    {
                        icon.SetTrial(e.Key);
                        break;
                    }
                }

            }
            (icon as TroopDetailIcon).SetDetail(detail);

            pos = icon.transform.localPosition;
            if (numTroop > 3 && numTroop <= 6)
            {
                pos.x = sx + 210;
            }
            else
            {
                pos.x = sx;
            }
            pos.y = sy;
            icon.transform.localPosition = pos;

            // Only the sixth icon ends the row. With more than six selected, the seventh onward
            // continue on the next row from x = -448, stepping 105.
            if (numTroop == NUM_PER_LINE)
            {
                sy -= ICON_DISTANCE_Y;
                sx = iconStartX;
            }
            else
            {
                sx += ICON_DISTANCE_X;
            }

            icon.name = "troop" + info.id;
            selectSet.Add(icon);

            numTroop++;
        }

        // Below the last selected row the cursor drops one row height (114), then rises 45.6 to
        // place the owned title. It then moves 40 plus 68.4 further down for the first owned icon
        // row.
        sy -= ICON_DISTANCE_Y;
        sy += 45.6f;
        pos = go_titleTroopGot.transform.localPosition;
        pos.x = titleStartX;
        pos.y = sy;
        go_titleTroopGot.transform.localPosition = pos;
        sy -= TITLE_DISTACE_Y;
        sy -= 68.4f;
        iconStartX = - 448f;

        unselectSet.Clear();

        sx = iconStartX;
        numTroop = 1;
        // offset becomes the index of the first hero in eneityInfos, or stays 0 if there is none;
        // the unowned loop starts there and wraps.
        int totalNum = Grid.eneityInfos.Length;
        int offset = 0;
        for (int i = 0; i < totalNum; i++)
        {
            EnetityInfo e = Grid.eneityInfos[i];
            if (e.IsHero())
            {
                offset = i;
                break;
            }
        }

        // Ids above 1000 come first, then the rest, each group ascending; for example {5, 1001, 3,
        // 2000} becomes 1001, 2000, 3, 5.
        List<int> ids = new List<int>(Grid.enetityDic.Keys);
        ids.Sort((int a,int b)=>{
            if(a <= 1000 && b > 1000)
                return 1;
            if(b <= 1000 && a > 1000)
                return -1;
            return a.CompareTo(b);
        });

        foreach (var id in ids)
        {
            EnetityInfo info = Grid.enetityDic[id];

            bool add = true;

            // An entity is listed when owned as hero or troop and not in troopSelected. If it is
            // the current hero, it is listed only while a trial hero with a non-zero id occupies
            // the hero slot.
            if (!Singleton<PlayerData>.Instance.HasHero(((int)info.id))
                && !Singleton<PlayerData>.Instance.HasTroop(((int)info.id)))
                add = false;

            if (add && Array.FindIndex(Singleton<PlayerData>.Instance.troopSelected,
                (int m) => { return m == (int)info.id; })
                >= 0)
                add = false;

            if (add && info.id == Singleton<PlayerData>.Instance.currentHero)
            {
                if (Singleton<PlayerData>.Instance.trialHero == null
                   || Singleton<PlayerData>.Instance.trialHero.id == 0)
                    add = false;
            }

            // 加载架构已拥有
            if (add)
            {
                TroopIcon icon = GameObjectPool.Instantiate<TroopIcon>(go_troopIcon, scrollView.transform, Vector3.zero);

                icon.SetClickCallback(OnClickTroopIcon);
                icon.SetTroopID((int)info.id, true);

                // Heroes get no battle detail; only troops call SetDetail.
                if (!info.IsHero())
                {
                    var detail = Grid.GetBattleEnetityInfo(Singleton<PlayerData>.Instance.id, (int)info.id, 1);
                    (icon as TroopDetailIcon).SetDetail(detail);
                }

                pos = icon.transform.localPosition;
                pos.x = sx;
                pos.y = sy;
                icon.transform.localPosition = pos;

                // Owned grid: nine per row at x = -448, -343, … up to 392. After every ninth icon
                // (numTroop 9, 18, …) sy drops 114 and x resets.
                if (numTroop % NUM_PER_LINE_TOTAL == 0)
                {
                    sy -= ICON_DISTANCE_Y;
                    sx = iconStartX;
                }
                else
                {
                    sx += ICON_DISTANCE_X;
                }

                icon.name = string.Format("troop{0}", info.id);
                unselectSet.Add(icon);

                numTroop++;
            }

            // Trial troops are looked up in trialItems by key 30000 + entity id, and the values
            // are date strings parsed as expiry times. This check runs for every id in the sorted
            // list.
            int troopItemId = 30000 + id;
            if (Singleton<PlayerData>.Instance.trialItems.ContainsKey(troopItemId))
            {
                //没选中的试用兵
                bool adda = true;

                if (Array.FindIndex(Singleton<PlayerData>.Instance.troopSelected,
                   (int m) => { return m == (int)info.id; })
                   >= 0)
                    adda = false;

                // The trial hero already sits in the hero slot, so it is not listed here. Items
                // whose time is at or before server Now are skipped as expired.
                if (adda && Singleton<PlayerData>.Instance.trialHero != null
                    && (int)info.id == Singleton<PlayerData>.Instance.trialHero.id)
                {
                    adda = false;
                }

                if (adda)
                {
                    DateTime time = DataParser.ParseDateTime(Singleton<PlayerData>.Instance.trialItems[troopItemId]);
                    if (time <= Singleton<ServerData>.Instance.Now)
                    {
                        adda = false;
                    }
                }

                // Trial icons share numTroop and the cursor with owned icons, so both kinds fill
                // one grid in sort order.
                if (adda)
                {
                    TroopIcon icon = GameObjectPool.Instantiate<TroopIcon>(go_troopIcon, scrollView.transform, Vector3.zero); ;

                    icon.SetClickCallback(OnClickTroopIcon);
                    icon.SetTroopID((int)info.id, true);
                    icon.SetTrial(troopItemId);
                    if (!info.IsHero())
                    {
                        var detail = Grid.GetBattleEnetityInfo(Singleton<PlayerData>.Instance.id, (int)info.id, 1);
                        (icon as TroopDetailIcon).SetDetail(detail);
                    }

                    pos = icon.transform.localPosition;
                    pos.x = sx;
                    pos.y = sy;
                    icon.transform.localPosition = pos;

                    if (numTroop % NUM_PER_LINE_TOTAL == 0)
                    {
                        sy -= ICON_DISTANCE_Y;
                        sx = iconStartX;
                    }
                    else
                    {
                        sx += ICON_DISTANCE_X;
                    }

                    icon.name = string.Format("troop{0}", info.id);
                    unselectSet.Add(icon);

                    numTroop++;
                }
            }
        }

        // Closes a partial last row, since numTroop is one past the count. With 10 icons, 11 % 9 =
        // 2 and sy drops 114; with 9 icons, 10 % 9 = 1 because the loop already dropped; with 0
        // icons the value is 1, so sy is unchanged.
        if (numTroop % NUM_PER_LINE_TOTAL != 1)
        {
            sy -= ICON_DISTANCE_Y;
        }

        // Same title spacing as the owned section: +45.6 places the coming-soon title, then -108.4
        // moves to its first icon row.
        sy += 45.6f;
        pos = go_titleComingSoon.transform.localPosition;
        pos.x = titleStartX;
        pos.y = sy;
        go_titleComingSoon.transform.localPosition = pos;
        sy -= TITLE_DISTACE_Y;
        sy -= 68.4f;

        notownSet.Clear();

        sx = iconStartX;
        numTroop = 1;
        for (int i = 0; i < totalNum; i++)
        {
            // Visits every entry once, starting at the first hero; with 20 entries and offset 5,
            // the order is indices 5..19, then 0..4.
            int index = (i + offset) % totalNum;

			EnetityInfo info = Grid.eneityInfos [index];



			if ((int)info.id == 2001 || (int)info.id == 2002)
                continue;

            // Entries whose hidden flag is true are skipped.
            if (info.hidden != null)
            {
                if (info.hidden)
                    continue;
            }


            // This section shows only what the player owns in neither role. Its icons get
            // SetTroopID without the second argument that the other sections pass.
            if (Singleton<PlayerData>.Instance.HasHero(((int)info.id))
                || Singleton<PlayerData>.Instance.HasTroop(((int)info.id)))
                continue;

            TroopIcon icon = GameObjectPool.Instantiate<TroopIcon>(go_troopIcon, scrollView.transform, Vector3.zero);
            icon.SetClickCallback(OnClickTroopIcon);
            icon.SetTroopID((int)info.id);
            if (!info.IsHero())
            {
                var detail = Grid.GetBattleEnetityInfo(Singleton<PlayerData>.Instance.id, (int)info.id, 1);
                (icon as TroopDetailIcon).SetDetail(detail);
            }

            pos = icon.transform.localPosition;
            pos.x = sx;
            pos.y = sy;
            icon.transform.localPosition = pos;

            if (numTroop % NUM_PER_LINE_TOTAL == 0)
            {
                sy -= ICON_DISTANCE_Y;
                sx = iconStartX;
            }
            else
            {
                // When the last loop index places an icon mid-row, sy drops here so the partial
                // row counts in the height. A completed row has already dropped in the branch
                // above.
                sx += ICON_DISTANCE_X;
                //补齐最后一行
                if (i == Grid.eneityInfos.Length - 1)
                {
                    sy -= ICON_DISTANCE_Y;
                }
            }

            icon.name = string.Format("troop{0}", info.id);
            notownSet.Add(icon);

            numTroop++;
        }

        // The drag area spans from the selected title down to the final cursor; for example,
        // titleStartY 0 and sy -1000.4 give height 1001.
        widget_dragScrollView.height = Mathf.CeilToInt(titleStartY - sy);

        if (resetPos)
        {
            scrollView.ResetPosition();
        }

        //刷新试用兵
        if (isOpen)
        {
            // The request is sent only when isOpen was set. On success the lobby hero icon is
            // updated and the list is rebuilt with the default resetPos, which scrolls back to the
            // start; the bool returned by the callback goes back to WebSocketClient.
            WebSocketClient.instance.Trial(0, (bool s) =>
            {
                if (s)
                {
                    LobbyPage.instance.RefreshHeroIcon();
                    ShowTroopList();
                    return true;
                }
                return false;
            });
        }
    }

    /// <summary>
    /// Re-applies the hero frame tier and re-sets every hero icon in both lists. Each icon's
    /// trialId is read before SetTroopID and passed back to SetTrial afterwards. Troop icons are
    /// left alone, and the layout is not rebuilt.
    /// </summary>
    private void RefreshHeroInfo(bool refreshPainting = false)
    {

        if (Singleton<PlayerData>.Instance.hasTrailHero())
        {
            HeroInfo curHero = Singleton<PlayerData>.Instance.trialHero;
            if (curHero.skillLV >= GlobalConfig.SKILL_LEVEL_MAX)
            {
                spr_hero_frame.spriteName = "hero_frame_big_3";
            }
            else
            {
                if (curHero.level >= GlobalConfig.HERO_LEVEL_MAX)
                {
                    spr_hero_frame.spriteName = "hero_frame_big_2";
                }
                else
                {
                    spr_hero_frame.spriteName = "hero_frame_big_1";
                }
            }
        }
        else
        {
            HeroInfo curHero = Singleton<PlayerData>.Instance.heroList[Singleton<PlayerData>.Instance.currentHero];
            if (curHero.skillLV >= GlobalConfig.SKILL_LEVEL_MAX)
            {
                spr_hero_frame.spriteName = "hero_frame_big_3";
            }
            else
            {
                if (curHero.level >= GlobalConfig.HERO_LEVEL_MAX)
                {
                    spr_hero_frame.spriteName = "hero_frame_big_2";
                }
                else
                {
                    spr_hero_frame.spriteName = "hero_frame_big_1";
                }
            }
        }
        foreach (var icon in unselectSet)
        {
            if (EnetityInfo.IsHero(icon.GetTroopID()))
            {
                int trialid = icon.trialId;
                icon.SetTroopID(icon.GetTroopID(), true);
                icon.SetTrial(trialid);
            }
        }

        foreach (var icon in selectSet)
        {
            if (EnetityInfo.IsHero(icon.GetTroopID()))
            {
                int trialid = icon.trialId;
                icon.SetTroopID(icon.GetTroopID(), true);
                icon.SetTrial(trialid);
            }
        }
    }

    private void RefreshStrength()
    {
        strengthModule.RefreshValue();
    }

    /// <summary>
    /// Closes whichever info tab is open and forgets the clicked id, so the next click on the same
    /// troop opens it instead of toggling.
    /// </summary>
    private void CloseTabView()
    {
        if (tab_hero.IsOpen())
            tab_hero.CloseView();

        if (tab_troop.IsOpen())
        {
            tab_troop.CloseView();
        }

        crtTroopID = -1;
    }

    /// <summary>
    /// Heroes and troops share one slot, so opening one tab closes the other, and trialId defaults
    /// to 0. The troop tab is refreshed before it opens, the hero tab after.
    /// </summary>
    private void OpenTabView(int troopID, int trialId = 0)
    {
        if (EnetityInfo.IsHero(troopID))
        {
            if (tab_troop.IsOpen())
                tab_troop.CloseView();

            tab_hero.OpenView();
            tab_hero.RefreshInfo(troopID, trialId);
            NotificationCenter.Instance.Notify(NotificationID.SHOW_HERO_INFO);
        }
        else
        {
            if (tab_hero.IsOpen())
                tab_hero.CloseView();

            tab_troop.RefreshInfo(troopID, trialId);
            tab_troop.OpenView();
            NotificationCenter.Instance.Notify(NotificationID.SHOW_TROOP_INFO);
        }
    }

    /// <summary>
    /// Linear scan that returns the first icon with the id, or null. Callers that use the result
    /// directly rely on the id being in that set.
    /// </summary>
    private TroopIcon FindTroopIconInSet(HashSet<TroopIcon> iconSet, int troopId)
    {
        foreach (var icon in iconSet)
        {
            if (icon.GetTroopID() == troopId)
                return icon;
        }
        return null;
    }

    /// <summary>
    /// A second click on the same non-hero troop closes its tab. In SwitchTroop, a click on a
    /// selected troop swaps it with crtTroopID. Any other click leaves SwitchTroop and opens the
    /// clicked entity's tab.
    /// </summary>
    private void OnClickTroopIcon(GameObject go, int troopID)
    {

        // Heroes are excluded, so clicking the same hero again re-opens its view instead of
        // closing it.
        if (crtTroopID == troopID && !EnetityInfo.IsHero(troopID))
        {
            if (crtState == State.SwitchTroop)
            {
                SetState(State.Normal);
            }

            CloseTabView();
            SoundManager.PlaySFX ("Sounds/sfx/cancel");
			return;
        }

        // oldID is the clicked selected troop and newID the troop chosen earlier (crtTroopID).
        // oldIndex is the slot in troopSelected that the request asks to fill with newID.
        if (crtState == State.SwitchTroop && Singleton<PlayerData>.Instance.IsTroopSelected(troopID))
        {
            TroopIcon icon = go.GetComponent<TroopIcon>();
            int oldID = icon.GetTroopID();
            int newID = crtTroopID;
            int oldIndex = Array.IndexOf(Singleton<PlayerData>.Instance.troopSelected, oldID);

            _intBuffer.Clear();
            _v3Buffer.Clear();
            var selected = Singleton<PlayerData>.Instance.troopSelected;

            // Snapshot taken before the request: each selected id with its icon's position, in
            // slot order. The rebuild in the callback replaces these icons, so this is the only
            // record of where they were.
            for (int i = 0; i < selected.Length; i++)
            {
                TroopIcon tmpIcon = FindTroopIconInSet(selectSet, selected[i]);
                _intBuffer.Add(selected[i]);
                _v3Buffer.Add(tmpIcon.transform.localPosition);
            }

            NotificationCenter.Instance.Notify(NotificationID.CHANGE_TROOP);

            // Everything inside runs only when the callback reports success; otherwise the list,
            // the state and crtTroopID stay as they were.
            WebSocketClient.instance.ChooseTroop(newID, oldIndex, (s) =>
            {
                if (s)
                {
                    // 更换兵种
                    TroopIcon newIcon = FindTroopIconInSet(unselectSet, newID);
                    // newPos is read from the owned list before ShowTroopList replaces it, giving
                    // the start point of the incoming troop's slide.
                    Vector3 newPos = newIcon.transform.localPosition;
                    tab_troop.RefreshInfo(tab_troop.CrtID);
                    SetState(State.Normal);
                    ShowTroopList(false);
                    RefreshStrength();

                    // After the rebuild, crtTroopID (still newID) is found in the selected row and
                    // oldID among the owned icons. The new icon slides from its former owned spot
                    // to its slot, and the old icon slides from that slot to its owned spot, each
                    // over 0.2 s.
                    TroopIcon _newIcon = FindTroopIconInSet(selectSet, crtTroopID);
                    TroopIcon _oldIcon = FindTroopIconInSet(unselectSet, oldID);
                    Vector3 _newPos = _newIcon.transform.localPosition;
                    Vector3 _oldPos = _oldIcon.transform.localPosition;

                    _newIcon.MovePos(newPos, _newPos, 0.2f);
                    _oldIcon.MovePos(_newPos, _oldPos, 0.2f);

                    // Other selected troops whose position changed in the rebuild slide from their
                    // snapshot position to the new one; the others stay still.
                    selected = Singleton<PlayerData>.Instance.troopSelected;
                    for (int i = 0; i < _intBuffer.Count; i++)
                    {
                        int tmpID = _intBuffer[i];
                        TroopIcon tmpIcon = FindTroopIconInSet(selectSet, tmpID);
                        if (tmpIcon != null && tmpIcon.transform.localPosition != _v3Buffer[i])
                        {
                            tmpIcon.MovePos(_v3Buffer[i], tmpIcon.transform.localPosition, 0.2f);
                        }
                    }

                    // Clearing the id ends the swap, so the next click starts a fresh selection;
                    // tutorial 1102 is then recorded as finished if it was not.
                    ClearID();

                    if (!TutorialManager.Instance.IsTutorialFinished(1102))
                    {
                        TutorialManager.Instance.ForceRecordTutorialFinish(1102);
                    }

                    return true;
                }
                return false;
            });
        }
        else
        {
            SetState(State.Normal);

            crtTroopID = troopID;
            var sicon = go.GetComponent<TroopIcon>();
            OpenTabView(crtTroopID, sicon.trialId);
        }
        // Both the swap request and a normal open reach this sound; the early close returns before
        // it with its own cancel sound.
        if (EnetityInfo.IsHero(troopID))
        {
            SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
        }
        else
        {
            SoundManager.PlaySFX("Sounds/sfx/decide");
        }
    }

    private void OnClickHelp(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        MyPage.RootPopUp("TroopHelpWin");
    }

    private void OnClickBufferDetail(GameObject go)
    {

        SoundManager.PlaySFX("Sounds/sfx/decide");
         
        buffView.Show();

    }

    /// <summary>
    /// Hero changes refresh only frames, hero icons and strength; the layout is not rebuilt.
    /// </summary>
    private void OnHeroInfoChanged(Notification no)
    {
        RefreshHeroInfo();
        RefreshStrength();
    }

    /// <summary>
    /// Rebuilds skill data directly before the list, so it does not depend on glyphs_changed; the
    /// scroll offset is kept.
    /// </summary>
    private void OnGlyphsChanged(Notification no)
    {
        HeroSkillController.CreateCurrentSkillData();
        ShowTroopList(false);
        RefreshStrength();
    }

    /// <summary>
    /// An error alert appears if the level is at or above hero_level_limit or the upgrade is not
    /// enabled. If it is not affordable, the alert's callback notifies SHOW_EXCHANGE. Otherwise a
    /// cost confirmation sends HeroLevelUp and refreshes hero info on success; it always uses
    /// currentHero, never the trial hero.
    /// </summary>
    private void OnClickUpgrade()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        int heroID = Singleton<PlayerData>.Instance.currentHero;
        HeroInfo info = Singleton<PlayerData>.Instance.heroList[heroID];
        int limit = (int)Grid.GetGameConfig("hero_level_limit");
        if (info.level >= limit
            || !HeroInfoTab.UpgradeEnable(heroID))
        {

            Alert.Init(Localization.Get("can-not-upgrade-hero"));
            return;
        }

        if (!HeroInfoTab.IsUpgradeAffordable(heroID))
        {

            Alert.Init(Localization.Get("not-enough-gold"), () =>
            {
                NotificationCenter.Instance.Notify(NotificationID.SHOW_EXCHANGE);
            });
            return;
        }

        string cost = string.Format("{0}", Localization.Format("purchase-cost", "(g)" + HeroInfoTab.GetCost(heroID)));
        Alert.Init(cost, () =>
        {
            WebSocketClient.instance.HeroLevelUp(heroID, (s) =>
            {
                if (s)
                {
                    RefreshHeroInfo();
                    return true;
                }
                return false;
            });
        });
    }

    private void OnClickHeroBG(GameObject go)
    {
		SoundManager.PlaySFX("Sounds/sfx/decide");

        OpenTabView(Singleton<PlayerData>.Instance.currentHero); ;
    }

    public void OpenCurrentHeroView()
    {
        OpenTabView(Singleton<PlayerData>.Instance.currentHero);
    }

    /// <summary>
    /// Runs after the active hero changes. It sets the old hero painting's cache priority to 1,
    /// refreshes the frame, strength and list without scrolling, and closes any tab. It then
    /// re-anchors the panel, scrolls to the start and starts the swap animation.
    /// </summary>
    public  void OnChangeHero(int oldHeroID)
    {
        string oldPainting = string.Format("Painting/pic_{0}", oldHeroID);

        ResourceCacheManager.Instance.UpdatePriority(oldPainting, 1);

        RefreshHeroInfo(true);
        RefreshStrength();
        ShowTroopList(false);
        CloseTabView();
        scrollView.panel.ResetAnchors();
        scrollView.panel.UpdateAnchors();
        scrollView.ResetPosition();
        StartCoroutine(SwopHero(oldHeroID));
    }

    /// <summary>
    /// Waits 0.2 s, then slides the hero slot icon and the old hero's icon, now in the owned list,
    /// from each other's positions to their own. oldHeroID must be present in unselectSet.
    /// </summary>
    IEnumerator SwopHero(int oldHeroID)
    {
        yield return new WaitForSeconds(0.2f);
        TroopIcon oldIcon = FindTroopIconInSet(unselectSet, oldHeroID);
        TroopIcon newIcon = heroIcon;
        Vector3 newPos = newIcon.transform.localPosition;
        Vector3 oldPos = oldIcon.transform.localPosition;

        newIcon.MovePos(oldPos, newPos, 0.2f);
        oldIcon.MovePos(newPos, oldPos, 0.2f);
    }

    /// <summary>
    /// Rebuilds every section after a purchase while keeping the scroll offset.
    /// </summary>
    public void OnPurchaseEntity()
    {
        ShowTroopList(false);
    }


}
