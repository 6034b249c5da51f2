/*
 * Runs the daily check-in wheel. Refresh fills the prize icons from the wheel configs and restores
 * the highlight from the last reward saved in PlayerPrefs. Clicking the reward button sends
 * CheckIn with sound muted and RewardWin intercepting. The server's onCheckIn event then starts
 * RollRewards, which spins the highlight fast, slows it to stop on the server's index, and posts
 * the rewards as a GET_REWARD notification. Update refreshes the countdown label every frame.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DailyRewardView : TabSubviewBase {

    public UISprite spr_selected;
    public IconBase[] icon_list;
    public UIWidget wid_cover;
    public UIButton btn_reward;
    public UILabel lbl_time_left;

    private const float BASE_INTERVAL = 0.08f;
    private const int SLOWDOWN_CELL_NUM = 6;        //加速轮空的CELL个数
    private const int FAST_CELL_NUM_MIN = 20;       //加速开始的CELL最少个数
    private const int FAST_CELL_NUM_MAX = 30;       //加速开始的CELL最多个数
    private float _interval;
    private float _time_record;
    private int _fast_cell_num;

    void Awake()
    {
        btn_reward.onClick.Add(new EventDelegate(OnClickReward));
        // The handler is added in Awake and removed in OnDestroy, so the event stops calling this
        // view once it is destroyed.
        WebSocketClient.instance.onCheckIn += OnCheckIn;
    }

    void OnDestroy()
    {
        WebSocketClient.instance.onCheckIn -= OnCheckIn;
    }

    public override void Refresh()
    {
        wid_cover.gameObject.SetActive(false);
        WheelConfig[] configs = Grid.GetWheelConfig();
        // Each config goes into the slot given by its 1-based id, not by its array position. Its
        // prize string splits on '|' into an item part and an integer count, and configs needs at
        // least as many entries as icon_list.
        for (int i = 0; i < icon_list.Length; i++)
        {
            string item_info = configs[i].prize;
            string[] tmps = item_info.Split('|');
            icon_list[configs[i].id - 1].SetIconInfo(tmps[0], int.Parse(tmps[1]), IconBase.Shape.Square);
        }

        btn_reward.isEnabled = PlayerData.CanCheckIn;
        Singleton<PlayerData>.Instance._has_checkin_shown = true;

        int lastReward;
        if (PlayerData.CanCheckIn)
        {
            spr_selected.gameObject.SetActive(false);
        }
        else
        {
            // The per-player key "<id>_reward" holds the last reward as a 1-based index, so it is
            // shifted down by one before selecting.
            if (PlayerPrefs.HasKey(string.Format("{0}_reward", Singleton<PlayerData>.Instance.id)))
            {
                spr_selected.gameObject.SetActive(true);
                lastReward = PlayerPrefs.GetInt(string.Format("{0}_reward", Singleton<PlayerData>.Instance.id));
                _selectIcon(lastReward - 1);
            }
            else
            {
                spr_selected.gameObject.SetActive(false);
            }
        }
    }

    void OnClickReward()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        if (PlayerData.CanCheckIn)
        {
            // The SFX setting is saved and muted before the request. The callback restores it and
            // ends the intercept whatever the outcome.
            RewardWin.BeginIntercept(OnGetReward);
            bool enableSFX = SoundManager.isSfxOn;
            SoundManager.isSfxOn = false;
            WebSocketClient.instance.CheckIn(0, s =>
            {
                RewardWin.StopIntercept();
                SoundManager.isSfxOn = enableSFX;
                if (s)
                {
                    // Saves PlayerData.tempInt under the key that Refresh reads back, and disables
                    // the button so check-in cannot repeat.
                    PlayerPrefs.SetInt(string.Format("{0}_reward", Singleton<PlayerData>.Instance.id), Singleton<PlayerData>.Instance.tempInt);
                    btn_reward.isEnabled = false;
                    return true;
                }
                return false;
            });
        }
    }

    public void OnCheckIn(IDictionary<string, object> data)
    {
        StartCoroutine(RollRewards(data));
    }

    void RefreshTimer()
    {
        lbl_time_left.text = PlayerData.CanCheckIn ? string.Empty : PlayerData.NextCheckInTime;
    }

    void Update()
    {
        RefreshTimer();
    }

    void OnGetReward(Notification no)
    {

    }

    IEnumerator RollRewards(IDictionary<string, object> data)
    {
        int targetID = Convert.ToInt32(data["index"]);
        int count = icon_list.Length;
        // This is the cell where the six slow steps begin, so they end on slot targetID - 1.
        // Adding 2*count keeps the value non-negative. For count 8 and target 3, (3 + 16 - 7) % 8
        // = 4, and the steps 5, 6, 7, 0, 1, 2 stop on icon_list[2].
        int beginSlowdownID = (targetID + count * 2 - SLOWDOWN_CELL_NUM - 1) % count;
        bool isSlowdown = false;

        int index = -1;
        _time_record = Time.time;
        wid_cover.gameObject.SetActive(true);
        // Random.Range on ints excludes the max, so the fast phase lasts at least 20 to 29 steps.
        _fast_cell_num = UnityEngine.Random.Range(FAST_CELL_NUM_MIN, FAST_CELL_NUM_MAX);
        while (!isSlowdown)
        {
            index = (index + 1) % count;
            _selectIcon(index);
            // Waits are measured against the accumulated schedule, not from now, so slow frames do
            // not stretch the spin.
            _time_record += BASE_INTERVAL;
            _fast_cell_num--;
            yield return new WaitForSeconds(_time_record - Time.time);
            // The fast phase ends only after its count runs out and the highlight reaches the
            // slowdown cell, which can add up to one more lap.
            if (_fast_cell_num <= 0 && index == beginSlowdownID) isSlowdown = true;
        }

        for (int i = 1; i <= SLOWDOWN_CELL_NUM; i++)
        {
            index = (index + 1) % count;
            _selectIcon(index);
            // Step intervals grow from 0.136 s at i = 1 to 0.416 s at i = 6.
            _time_record += BASE_INTERVAL * (1 + i * 0.7f);
            yield return new WaitForSeconds(_time_record - Time.time);
        }

        yield return new WaitForSeconds(0.7f);
        wid_cover.gameObject.SetActive(false);

        List<object> itemList = DataParser.ParseReward(data["checkInReward"]);
        // An offline reward is appended as a name followed by its integer amount.
        if (data.ContainsKey("offlineReward"))
        {
            itemList.Add("offlineReward");
            itemList.Add(Convert.ToInt32(data["offlineReward"]));
        }
        RewardWin.BeginListen();
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.GET_REWARD, itemList.ToArray());
        SoundManager.PlaySFX("Sounds/sfx/battle_loot");
        RewardWin.StopListen();
    }

    private void _selectIcon(int index)
    {
        spr_selected.gameObject.SetActive(true);
        spr_selected.transform.SetParent(icon_list[index].transform);
        spr_selected.transform.localPosition = Vector3.zero;
    }
}
