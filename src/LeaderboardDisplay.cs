using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The rows of one leaderboard tab: a LeaderboardResult a ranking entry, 50 units apart, in a
/// scroll view whose top edge the tab can move under its own header.
/// </summary>
public class LeaderboardDisplay : MonoBehaviour
{
    public LeaderboardResult cell;
    public UIScrollView scrollview;

    ListContainer<LeaderboardResult> container;

    void Awake()
    {
        container = new ListContainer<LeaderboardResult>(cell, true, null, true);
    }

    /// <summary>
    /// Hides every row.
    /// </summary>
    public void Clear()
    {
        container.Reset();
        container.UnifyRest();
    }

    /// <summary>
    /// Puts the top edge of the list top units below the top of what it is anchored to.
    /// </summary>
    public void SetTopAnchor(int top)
    {
        UIPanel panel = scrollview.panel;
        panel.topAnchor.absolute = top;
        panel.ResetAnchors();
        panel.UpdateAnchors();
    }

    public void Display(List<RankingPlayer> list)
    {
        container.Reset();
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
                NextRow(i).Init(list[i], i);
        }
        Finish();
    }

    public void Display(List<RankingGuild> list)
    {
        container.Reset();
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
                NextRow(i).Init(list[i], i);
        }
        Finish();
    }

    public void Display(List<RankingHR> list)
    {
        container.Reset();
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
                NextRow(i).Init(list[i], i);
        }
        Finish();
    }

    LeaderboardResult NextRow(int i)
    {
        LeaderboardResult row = container.GetObject();
        container.MoveNext();
        row.transform.localPosition = new Vector3(0f, -50f * i, 0f);
        return row;
    }

    void Finish()
    {
        container.UnifyRest();
        scrollview.ResetPosition();
    }
}
