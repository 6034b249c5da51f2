using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Auto hints of the battle page: the first time the enemy sends a kind of troop, its tooltip
/// shows for a few seconds at the enemy's side of the screen. The player can turn them off in the
/// in-game settings.
/// </summary>
public class AutoHintManager : MonoBehaviour
{
    private const string PREF_AUTO_HINT = "ingame_auto_hint";
    private const float HINT_TIME = 3f;
    private const float SCREEN_EDGE = 560f;

    private static AutoHintManager _instance;

    public static AutoHintManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<AutoHintManager>();
            }
            if (_instance == null)
            {
                _instance = new GameObject("AutoHintManager").AddComponent<AutoHintManager>();
            }
            return _instance;
        }
    }

    public bool autoHint
    {
        get { return PlayerPrefs.GetInt(PREF_AUTO_HINT, 1) == 1; }
        set { PlayerPrefs.SetInt(PREF_AUTO_HINT, value ? 1 : 0); }
    }

    private bool isUpSide;
    private List<int> seenIds = new List<int>();
    private Queue<int> pendingIds = new Queue<int>();
    private float hintTimer;

    /// <summary>
    /// A new battle: no troop seen yet. isUpSide is the player's side, the right one.
    /// </summary>
    public void Initial(bool isUpSide)
    {
        this.isUpSide = isUpSide;
        seenIds.Clear();
        Clear();
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TROOP_CREATIVE, OnTroopCreate);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TROOP_CREATIVE, OnTroopCreate);
    }

    /// <summary>
    /// Drops the waiting hints and hides the one shown.
    /// </summary>
    public void Clear()
    {
        pendingIds.Clear();
        if (hintTimer > 0f)
        {
            hintTimer = 0f;
            IngamePage.Instance.HideTooltip(true);
        }
    }

    void OnTroopCreate(Notification no)
    {
        var troop = no.GetInfo(0) as Troop;
        var self = PlayerSyncData.self;
        if (!autoHint || troop == null || self == null || (bool)troop.isLeft == self.isLeft)
        {
            return;
        }
        int id = troop.troopId;
        if (EnetityInfo.IsHero(id) || seenIds.Contains(id))
        {
            return;
        }
        seenIds.Add(id);
        pendingIds.Enqueue(id);
    }

    void Update()
    {
        if (hintTimer > 0f)
        {
            hintTimer -= Time.deltaTime;
            if (hintTimer <= 0f)
            {
                IngamePage.Instance.HideTooltip(true);
            }
            return;
        }
        if (pendingIds.Count > 0 && DFE.instance.gameRunning)
        {
            // The enemy stands on the other side from the player.
            float x = isUpSide ? -SCREEN_EDGE : SCREEN_EDGE;
            IngamePage.Instance.ShowTooltip(pendingIds.Dequeue(), new Vector3(x, 0f, 0f), true);
            hintTimer = HINT_TIME;
        }
    }
}
