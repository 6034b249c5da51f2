/*
 * Season panel: Initial finds the arena for a score and shows its rewards and name. It shows the
 * live toggle only when the arena id reaches the configured limit, which defaults to 5. Update
 * shows the season's remaining time each frame. Toggling sends the new value to the server, and
 * the label is refreshed from player data on success.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;
public class SeasonBonusModule : MonoBehaviour {
    public RewardCom rewards;
    public UILabel lblArena;
    public UILabel lblSeasonTime;

    public UIToggle toggle_live;
    public UILabel lbl_toggle;

    void Awake()
    {
        toggle_live.onChange.Add(new EventDelegate(SetLive));
    }

    public void Initial(int score)
    {
        var info = Grid.GetArenaByScore(score);
        // With no arena for the score, the rewards and name are cleared and the toggle is left as
        // it was.
        if (info == null)
        {
            rewards.SetReward(string.Empty);
            lblArena.text = string.Empty;
            return;
        }
        rewards.SetReward(info.bonus);
        string str1 = Localization.Format("arena-level", string.Empty); //竞技场等级
        // Strips all spaces and then the last character from the formatted text; for example,
        // "Arena Level:" becomes "ArenaLevel".
        str1 = str1.Replace(" ", string.Empty);
        str1 = str1.Substring(0, str1.Length - 1);
        lblArena.text = str1 + "\n" + Localization.Get(info.name);

        int lv = Grid.GetGameConfig<int>("live_arena_limit", 5);
        bool open = info.id >= lv;
        toggle_live.gameObject.SetActive(open);
        bool toggle = Singleton<PlayerData>.Instance.isLiveOpen;
        // Sets the toggle from the saved value with notify off, so SetLive does not send this
        // change to the server.
        toggle_live.Set(toggle, false);
        _refreshToggleLabel();
    }

    void Update()
    {
        lblSeasonTime.text = string.Format("{0}{1}",Localization.Get("time-left"), Singleton<ServerData>.Instance.SeasonLeftTime());
    }

    void SetLive()
    {
        WebSocketClient.instance.LiveOpen(toggle_live.value, s =>
         {
             if (s)
             {
                 _refreshToggleLabel();
                 return true;
             }
             else
             {
                 return false;
             }
         });
    }

    void _refreshToggleLabel()
    {
        // The label follows the stored player value, not the toggle's own state.
        bool value = Singleton<PlayerData>.Instance.isLiveOpen;
        lbl_toggle.text = value ? Localization.Get("start-live") : Localization.Get("close-live");
    }

}
