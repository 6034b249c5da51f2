/*
 * Lists every arena config as a pooled grid of page cells, marks the one the player's score falls
 * in, and reacts to two notifications. OnEnter hides the chest detail, subscribes, and rebuilds
 * the list, while OnDisable unsubscribes. A select notification reloads the detail cell with the
 * chosen config, and a chest notification shows or hides the chest detail.
 */
using UnityEngine;

public class ArenaLevelWin : MonoBehaviour
{
    public UIButton close_btn;
    public UIGrid grid;
    public UIScrollView scroll;
    public ArenaLevelCell arenaLevelCell;
    public ArenaPageCell arenaPageCell;
    ListContainer<ArenaPageCell> cell_container;

    public ArenaChestDetail chestDetail;
    // Use this for initialization
    void Awake()
    {
        // The pool is built from the arenaPageCell template in Awake, so it exists before OnEnter
        // rebuilds the list.
        cell_container = new ListContainer<ArenaPageCell>(arenaPageCell);
    }

    void Start()
    {
        close_btn.onClick.Add(new EventDelegate(CloseWin));
    }

    // Update is called once per frame
    void Update()
    {

    }

    public void OnEnter()
    {
        chestDetail.gameObject.SetActive(false);
        // These listeners are added on each enter and removed in OnDisable.
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ARENA_CHEST_DETAIL, OnShowDetail);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ARENA_SELECT, OnSelect);
        RefreshScrollview();
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ARENA_CHEST_DETAIL, OnShowDetail);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ARENA_SELECT, OnSelect);
    }

    void RefreshScrollview()
    {
        // The arena the player's score falls in is highlighted orange and shown in the detail
        // cell.
        int curLevelId = Grid.GetArenaByScore(PlayerData.Instance.score).id;
        
        cell_container.Reset();
        ArenaConfig[] configs = Grid.GetArenaConfigs();
        for (int i = 0; i < configs.Length; i++)
        {
            // Each config takes one cell from the pool, and MoveNext advances past it before the
            // cell is filled.
            ArenaPageCell obj = cell_container.GetObject();
            cell_container.MoveNext();

            obj.Initial(configs[i]);
            if (configs[i].id == curLevelId)
            {
                // selectCell is static, so the orange cell is recorded for every ArenaPageCell to
                // see.
                ArenaPageCell.selectCell = obj;
                obj.bg_spr.spriteName = "btn_1_orange";
                arenaLevelCell.Initial(configs[i]);
            }
            else
            {
                obj.bg_spr.spriteName = "btn_1";
            }

        }
        // Pooled cells left over from an earlier, longer list are cleared here.
        cell_container.UnifyRest();
        // Layout and scroll offset are reset only after all cells are filled, so they reflect the
        // new cell count.
        grid.Reposition();
        scroll.ResetPosition();

    }

    void CloseWin()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        MyPage.RootPopDown("");
    }

    void OnSelect(Notification no)
    {
        ArenaConfig config = (ArenaConfig)no.GetInfo(0);
        arenaLevelCell.Initial(config);
    }

    void OnShowDetail(Notification no)
    {
        // Slot 4 is the show flag; slots 0 to 2 are cast to int and slot 3 to Vector3, so a sender
        // packing other types makes these casts throw.
        bool isShow = (bool)no.GetInfo(4);

        if (isShow)
            chestDetail.Show((int)no.GetInfo(0), (int)no.GetInfo(1), (int)no.GetInfo(2), (Vector3)no.GetInfo(3));
        else
            chestDetail.gameObject.SetActive(false);
    }
}
