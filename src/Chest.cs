using System;
using UnityEngine;

/// <summary>
/// One chest slot. A chest is locked until the player starts its unlock, then unlocks over its
/// configured time (hours); crystals open it at once, at a price per hour left, and keys open it
/// by taking hours off each. A click on a lobby chest shows its unlock panel, or opens it once
/// unlocked.
/// </summary>
public class Chest : MonoBehaviour
{
    public enum ChestState
    {
        Empty,
        Locked,
        Unlocking,
        Unlocked,
    }

    public UISprite spr_chest;
    public UILabel lbl_state;

    [HideInInspector]
    public ChestState chestState = ChestState.Empty;
    [HideInInspector]
    public ChestConfig config;
    [HideInInspector]
    public int arena;
    /// <summary>The slot's place in the player's chest list, which the server calls take.</summary>
    [HideInInspector]
    public int index;

    ChestInfo info;

    void Awake()
    {
        UIEventListener.Get(gameObject).onClick += OnClickChest;
    }

    void Update()
    {
        if (chestState == ChestState.Unlocking)
        {
            if (info.unlock <= Singleton<ServerData>.Instance.Now)
                chestState = ChestState.Unlocked;
            Refresh();
        }
    }

    public void SetChestInfo(ChestInfo info)
    {
        this.info = info;
        if (info == null)
        {
            chestState = ChestState.Empty;
            config = null;
            arena = 0;
        }
        else
        {
            index = Singleton<PlayerData>.Instance.chestList.IndexOf(info);
            config = Grid.GetChestConfig(info.level);
            arena = info.arena;
            if (info.unlock == default(DateTime))
                chestState = ChestState.Locked;
            else if (info.unlock > Singleton<ServerData>.Instance.Now)
                chestState = ChestState.Unlocking;
            else
                chestState = ChestState.Unlocked;
        }
        Refresh();
    }

    /// <summary>
    /// Empties the slot after the chest was opened.
    /// </summary>
    public void Reset()
    {
        SetChestInfo(null);
    }

    void Refresh()
    {
        spr_chest.spriteName = info == null ? "chest_empty" : string.Format("chest{0}", info.level);
        switch (chestState)
        {
            case ChestState.Locked:
                lbl_state.text = Localization.Get("unlock", true);
                break;
            case ChestState.Unlocking:
                lbl_state.text = GetLeftTime();
                break;
            case ChestState.Unlocked:
                lbl_state.text = Localization.Get("open", true);
                break;
            default:
                lbl_state.text = string.Empty;
                break;
        }
    }

    // Hours still to wait: the whole configured time while locked, none once unlocked.
    float LeftHours()
    {
        switch (chestState)
        {
            case ChestState.Locked:
                return (float)config.time;
            case ChestState.Unlocking:
                return Mathf.Max(0f, (float)(info.unlock - Singleton<ServerData>.Instance.Now).TotalHours);
        }
        return 0f;
    }

    /// <summary>
    /// Crystals that open the chest now: the game config's "chest_crystal_per_hour" (default 10)
    /// for each hour left, an hour begun counting whole. 0 once it is unlocked.
    /// </summary>
    public int CrystalForOpen()
    {
        float rate = Grid.GetGameConfig<float>("chest_crystal_per_hour", 10f);
        return Mathf.CeilToInt(LeftHours() * rate);
    }

    /// <summary>
    /// Keys that open the chest now when each key takes reduceTime hours off. 0 once it is unlocked.
    /// </summary>
    public int KeyForOpen(float reduceTime)
    {
        return Mathf.CeilToInt(LeftHours() / reduceTime);
    }

    /// <summary>
    /// The time left to unlock as h:mm:ss.
    /// </summary>
    public string GetLeftTime()
    {
        return MyUtils.FormatTime(LeftHours() * 3600f);
    }

    /// <summary>
    /// When the chest can be opened, on the device clock: for a chest not unlocking, never
    /// (DateTime.MaxValue).
    /// </summary>
    public DateTime GetUnlockingTime()
    {
        if (chestState == ChestState.Unlocking || chestState == ChestState.Unlocked)
            return info.unlock - Singleton<ServerData>.Instance.serverTimeSpan;
        return DateTime.MaxValue;
    }

    void OnClickChest(GameObject go)
    {
        // Only the lobby's chests act on a click; the same cell elsewhere only shows the chest.
        if (Array.IndexOf(LobbyPage.instance.chests, this) < 0)
            return;
        if (chestState == ChestState.Locked || chestState == ChestState.Unlocking)
        {
            SoundManager.PlaySFX("Sounds/sfx/decide");
            LobbyPage.instance.chest_win.Show(this);
        }
        else if (chestState == ChestState.Unlocked)
        {
            SoundManager.PlaySFX("Sounds/sfx/battle_loot");
            WebSocketClient.instance.OpenChestByCrystal(index, (s) =>
            {
                if (s)
                {
                    Reset();
                    return true;
                }
                return false;
            });
        }
    }
}
