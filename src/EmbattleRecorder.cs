using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Records an embattle battle (from StartEmbattleGame to the fall of a hero or a side) in the form
/// GamePlayback.BeginEmbattleRecord replays: both formations, both players, and frames that carry
/// the heroes' hp ("gamers", in ten-thousandths) at their time "t".
/// </summary>
public class EmbattleRecorder
{
    private bool _recording;
    private float _time;
    private string _left;
    private string _right;
    private List<List<string>> _players = new List<List<string>>();
    private List<Dictionary<string, object>> _frames = new List<Dictionary<string, object>>();
    private string _latestRecord = string.Empty;

    /// <summary>
    /// The record of the last finished battle, as JSON: {"embattle": [left, right], "record":
    /// [frames], "player": [[id, nickname, country, guild id, guild name], ...]}.
    /// </summary>
    public string LatestRecord
    {
        get { return _latestRecord; }
    }

    /// <summary>
    /// A formation as EmbattleConfig.ParseLevelData reads it: "id,count," and the pairs of each
    /// kind, a hero's pair being its level and skill level, a troop's its x,y seen from the left.
    /// </summary>
    public static string StreamEmbattleData(List<Troop> troops)
    {
        Dictionary<int, List<Troop>> groups = new Dictionary<int, List<Troop>>();
        List<int> order = new List<int>();
        foreach (Troop troop in troops)
        {
            List<Troop> group;
            if (!groups.TryGetValue(troop.troopId, out group))
            {
                group = new List<Troop>();
                groups[troop.troopId] = group;
                order.Add(troop.troopId);
            }
            group.Add(troop);
        }

        StringBuilder sb = new StringBuilder();
        foreach (int id in order)
        {
            List<Troop> group = groups[id];
            if (sb.Length > 0)
            {
                sb.Append(',');
            }
            sb.Append(id).Append(',').Append(group.Count);
            foreach (Troop troop in group)
            {
                if (troop.isBoss)
                {
                    sb.Append(',').Append((int)troop.level).Append(',').Append((int)troop.skillLv);
                }
                else
                {
                    float x = troop.isLeft ? troop._x : -troop._x;
                    sb.Append(',').Append(x.ToString(CultureInfo.InvariantCulture));
                    sb.Append(',').Append(troop._y.ToString(CultureInfo.InvariantCulture));
                }
            }
        }
        return sb.ToString();
    }

    public void OnStartGame()
    {
        _recording = true;
        _time = 0f;
        _frames.Clear();
        _left = StreamEmbattleData(DFE.instance.teamA);
        _right = StreamEmbattleData(DFE.instance.teamB);
        _players.Clear();
        for (int pos = 1; pos <= 2; pos++)
        {
            PlayerSyncData p = DFE.instance.GetPlayerSyncDataByPos(pos);
            if (p != null)
            {
                _players.Add(new List<string> { p.playerUserId.ToString(), p.playerNickName, p.country, p.guildId.ToString(), p.guildName });
            }
        }
    }

    /// <summary>
    /// Runs the record's clock while the battle runs.
    /// </summary>
    public void OnUpdateGame()
    {
        if (_recording && DFE.instance.gameRunning)
        {
            _time += Time.deltaTime;
        }
    }

    public void OnHurtHero(Troop hero)
    {
        if (_recording)
        {
            AddHpFrame();
        }
    }

    public void OnDeadTroop(Troop troop)
    {
        if (_recording && troop.isBoss)
        {
            AddHpFrame();
        }
    }

    public void OnFinishGame()
    {
        if (!_recording)
        {
            return;
        }
        _recording = false;
        AddHpFrame();
        Dictionary<string, object> record = new Dictionary<string, object>();
        record["embattle"] = new List<string> { _left, _right };
        record["record"] = _frames;
        record["player"] = _players;
        _latestRecord = JsonConvert.SerializeObject(record);
    }

    private void AddHpFrame()
    {
        Dictionary<string, object> gamers = new Dictionary<string, object>();
        foreach (KeyValuePair<int, PlayerSyncData> kv in DFE.instance.playerSyncDataDic)
        {
            Dictionary<string, object> gamer = new Dictionary<string, object>();
            gamer["hp"] = Mathf.CeilToInt(kv.Value.hp * 10000f);
            gamers[kv.Key.ToString()] = gamer;
        }
        Dictionary<string, object> frame = new Dictionary<string, object>();
        frame["t"] = (double)_time;
        frame["gamers"] = gamers;
        _frames.Add(frame);
    }
}
