/*
 * Builds and runs a scrolling deployment page for the player's hero and troops. ShowTroopList
 * destroys the scroll content and lays it out again in three stacked groups: the deployed entries
 * from PlayerData.troopSelected, owned but undeployed entries plus unexpired trial entries, and
 * entries not owned yet. It keeps the first two groups in selectSet and unselectSet so later code
 * can find icons by id. Every icon click goes to OnClickTroopIcon, which opens the hero or troop
 * info tab. In SwitchTroop state, clicking a deployed icon instead sends a ChooseTroop request; on
 * success the list is rebuilt and the moved icons are animated from where they were before. The
 * first build waits two Update calls after Awake, and OnEnter resets the tabs, the state and the
 * selection before building again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// 代表我方的部队（英雄与部队）布置页面
public class TroopArrayPage : MonoBehaviour
{
    public GameObject go_troopIcon; // 我们的部队图像
    public GameObject go_titleSelected; // 标题提示: 我们已经部署的兵种
    public GameObject go_titleTroopGot; // 标题提示: 已获得的兵种
    public GameObject go_titleComingSoon; // 标题提示: 尚未获得的兵种
    public UISprite spr_hero_icon; // 英雄图标
    public UISprite spr_hero_frame; // 英雄图标边框
    public UIScrollView scrollView; // 部队拖拽容器
    public UIWidget widget_dragScrollView; // 部队拖拽容器2
    public UIButton btn_exit; //退出本界面
    public UIButton btn_upgrade;
    public UISprite spr_troopHelp; // 头部部队阵容帮助按钮
    public UISprite spr_buffDetail; // 头部查看阵容BUFF
    public UIWidget wid_hero_bg; // 英雄图片和名字
    public HeroInfoTab tab_hero; // 英雄信息
    public TroopInfoTab tab_troop; // 部队信息
    public UISprite[] buff_sprites; // 对应第一、二、三个技能的buff图标
    public ActiveSkillCell skill_cell; // 主动技能(临时用来显示的)
    public UILabel level_txt; //英雄面具1的，等级显示

    public UILabel name_txt; // 英雄面具上的英雄名称（主公的昵称)

    public UITexture ui_texture; // 主公面具（不同图片）

    public UISprite[] sprite_frame; //主公面具
    public UISprite srcoll_bg; // 部队拖拽容器区域的16:9英雄纹理背景

    public StrengthModule strengthModule; //key 主公军队强度模块

    public BuffDetailView buffView;
    /// <summary>
    /// The template's own TroopIcon, reused as the first deployed slot instead of a pooled copy.
    /// That is why go_troopIcon sits in keepSet and survives each rebuild.
    /// </summary>
    private TroopIcon baseTroopIcon; // 排在第一的主基地

    private TroopIcon heroIcon; // 英雄图标

    private float titleStartY; // 部队信息文字起始y
    private float titleStartX; // 部队信息文字起始x

    private float iconStartX; // 第一个兵种的初始x
    /// <summary>
    /// -1 means no info panel is tied to a troop. Any other value is the id whose tab is open.
    /// OnClickTroopIcon uses it to toggle that panel closed, and as the incoming troop id during a
    /// swap.
    /// </summary>
    private int crtTroopID = -1; // 当前选择哪个兵种的信息面板
    private int crtHeroID = -1; // 当前在查看那个英雄

    /// <summary>
    /// GameObjectExtension.DestroyChildren skips these objects, so the template, the group titles,
    /// the hero icon, the drag widget and the background stay when the list is rebuilt.
    /// </summary>
    private HashSet<GameObject> keepSet = new HashSet<GameObject>(); // 不是部队信息的，不要清除的物件

    /// <summary>
    /// Holds the deployed icons, in troopSelected order. It is cleared and refilled on every
    /// ShowTroopList, and SetState shakes or stops exactly these icons.
    /// </summary>
    private HashSet<TroopIcon> selectSet = new HashSet<TroopIcon>(); // 選擇了的部隊
    public HashSet<TroopIcon> SelectSet { get { return selectSet; } }

    /// <summary>
    /// Holds owned undeployed icons and trial icons. Icons in the not-owned group go into neither
    /// set, so FindTroopIconInSet can never return them.
    /// </summary>
    private HashSet<TroopIcon> unselectSet = new HashSet<TroopIcon>(); // 未選擇的部隊
    public HashSet<TroopIcon> UnselectSet { get { return unselectSet; } }

    /// <summary>
    /// Only forgets which troop is selected. Unlike CloseTabView, it leaves any open tab as it is.
    /// </summary>
    public void ClearID()
    {
        crtTroopID = -1;
    }

    public enum State
    {
        Normal = 0,  // 浏览部队
        SwitchTroop, // 替换部队
    };

    /// <summary>
    /// Only SetState writes this, through the private setter, so the shake handling in SetState
    /// runs on every real change.
    /// </summary>
    private State _crtState = State.Normal;
    // 状态切换
    public State crtState
    {
        get { return _crtState; }
        private set { _crtState = value; }
    }

    #region 常量
    /// <summary>
    /// Applies only to the deployed group. Its row break happens once, when the sixth icon is
    /// placed.
    /// </summary>
    private const int NUM_PER_LINE = 6; // 每行显示的部队数
    /// <summary>
    /// Used with modulo by the owned and not-owned groups, so those groups wrap after every ninth
    /// icon.
    /// </summary>
    private const int NUM_PER_LINE_TOTAL = 9; // 每行显示的部队数

    private const float ICON_DISTANCE_X = 110f; // 部队间的横向间距
    private const float ICON_DISTANCE_Y = 114f; // 部队间的纵向间距
    private const float TITLE_DISTACE_Y = 40; // 标题文字间的纵向间距

    #endregion

    /*
     * ============unity callback function=============
     */
    void Awake()
    {
        // The exit button and the two header sprites are wired once here. The upgrade button and
        // the hero background are not wired in this method.
        btn_exit.onClick.Add(new EventDelegate(OnClickExit));
        UIEventListener.Get(spr_troopHelp.gameObject).onClick += OnClickHelp;
        UIEventListener.Get(spr_buffDetail.gameObject).onClick += OnClickBufferDetail;
        // 以下是不用清除的状态
        keepSet.Add(go_troopIcon);
        // Registers every object that must outlive DestroyChildren in ShowTroopList. Anything else
        // under scrollView is treated as generated and removed.
        keepSet.Add(go_titleSelected);
        keepSet.Add(go_titleTroopGot);
        keepSet.Add(go_titleComingSoon);
        keepSet.Add(spr_hero_icon.gameObject);
        keepSet.Add(widget_dragScrollView.gameObject);
        keepSet.Add(srcoll_bg.gameObject);
        // These lookups assume go_troopIcon and spr_hero_icon both carry a TroopIcon component.
        baseTroopIcon = go_troopIcon.GetComponent<TroopIcon>();
        heroIcon = spr_hero_icon.GetComponent<TroopIcon>();
        // A click on the hero icon takes the same path as a troop icon. Because it carries a hero
        // id, OnClickTroopIcon opens the hero tab for it.
        heroIcon.SetClickCallback(OnClickTroopIcon);

        scrollView.ResetPosition();
        // Defers the first ShowTroopList by two Update calls: the first Update lowers the count to
        // 1, and the second lowers it to 0 and builds.
        _init_frame_count = 2;


        // Localization.onLocalize is a static event, so the handler is removed in OnDestroy.
        // Otherwise the event would keep calling into a destroyed page.
        Localization.onLocalize += OnLocalize;

    }

    void OnDestroy()
    {
        Localization.onLocalize -= OnLocalize;
    }

    void OnLocalize()
    {
        // Only refreshes when the page is active and a tab is open. It passes 0 as the trial id,
        // so a language change redraws each tab without its trial link.
        if (gameObject.activeSelf)
        {
            if (tab_troop.IsOpen())
            {
                tab_troop.RefreshInfo(tab_troop.CrtID, 0);
            }
            if (tab_hero.IsOpen())
            {
                tab_hero.RefreshInfo(tab_hero.CrtID, 0);
            }
        }
    }
    private int _init_frame_count = 2;
 
    /// <summary>
    /// While true, the next ShowTroopList first calls HeroSkillController.CreateCurrentSkillData
    /// and then clears the flag, so the skill data is rebuilt once per change.
    /// </summary>
    public static bool glyphs_changed = false;

    void Start()
    {
        // These starting values are temporary. ShowTroopList reads the title position again and
        // sets iconStartX to -442 every time it runs.
        titleStartY = go_titleSelected.transform.localPosition.y;
        titleStartX = go_titleSelected.transform.localPosition.x;


        iconStartX = -120f;
    }
    void Update()
    {
        // Counts down once to zero and then stays there, so after the deferred build Update does
        // no further work.
        if (_init_frame_count>0) {
            _init_frame_count--;
            if (_init_frame_count == 0) {
                ShowTroopList();
            }
        }
    }

    void OnEnable()
    {
        // The listener exists only between OnEnable and OnDisable, so hero changes refresh frames
        // and strength only while the page is enabled.
        NotificationCenter.Instance.AddListener(NotificationID.HERO_INFO_CHANGED, OnHeroInfoChanged);

    }

    void OnDisable()
    {
        NotificationCenter.Instance.RemoveListener(NotificationID.HERO_INFO_CHANGED, OnHeroInfoChanged);
    }
   
    /// <summary>
    /// Resets the page before it is shown again: it hides the buff view, closes both tabs at once,
    /// leaves SwitchTroop, clears the selection and hides the strength addition. It then rebuilds
    /// with the scroll position reset and refreshes the frames and strength.
    /// </summary>
    void OnEnter()
    {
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
    /**
     * 切換到某個狀態。
     */
    public void SetState(State s)
    {
        // Returning on an unchanged state keeps repeated calls from restarting or stopping shakes
        // that are already in the right mode.
        if (crtState == s)
            return;

        crtState = s;
        // Only deployed icons react. Entering SwitchTroop makes them shake, and going back to
        // Normal stops them.
        foreach (TroopIcon icon in selectSet)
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

        // The deployed group is laid out first, at the top, so resetting the scroll brings the
        // swap targets into view.
        if (crtState == State.SwitchTroop)
        {
            scrollView.ResetPosition();
        }
    }

    #region 显示上方我方部队与方头像（英雄）
    /// <summary>
    /// Rebuilds the whole scroll content. crtPosY starts at the title's y and only moves down as
    /// titles and rows are placed, and the distance it covers sets the drag widget's height at the
    /// end. Passing resetPos false keeps the current scroll offset; the swap and purchase refreshes
    /// use this.
    /// </summary>
    private void ShowTroopList(bool resetPos=true)
    {
        // Raised when a trial item checked in the deployed loop has expired. After layout this
        // sends one Trial request, and a successful reply triggers a fresh rebuild.
        bool requestTrial = false;

        if (glyphs_changed)
        {
            HeroSkillController.CreateCurrentSkillData();
            glyphs_changed = false;
        }

        // Runs before any icon is created, so the sets below are refilled from new pooled objects
        // and no stale icons remain.
        GameObjectExtension.DestroyChildren(scrollView.gameObject, keepSet);

        titleStartY = go_titleSelected.transform.localPosition.y;
        titleStartX = go_titleSelected.transform.localPosition.x;

        // The owned and not-owned groups start each row at -442. The deployed group starts 60
        // further right.
        iconStartX = -442f;
        Vector3 titlePos = Vector3.zero;

        // ############# 我们的部队
        float iconPosX;

        // 第一行是文字提示
        float crtPosY = titleStartY;
        titlePos.x = titleStartX;
        titlePos.y = titleStartY;
        go_titleTroopGot.transform.localPosition = titlePos;
        // Each group title takes TITLE_DISTACE_Y (40) of vertical space before the icons below it.
        crtPosY -= TITLE_DISTACE_Y;

        // 界面标题下面的英雄为当前身上带的英雄，顶号
        if (PlayerData.Instance.hasTrailHero())
        {
             // A trial hero, when present, takes the place of the current hero on the big icon.
             // For the frame, a maxed skill level wins over a maxed hero level: skill at max gives
             // frame 3 whatever the level, otherwise level at max gives frame 2, and everything
             // else gives frame 1.
             spr_hero_icon.spriteName = String.Format("troop_{0}", PlayerData.Instance.trialHero.id);
            
            HeroInfo heroInfo = PlayerData.Instance.trialHero;
            heroIcon.SetTroopID(heroInfo.id, true);
            // Storing the trial id on the icon makes later clicks pass it through OpenTabView to
            // the hero tab.
            heroIcon.SetTrial(PlayerData.Instance.trialId);
            if(heroInfo.skillLV >= GlobalConfig.SKILL_LEVEL_MAX){
                spr_hero_frame.spriteName = "hero_frame_big_3";
            }
            else if (heroInfo.level >= GlobalConfig.HERO_LEVEL_MAX)
            {
                spr_hero_frame.spriteName = "hero_frame_big_2";
            }else {
                spr_hero_frame.spriteName = "hero_frame_big_1";
            }
        }
        else
        {

            spr_hero_icon.spriteName = String.Format("troop_{0}", PlayerData.Instance.currentHero);
            
            // Assumes heroList holds an entry for currentHero that casts to HeroInfo; a missing
            // key or another type would fail here.
            HeroInfo heroInfo = (HeroInfo)PlayerData.Instance.heroList[PlayerData.Instance.currentHero];
            heroIcon.SetTroopID(heroInfo.id, true);
            if (heroInfo.skillLV >= GlobalConfig.SKILL_LEVEL_MAX)
            {
                spr_hero_frame.spriteName = "hero_frame_big_3";
            }
            else if (heroInfo.level >= GlobalConfig.HERO_LEVEL_MAX)
            {
                spr_hero_frame.spriteName = "hero_frame_big_2";
            }
            else
            {
                spr_hero_frame.spriteName = "hero_frame_big_1";
            }
        }
        // The height is set again on every rebuild, whatever frame sprite was chosen.
        spr_hero_frame.height = 158;

        // Moves down from the title row to the first deployed icon row.
        crtPosY -= 108.299995f;

        selectSet.Clear();
        // For example, iconStartX -442 plus 60 gives -382 for the first deployed icon.
        iconPosX = iconStartX + 60f;
        
        // A 1-based position inside the deployed group. It drives both the x shift and the single
        // row break.
        int i = 1;
        int[] selected = PlayerData.Instance.troopSelected;
        for (int s = 0; s < selected.Length; s++)
        {
            int id = selected[s];

            // 我们的部队
            EnetityInfo troopInfo = Grid.GetEnetityInfoByID(id);
            // Slot 0 always reuses baseTroopIcon. Every other slot is pooled from the template
            // under scrollView.
            TroopIcon troop = s == 0 ? baseTroopIcon : GameObjectPool.Instantiate<TroopIcon>(go_troopIcon, scrollView.transform, Vector3.zero);
            // Battle stats for the player at level 1, used only for the icon's detail display.
            EnetityInfo p = Grid.GetBattleEnetityInfo(PlayerData.Instance.id, selected[s], 1);
            

            troop.SetClickCallback(OnClickTroopIcon);
            troop.SetTroopID((int)troopInfo.id, true);

            //设置部队临时卡
            if (!PlayerData.Instance.troopsInfo.ContainsKey((int)troopInfo.id))
            {
                // Only runs for ids missing from troopsInfo. It scans the trial items until the
                // first one whose template id matches. Items visited before the match can raise
                // requestTrial, but items after the break are never checked for expiry. An expired
                // item can still be attached, because expiry is checked separately from the match.
                foreach (var kvp in PlayerData.Instance.trialItems)
                {
                    DateTime endTime = DataParser.ParseDateTime(kvp.Value);
                    if (endTime <= ServerData.Instance.Now)
                    {
                        requestTrial = true;
                    }
                    ItemProperty templetProp = ItemConfig.Instance.GetItemProperty(kvp.Key);
                    // The property value is parsed into a string-to-int dictionary. Reading
                    // properties["id"] throws KeyNotFoundException when that key is absent.
                    Dictionary<string, int> properties = DataParser.DeserializeObject<Dictionary<string, int>>(templetProp.value);
                    if ((int)troopInfo.id == properties["id"])
                    {
                        troop.SetTrial(kvp.Key);
                        break;
                    }
                }
            }


            (troop as TroopDetailIcon).SetDetail(p);
            // Icons 4 to 6 get an extra 220 of x. Worked example: i=1 gives -382, 2 gives -272, 3
            // gives -162, 4 gives -52+220=168, 5 gives 278, 6 gives 388. The row then breaks and
            // the seventh icon sits at -442.
            titlePos = troop.transform.localPosition;
            if (i > 3 && i <= 6)
            {
                titlePos.x = iconPosX + 220f;
            }
            else
            {
                titlePos.x = iconPosX;
            }
            titlePos.y = crtPosY;
            troop.transform.localPosition = titlePos;
            // Only i equal to 6 moves down a row. A deployed list longer than twelve keeps
            // stepping right on the second row.
            if (i == NUM_PER_LINE) // 每行（屏）显示满了
            {
                crtPosY -= ICON_DISTANCE_Y;
                iconPosX = iconStartX;
            }
            else
            {
                iconPosX += ICON_DISTANCE_X;
            }
            // Owned and trial icons of the same id get the same name, so names alone do not tell
            // them apart.
            troop.name = "troop" + troopInfo.id;
            selectSet.Add(troop);
            i++;
        }

        // 第二行是文字提示
        crtPosY -= ICON_DISTANCE_Y;
        crtPosY += 45.600002f;

        // Moves go_titleTroopGot down to sit under the deployed rows.
        titlePos = go_titleTroopGot.transform.localPosition;
        titlePos.x = titleStartX;
        titlePos.y = crtPosY;
        go_titleTroopGot.transform.localPosition = titlePos;
        crtPosY -= TITLE_DISTACE_Y;


        // Together with the title gap this moves 108.4 down, to the first row of the owned group.
        crtPosY -= 68.4f;
        
        iconStartX = -442f;
        unselectSet.Clear();
        iconPosX = iconStartX;
        i = 1;

        // counter becomes the index of the first hero in eneityInfos, or stays 0 when there is
        // none. The not-owned loop starts there and wraps around.
        int len = Grid.eneityInfos.Length;

        int counter = 0;
        for (int j = 0; j < len; ++j)
        {
            EnetityInfo p = Grid.eneityInfos[j];
            if (p.IsHero())
            {
                counter = j;
                break;
            }
        }
        
        // Sorts ids above 1000 before ids of 1000 or less, each part ascending. For example {5,
        // 1002, 12, 1001} becomes 1001, 1002, 5, 12.
        List<int> ids = new List<int>(Grid.enetityDic.Keys);
        ids.Sort((int a, int b)=>{
            if(a <= 1000 && b > 1000){
                return 1;
            }
            if(b <= 1000 && a > 1000){
                return -1;
            }
            return a.CompareTo(b);
        });

        foreach(int id in ids){
            // An entry shows when it is owned as a hero or a troop and is not deployed. The
            // current hero shows only while a trial hero with a non-zero id is active, because the
            // trial hero then holds the big icon.
            EnetityInfo info = Grid.enetityDic[id];
            
            // 以后的逻辑如果要添加什么解锁条件，就在下一个if里面添加

            bool show = true;
             // 只显示我们已经拥有的部队和英雄
            if (!PlayerData.Instance.HasHero((int)info.id) && !PlayerData.Instance.HasTroop((int)info.id))
            {
                show = false;
            }
            // 不显示我们部署好了的部队
            if (show && Array.FindIndex(PlayerData.Instance.troopSelected, m => m == (int)info.id) >= 0)
            {
                show = false;
            }
            if (show && (int)info.id == PlayerData.Instance.currentHero)
            {
                if (PlayerData.Instance.trialHero == null || PlayerData.Instance.trialHero.id == 0)
                {
                    show = false;
                }
            }

            if (show)
            {
                // Hero icons get no SetDetail call. Only non-hero entries receive level-1 battle
                // stats.
                TroopIcon troop1 = GameObjectPool.Instantiate<TroopIcon>(go_troopIcon, scrollView.transform, Vector3.zero);
                troop1.SetClickCallback(OnClickTroopIcon);

                troop1.SetTroopID((int)info.id, true);
                if (!info.IsHero())
                {
                    EnetityInfo p = Grid.GetBattleEnetityInfo(PlayerData.Instance.id, (int)info.id, 1);

                    ((TroopDetailIcon)troop1).SetDetail(p);
                }

                titlePos = troop1.transform.localPosition;

                titlePos.x = iconPosX;
                titlePos.y = crtPosY;
                troop1.transform.localPosition = titlePos;
                // i is shared by owned and trial icons, so both kinds fill one grid and wrap after
                // every ninth.
                if (i % NUM_PER_LINE_TOTAL == 0) // 每行（屏）显示满了
                {
                    crtPosY -= ICON_DISTANCE_Y;
                    iconPosX = iconStartX;
                }
                else
                {
                    iconPosX += ICON_DISTANCE_X;
                }

                troop1.name = string.Format("troop{0}", info.id);
                unselectSet.Add(troop1);
                i++;
            }
            // 试用的英雄
            int trao_id = id + 30000;
            // The trial key is the entity id plus 30000. An id can appear twice, once as owned and
            // once as trial, unless it is deployed, is the active trial hero, or its end time has
            // passed.
            if (PlayerData.Instance.trialItems.ContainsKey(trao_id))
            {
                show = true;
                if (Array.FindIndex(PlayerData.Instance.troopSelected, m => m == (int)info.id) >= 0)
                {
                    show = false;
                }
                if (show && PlayerData.Instance.trialHero != null && (int)info.id == PlayerData.Instance.trialHero.id)
                {
                    show = false;
                }
                if (show)
                {
                    DateTime endTime = DataParser.ParseDateTime(PlayerData.Instance.trialItems[trao_id]);
                    // An expired trial is only hidden here. Unlike the deployed loop, this does
                    // not raise requestTrial.
                    if (endTime <= ServerData.Instance.Now)
                    {
                        show = false;
                    }
                }
                if (show)
                {
                    TroopIcon troop1 = GameObjectPool.Instantiate<TroopIcon>(go_troopIcon, scrollView.transform, Vector3.zero);
                    troop1.SetClickCallback(OnClickTroopIcon);

                    troop1.SetTroopID((int)info.id, true);
                    troop1.SetTrial(trao_id);
                    if (!info.IsHero())
                    {
                        EnetityInfo p = Grid.GetBattleEnetityInfo(PlayerData.Instance.id, (int)info.id, 1);

                        ((TroopDetailIcon)troop1).SetDetail(p);
                    }

                    titlePos = troop1.transform.localPosition;

                    titlePos.x = iconPosX;
                    titlePos.y = crtPosY;
                    troop1.transform.localPosition = titlePos;
                    if (i % NUM_PER_LINE_TOTAL == 0) // 每行（屏）显示满了
                    {
                        crtPosY -= ICON_DISTANCE_Y;
                        iconPosX = iconStartX;
                    }
                    else
                    {
                        iconPosX += ICON_DISTANCE_X;
                    }

                    troop1.name = string.Format("troop{0}", info.id);
                    unselectSet.Add(troop1);
                    i++;

                }
            }
        }
        
        // After a full row, i % 9 equals 1 and the wrap has already moved down. For example, 9
        // icons leave i=10 and nothing more happens, while 4 icons leave i=5 and step down one
        // row.
        if (i % NUM_PER_LINE_TOTAL != 1)
        {
            crtPosY -= ICON_DISTANCE_Y;
        }

        // Uses the same spacing as the second title: up 45.6, then down 40 and 68.4 to the first
        // icon row.
        crtPosY += 45.600002f;

        titlePos = go_titleComingSoon.transform.localPosition;
        titlePos.x = titleStartX;
        titlePos.y = crtPosY;
        go_titleComingSoon.transform.localPosition = titlePos;
        crtPosY -= TITLE_DISTACE_Y;

        crtPosY -= 68.4f;

        iconPosX = iconStartX;
        i = 1;
        // Walks every entry starting at the first hero and wraps around. With len 10 and counter 7
        // the order is 7, 8, 9, 0, 1 and so on to 6.
        for (int j = 0; j < len; j++)
        {
            int k = (j + counter) % len;   // 取后面的英雄
            EnetityInfo p = Grid.eneityInfos[k];
            // Ids 2001 and 2002 are always skipped, as are hidden entries and anything the player
            // owns as a hero or a troop.
            if ((int)p.id == 2001 || (int)p.id == 2002)
            {
                continue;
            }

            if ((bool)p.hidden)
            {
                continue;
            }

            if (PlayerData.Instance.HasHero((int)p.id) || PlayerData.Instance.HasTroop((int)p.id))
            {
                continue;
            }

            TroopIcon troop1 = GameObjectPool.Instantiate<TroopIcon>(go_troopIcon, scrollView.transform, Vector3.zero);
            troop1.SetClickCallback(OnClickTroopIcon);

            // False here, where the owned and deployed groups pass true, marks these entries as
            // not owned yet.
            troop1.SetTroopID((int)p.id, false);
            if (!p.IsHero())
            {
                EnetityInfo q = Grid.GetBattleEnetityInfo(PlayerData.Instance.id, (int)p.id, 1);

                ((TroopDetailIcon)troop1).SetDetail(q);
            }

            titlePos = troop1.transform.localPosition;

            titlePos.x = iconPosX;
            titlePos.y = crtPosY;
            troop1.transform.localPosition = titlePos;
            if (i % NUM_PER_LINE_TOTAL == 0) // 每行（屏）显示满了
            {
                crtPosY -= ICON_DISTANCE_Y;
                iconPosX = iconStartX;
            }
            else
            {
                iconPosX += ICON_DISTANCE_X;
                // The closing row step fires only when the entry at the last index is itself
                // placed mid-row. If that entry is skipped, a partly filled last row adds no
                // height.
                if (j == Grid.eneityInfos.Length - 1)
                {
                    crtPosY -= ICON_DISTANCE_Y;
                }
            }

            troop1.name = string.Format("troop{0}", p.id);
            // These icons stay in neither set, so clicks on them can open tabs but can never serve
            // as swap targets.
            i++;
        }


        // The widget spans from the top title down to the last row, so the scroll range matches
        // the content. For example, a crtPosY 900 below titleStartY gives height 900.
        widget_dragScrollView.height = Mathf.CeilToInt(titleStartY - crtPosY);
        if (resetPos)
        {
            scrollView.ResetPosition();
        }
        // The callback's bool return reports whether it handled the reply. On success it refreshes
        // the lobby hero icon and rebuilds with the scroll reset.
        if (requestTrial) {
            WebSocketClient.instance.Trial(0, s =>{ 
                if(s){
                    LobbyPage.instance.RefreshHeroIcon();
                    ShowTroopList(true);
                    return true;
                }
                return false;
            });
        }

    }
    #endregion

    // 更换英雄后刷新
    private void RefreshHeroInfo(bool refreshPainting = false)
    {
        // 变更界面上的头像边框
        if (PlayerData.Instance.hasTrailHero())
        {
            // Picks the hero frame by the same rule as ShowTroopList, then refreshes every hero
            // icon in both sets. Each icon's trialId is saved before SetTroopID and set again
            // after it, so the icon keeps its trial link through the refresh.
            HeroInfo heroInfo = PlayerData.Instance.trialHero;
            if (heroInfo.skillLV >= GlobalConfig.SKILL_LEVEL_MAX)
            {
                spr_hero_frame.spriteName = "hero_frame_big_3";
            }
            else if (heroInfo.level >= GlobalConfig.HERO_LEVEL_MAX)
            {
                spr_hero_frame.spriteName = "hero_frame_big_2";
            }
            else
            {
                spr_hero_frame.spriteName = "hero_frame_big_1";
            }
        }
        else
        {
            HeroInfo heroInfo = (HeroInfo)PlayerData.Instance.heroList[PlayerData.Instance.currentHero];
            if (heroInfo.skillLV >= GlobalConfig.SKILL_LEVEL_MAX)
            {
                spr_hero_frame.spriteName = "hero_frame_big_3";
            }
            else if (heroInfo.level >= GlobalConfig.HERO_LEVEL_MAX)
            {
                spr_hero_frame.spriteName = "hero_frame_big_2";
            }
            else
            {
                spr_hero_frame.spriteName = "hero_frame_big_1";
            }
        }

        foreach (TroopIcon troop in this.unselectSet)
        {
            if (EnetityInfo.IsHero(troop.GetTroopID())) {
                int trialId = troop.trialId;
                troop.SetTroopID(troop.GetTroopID(), true);
                troop.SetTrial(trialId);
            }
        }

        foreach (TroopIcon troop in this.selectSet)
        {
            if (EnetityInfo.IsHero(troop.GetTroopID()))
            {
                int trialId = troop.trialId;
                troop.SetTroopID(troop.GetTroopID(), true);
                troop.SetTrial(trialId);
            }
        }
        
    }

    /// <summary>
    /// Static buffers sized to the deployed count. A swap fills them with each deployed id and its
    /// position before the request, so the callback can animate icons from where they were.
    /// </summary>
    private static dfList<int> _intBuffer = new dfList<int>(GlobalConfig.TROOP_SELECTED_NUM);
    private static dfList<Vector3> _v3Buffer = new dfList<Vector3>(GlobalConfig.TROOP_SELECTED_NUM);

    // 刷新战斗力
    private void RefreshStrength()
    {
        strengthModule.RefreshValue();
    }
    // 关闭所有打开的佩佩界面
    private void CloseTabView()
    {
        // Also clears crtTroopID, so the next click on any troop opens its tab instead of toggling
        // one closed.
        if (tab_hero.IsOpen())
            tab_hero.CloseView();

        if (tab_troop.IsOpen())
            tab_troop.CloseView();

        crtTroopID = -1;
    }
    // 根据兵种是否为英雄，打开不同的界面
    private void OpenTabView(int troopID, int trialId = 0)
    {
        // Heroes open the hero tab and close the troop tab, and troops do the reverse. The hero
        // tab is opened before its refresh, while the troop tab is refreshed before it opens. Each
        // path then sends its own notification.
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
    /// A linear scan that returns the first icon with a matching id, or null when none matches.
    /// </summary>
    private TroopIcon FindTroopIconInSet(HashSet<TroopIcon> iconSet, int troopId)
    {
        foreach (TroopIcon troop in iconSet)
        {
            if (troop.GetTroopID() == troopId)
            {
                return troop;
            }
        }
        return null;
    }
    #region 点击响应函数
    /// <summary>
    /// Clicking the open non-hero troop again closes its panel and leaves SwitchTroop. Hero clicks
    /// never toggle closed. In SwitchTroop state, a click on a deployed id swaps the selected troop
    /// into that slot. Any other click returns to Normal and opens the clicked entry's tab.
    /// </summary>
    private void OnClickTroopIcon(GameObject go, int troopID)
    {
        if (crtTroopID == troopID && !EnetityInfo.IsHero(troopID)) // 当前信息面板与点击的为相同的部队时，关闭信息面板
        {
            if (crtState == State.SwitchTroop)
                SetState(State.Normal);
            CloseTabView();
            SoundManager.PlaySFX("Sounds/sfx/cancel"); // 取消选中部队（怪兽）
        }
        else // 不同部队切换时
        {
            if (crtState == State.SwitchTroop
                &&(PlayerData.Instance.IsTroopSelected(troopID))) // troopID为部队列表中已部署的兵种时（有位置替换），才调用切换
            {
                // The clicked deployed icon marks the slot. newID is the troop whose panel was
                // open when the click came.
                TroopIcon oldTroop = go.GetComponent<TroopIcon>(); // 要替换的部队（新部队要替换到谁的位置）
                int oldID = oldTroop.GetTroopID();
                int newID = crtTroopID; // 要替换的部队（新部队）
                // The server gets the slot index, not the id being replaced.
                int oldIndex = Array.IndexOf(PlayerData.Instance.troopSelected, oldID);

                _intBuffer.Clear();
                _v3Buffer.Clear();
                int[] ids = PlayerData.Instance.troopSelected;
                // Every deployed id needs an icon in selectSet. Otherwise existTroopIcon is null
                // and reading its transform throws.
                for (int s = 0; s < ids.Length; s++)
                {
                    TroopIcon existTroopIcon = FindTroopIconInSet(selectSet, ids[s]);
                    _intBuffer.Add(ids[s]);
                    _v3Buffer.Add(existTroopIcon.transform.localPosition);
                }

                // The notification goes out before the request, whatever the server later answers.
                NotificationCenter.Instance.Notify(NotificationID.CHANGE_TROOP);

                // 发起替换请求
                WebSocketClient.instance.ChooseTroop(newID, oldIndex, s =>
                {
                    if (s)
                    {
                        // newPos is read before ShowTroopList(false) destroys this icon, so the
                        // incoming troop can start from its old spot in the owned group.
                        TroopIcon newTroop = FindTroopIconInSet(unselectSet, newID);
                        Vector3 newPos = newTroop.transform.localPosition;

                        tab_troop.RefreshInfo(tab_troop.CrtID, 0);
                        SetState(State.Normal);
                        ShowTroopList(false);
                        RefreshStrength();

                        // crtTroopID still holds newID at this point, which is why ClearID waits
                        // until after these lookups. Each MovePos call passes the pre-swap
                        // position first and the rebuilt position second, over 0.2.
                        TroopIcon tranningTroop = FindTroopIconInSet(selectSet, crtTroopID);
                        TroopIcon switchTroop = FindTroopIconInSet(unselectSet, oldID);
                        Vector3 tranningPos = tranningTroop.transform.localPosition;
                        Vector3 switchPos = switchTroop.transform.localPosition;
                        tranningTroop.MovePos(newPos, tranningPos, 0.2f);
                        switchTroop.MovePos(tranningPos, switchPos, 0.2f);

                        ids = PlayerData.Instance.troopSelected;
                        // Any other deployed icon that ended up somewhere new is animated from its
                        // snapshot position as well.
                        for (int index = 0; index < _intBuffer.Count; ++index)
                        {
                            int troopId = _intBuffer[index];
                            TroopIcon existTroopIcon = FindTroopIconInSet(selectSet, troopId);
                            if (existTroopIcon != null && existTroopIcon.transform.localPosition != _v3Buffer[index])
                            {
                                existTroopIcon.MovePos(_v3Buffer[index], existTroopIcon.transform.localPosition, 0.2f);
                            }
                        }
                        // Clears the selection without closing the troop tab that was refreshed
                        // above.
                        ClearID();

                        // 战斗部署高亮标记
                        if (!TutorialManager.Instance.IsTutorialFinished(1102))
                        {
                            // Records tutorial 1102 as finished after the first successful swap,
                            // if it is not finished already.
                            TutorialManager.Instance.ForceRecordTutorialFinish(1102);
                        }

                        return true;
                    }
                    return false;
                });
            }
            else
            {
                // A click on a non-deployed icon while in SwitchTroop also lands here, which ends
                // swap mode and just opens that icon's tab.
                SetState(State.Normal);
                crtTroopID = troopID;
                TroopIcon icon = go.GetComponent<TroopIcon>();
                OpenTabView(crtTroopID, icon.trialId);
               
            }
            // This runs after either branch above, so both a swap click and a tab open play the
            // hero or the troop sound.
            if (EnetityInfo.IsHero(troopID))
            {
                SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
            }
            else
            {
                SoundManager.PlaySFX("Sounds/sfx/decide"); // 选中部队（怪兽）
            }
        }
    }

    private void OnClickExit()
    {
        SoundManager.PlaySFX("Sounds/sfx/common_switch_off");
        MyPage.RootSwitchBack(); // 返回主界面
        // After going back, cached entries at priority 3 and lower are released, then Unity
        // unloads assets nothing references.
        ResourceCacheManager.Instance.ReleaseCachedLowerPriority(3);
        Resources.UnloadUnusedAssets();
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

    private void OnClickUpgrade()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // Checks run in this order: the level limit from the game config or UpgradeEnable, then
        // affordability, then a confirmation. Only the confirmation sends HeroLevelUp, and success
        // redraws the frames.
        int heroID = PlayerData.Instance.currentHero;
        HeroInfo p = (HeroInfo)PlayerData.Instance.heroList[heroID];
        // Reads hero_level_limit from the game config here, not GlobalConfig.HERO_LEVEL_MAX, which
        // the frame choice uses.
        int hero_level_limit = (int)Grid.GetGameConfig("hero_level_limit");
        if (p.level >= hero_level_limit || !HeroInfoTab.UpgradeEnable(heroID))
        {
            Alert.Init(Localization.Get("can-not-upgrade-hero"));
        }
        else if (!HeroInfoTab.IsUpgradeAffordable(heroID))
        {
            Alert.Init(Localization.Get("not-enough-gold"), delegate ()
            {
                NotificationCenter.Instance.Notify(NotificationID.SHOW_EXCHANGE);
            }
                );
        }
        else // 有钱有权的情况下
        {
            // 展示花费信息
            string info = String.Format("{0}", Localization.Format("purchase-cost", "(g)" + HeroInfoTab.GetCost(heroID)));
            // The level-up request is sent only when the player confirms the alert showing the
            // cost.
            Alert.Init(info, delegate ()
            {
                // 发送
                WebSocketClient.instance.HeroLevelUp(heroID, s =>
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
    }

    private void OnClickHeroBG(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        OpenTabView(PlayerData.Instance.currentHero); // 进入英雄详细信息界面
    }

    #endregion

    /// <summary>
    /// Always opens the current hero, not a trial hero, and passes no trial id.
    /// </summary>
    public void OpenCurrentHeroView()
    {
        OpenTabView(PlayerData.Instance.currentHero); // 进入英雄详细信息界面
    }

    // 替换英雄后刷新
    public void OnChangeHero()
    {
        // Raises the cache priority of the painting path built from crtHeroID to 1, then redraws
        // the frames and strength.
        string path = string.Format("Painting/pic_{0}", crtHeroID);
        ResourceCacheManager.Instance.UpdatePriority(path, 1);
        RefreshHeroInfo(true);
        RefreshStrength();
        // Keeps the scroll offset, because the new hero changes which entries count as current and
        // which are owned or hidden.
        ShowTroopList(false); // 换了英雄，我们的部队也需要换
        CloseTabView();
    }

    /// <summary>
    /// Only frames and strength are refreshed. The list layout is left alone.
    /// </summary>
    private void OnHeroInfoChanged(Notification no)
    {
        RefreshHeroInfo();
        RefreshStrength();
    }

    /// <summary>
    /// Rebuilds while keeping the scroll offset, so a newly bought entry moves from the not-owned
    /// group to the owned group.
    /// </summary>
    public void OnPurchaseEntity()
    {
        ShowTroopList(false);
    }

    /// <summary>
    /// On success, the loaded texture becomes the page texture with cache priority 9, and it is
    /// then offset vertically by currentHero. Ids outside 1001 to 1009 keep the texture's previous
    /// position.
    /// </summary>
    private void OnResourceLoaded(bool success, string path)
    {
        if (success)
        {
            Texture2D tex = ResourceCacheManager.Instance.Load(path);
            ui_texture.mainTexture = tex;
            ResourceCacheManager.Instance.UpdatePriority(path, 9);
            switch (PlayerData.Instance.currentHero)
            {
                case 1001:
                    ui_texture.transform.localPosition = new Vector3(0, -186f, 0);
                    break;
                case 1002:
                    ui_texture.transform.localPosition = new Vector3(0, -265f, 0);
                    break;
                case 1003:
                    ui_texture.transform.localPosition = new Vector3(0, -217f, 0);
                    break;
                case 1004:
                    ui_texture.transform.localPosition = new Vector3(0, -263, 0);
                    break;
                case 1005:
                    ui_texture.transform.localPosition = new Vector3(0, -229f, 0);
                    break;
                case 1006:
                    ui_texture.transform.localPosition = new Vector3(0, -246f, 0);
                    break;
                case 1007:
                    ui_texture.transform.localPosition = new Vector3(0, -231f, 0);
                    break;
                case 1008:
                    ui_texture.transform.localPosition = new Vector3(0, -253f, 0);
                    break;
                case 1009:
                    ui_texture.transform.localPosition = new Vector3(0, -287f, 0);
                    break;
            }
        }
    }
}
