/*
 * Lists the player's battle records in a scroll view in descending id order, using two pooled cell
 * types for 1v1 and 2v2. Refresh fetches the records when PlayerData.recordUpdate is set, and
 * otherwise redraws from the cached PlayerData.record. RefreshRecord stacks the cells downward and
 * deactivates unused pooled cells. Tapping a cell starts playback, fetching the record body first
 * when it is not cached.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class RecordWin : TabSubviewBase
{
    public RecordItem recordCell1v1;
    public RecordItem recordCell2v2;
    public UILabel lblEmpty;

    private ListContainer<RecordItem> record_1v1_container;
    private ListContainer<RecordItem> record_2v2_container;

    public UIScrollView record_scrollview;
    public UIWidget drag_view;
    private float offsetY = 0f;

    void Awake()
    {
        record_1v1_container = new ListContainer<RecordItem>(recordCell1v1, true);
        record_2v2_container = new ListContainer<RecordItem>(recordCell2v2, true);
    }

    public override void Refresh()
    {
        // All cells are hidden before the request so stale rows do not show. RefreshRecord then
        // runs in the callback whether or not the request succeeded.
        if (Singleton<PlayerData>.Instance.recordUpdate)
        {
            record_1v1_container.Reset();
            record_2v2_container.Reset();
            record_1v1_container.UnifyRest(MoveAway);
            record_2v2_container.UnifyRest(MoveAway);
            WebSocketClient.instance.Record(
                delegate(bool b)
                {
                    RefreshRecord();
                    if (b)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                });
        }
        else
        {
            RefreshRecord();
        }
    }

    void RefreshRecord()
    {
        record_1v1_container.Reset();
        record_2v2_container.Reset();
        
        // Both row types advance by the same 82 units.
        float cellOffset1v1 = 82;
        float cellOffset2v2 = 82;
        offsetY = 0f;
        // A config value of 0 disables playback. Every cell receives the flag.
        bool enableRecord = Grid.GetGameConfig("enable_battle_record")==0f ? false : true;

        var keys = new List<int>(Singleton<PlayerData>.Instance.record.Keys);
        keys.Sort();

        for (int i = keys.Count - 1; i >= 0; i--)
        {
            bool is1v1 = true;

            int recordId = keys[i];
            var record = Singleton<PlayerData>.Instance.record[recordId];
            List<Dictionary<string, object>> players = DataParser.ToObject<List<Dictionary<string, object>>>(record["players"]);
            List<Dictionary<string, object>> result = DataParser.ToObject<List<Dictionary<string, object>>>(record["result"]);
            DateTime createTime = DataParser.ParseDateTime(record["createAt"]);
            // A record counts as 2v2 only when it has more than two players and both players[0]
            // and players[2] have positive ids. Example: ids 5, 7, 0, 0 give 1v1.
            if(players.Count>2)
            {
                int id1 = Convert.ToInt32(players[0]["id"]);
                int id2 = Convert.ToInt32(players[2]["id"]);
                if (id1 > 0 && id2 > 0)
                {
                    is1v1 = false;
                }
            }
            RecordItem recordCell = null;
            if (is1v1)
            {
                recordCell = record_1v1_container.GetObject();
                record_1v1_container.MoveNext();
            }
            else
            {
                recordCell = record_2v2_container.GetObject();
                record_2v2_container.MoveNext();
            }
            recordCell.Init(recordId, enableRecord, createTime, players, result);
            UIEventListener.Get(recordCell.gameObject).onClick = OnClickRecord;
            recordCell.gameObject.SetActive(true);
            recordCell.transform.localPosition = new Vector3(0f,offsetY,0f);
            
            // offsetY goes negative as rows are added. After three rows it is -246.
            offsetY = is1v1?offsetY -cellOffset1v1:offsetY -cellOffset2v2;
        }
        // Deactivates the pooled cells this pass left unused.
        record_1v1_container.UnifyRest(MoveAway);
        record_2v2_container.UnifyRest(MoveAway);

        if (record_1v1_container.UsingCount<=0&&record_2v2_container.UsingCount<=0)
        {
            lblEmpty.gameObject.SetActive(true);
        }
        else
        {
            lblEmpty.gameObject.SetActive(false);
        }
        record_scrollview.ResetPosition();
        // The drag area grows to cover all rows. Example: offsetY -246 gives height 246.
        drag_view.height = Mathf.CeilToInt(-offsetY);
    }
    void MoveAway(MonoBehaviour unused)
    {
        unused.gameObject.SetActive(false);
    }

    void OnClickRecord(GameObject go)
    {
        // The playback flag is read again on each tap, so a config change takes effect without a
        // redraw.
        bool enableRecord = Grid.GetGameConfig("enable_battle_record")==0f?false:true;
        if(!enableRecord)
        {
            return;
        }

        RecordItem cell = go.GetComponent<RecordItem>();
        // When PlayerPrefs holds "RecordTest", that stored compressed base64 string is played back
        // instead of the tapped record, with 100 as the second argument.
        if (PlayerPrefs.HasKey("RecordTest"))
        {
            var record = MyUtils.DecompressStringFromBase64String(PlayerPrefs.GetString("RecordTest"));
            var recordData = DataParser.DeserializeObject<Dictionary<string, object>>(record);
            GamePlayback.BeginPlayback(recordData, 100);
            MyPage.RootPopDown(string.Empty);
            return;
        }

        // Cached record data plays at once using its "type". Otherwise the Playback request
        // fetches it, and the result is copied into the cache so later taps skip the request.
        if (Singleton<PlayerData>.Instance.record[cell.recordId].ContainsKey("record"))
        {
            GamePlayback.BeginPlayback(Singleton<PlayerData>.Instance.record[cell.recordId], Convert.ToInt32(Singleton<PlayerData>.Instance.record[cell.recordId]["type"]));
            MyPage.RootPopDown(string.Empty);
        }
        else
        {
            WebSocketClient.instance.Playback(cell.recordId, (b)=>
                {
                    if(b) {
                        Singleton<PlayerData>.Instance.record[cell.recordId]["record"] = GamePlayback.instance.recordData["record"].ToString();
                        GamePlayback.BeginPlayback(Singleton<PlayerData>.Instance.record[cell.recordId], Convert.ToInt32(Singleton<PlayerData>.Instance.record[cell.recordId]["type"]));
                        MyPage.RootPopDown(string.Empty);
                        return true;
                    }
                    return false;
                });
        }
    }
}
