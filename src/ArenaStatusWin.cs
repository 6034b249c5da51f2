/*
 * Adds an arena browser to StatusWin. Clicking the arena button opens a panel at the arena that
 * matches the player's score, and the arrow buttons then step through the arena configs one at a
 * time. crtArena is a 1-based position in Grid.GetArenaConfigs(). RefreshArenaView clamps crtArena
 * before indexing, and RefreshArenaArrowButton hides an arrow at either end. A notification
 * listener, added in Refresh and removed in OnDisable, shows or hides the chest detail popup.
 */
using UnityEngine;

public class ArenaStatusWin : StatusWin
{
    public Transform arenaNode;
    private bool inAnimation;
    public UIButton btn_prev_arena;
    public UIButton btn_next_arena;
    public ArenaLevelCell arenaLevelCell;
    public ArenaChestDetail chestDetail;

    /// <summary>
    /// Seeded from the matched config's id, then used as a 1-based position: the config at index
    /// crtArena - 1 is shown.
    /// </summary>
    private int crtArena;

    protected override void Awake()
    {
        base.Awake();
        btn_prev_arena.onClick.Add(new EventDelegate(PrevArena));
        btn_next_arena.onClick.Add(new EventDelegate(NextArena));
        arenaBtn.onClick.Add(new EventDelegate(OnClickArena));
    }

    void OpenArenaStatus()
    {
        var crtActiveArenaCfg = Grid.GetArenaByScore(playerScore);

        crtArena = crtActiveArenaCfg.id;
        
        RefreshArenaView();
        RefreshArenaArrowButton();
        arenaNode.gameObject.SetActive(true);
    }

    void OnClickArena()
    {
        // Clicks are ignored while inAnimation is true. StartAnim sets the flag, and StopAnim and
        // Reset clear it.
        if (inAnimation)
        {
            return;
        }

        SoundManager.PlaySFX("Sounds/sfx/decide");
        OpenArenaStatus();
    }

    void Update()
    {
    }

    void StartAnim()
    {
        inAnimation = true;
    }

    void StopAnim()
    {
        inAnimation = false;
    }

    protected override void Reset()
    {
        base.Reset();
        inAnimation = false;
        arenaNode.gameObject.SetActive(false);
    }

    public override void Refresh()
    {
        base.Refresh();
        // The listener is added on each Refresh and removed only in OnDisable.
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.ARENA_CHEST_DETAIL, OnShowDetail);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.ARENA_CHEST_DETAIL, OnShowDetail);
    }
    
    void NextArena()
    {
        crtArena++;
        RefreshArenaView();
        RefreshArenaArrowButton();
    }

    void PrevArena()
    {
        crtArena--;
        RefreshArenaView();
        RefreshArenaArrowButton();
    }

    void RefreshArenaArrowButton()
    {
        btn_prev_arena.gameObject.SetActive(true);
        btn_next_arena.gameObject.SetActive(true);
        // Both arrows are first shown and then at most one is hidden. With 5 configs: crtArena 1
        // hides prev, 5 hides next, and 3 keeps both.
        if (crtArena <= 1)
        {
            btn_prev_arena.gameObject.SetActive(false);
        }
        else if (crtArena == Grid.GetArenaConfigs().Length)
        {
            btn_next_arena.gameObject.SetActive(false);
        }
    }
    
    void RefreshArenaView()
    {
        // Clamps into 1..Length before indexing. Example: with 5 configs, NextArena from 5 gives
        // 6, which is pulled back to 5.
        if (crtArena > Grid.GetArenaConfigs().Length)
        {
            crtArena = Grid.GetArenaConfigs().Length;
        }
        else if (crtArena < 1)
        {
            crtArena = 1;
        }
        var arena = Grid.GetArenaConfigs()[crtArena - 1];
        arenaLevelCell.Initial(arena);
    }

    void OnShowDetail(Notification no)
    {
        // Slot 4 is the show flag, slots 0-2 are ints and slot 3 is a position. These casts throw
        // if the sender stores other types.
        var show = (bool)no.GetInfo(4);
        if (show)
        {
            chestDetail.Show((int)no.GetInfo(0), (int)no.GetInfo(1), (int)no.GetInfo(2), (Vector3)no.GetInfo(3));
        }
        else
        {
            chestDetail.gameObject.SetActive(false);
        }
    }
}
