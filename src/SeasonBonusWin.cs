/*
 * Season bonus window: on entry it fills the last season's top entries and a list of bonus tiers
 * from the season bonus config, while Update rewrites the remaining season time every frame.
 */
using UnityEngine;

public class SeasonBonusWin : MonoBehaviour
{
    public UILabel season_desc;
    public LeaderboardResult[] top_items;
    public SeasonBonusCell bonus_cell;
    private ListContainer<SeasonBonusCell> bonus_cell_container;
    public UIScrollView scrollview;

    void Awake()
    {
        bonus_cell_container = new ListContainer<SeasonBonusCell>(bonus_cell);
    }

    private void Update()
    {
        RefreshSeasonTime();
    }

    void RefreshSeasonTime()
    {
        season_desc.text = Singleton<ServerData>.Instance.SeasonLeftTime();
    }

    void OnEnter()
    {
        // Shows at most top_items.Length entries; slots beyond the number of top entries are
        // hidden by the next loop.
        for (int i = 0; i < Singleton<ServerData>.Instance.lastSeasonTop.Count && i < top_items.Length; i++)
        {
            var item = top_items[i];
            item.Init(Singleton<ServerData>.Instance.lastSeasonTop[i], i);
            item.gameObject.SetActive(true);
        }
        for (int i = Singleton<ServerData>.Instance.lastSeasonTop.Count; i < top_items.Length; i++)
        {
            top_items[i].gameObject.SetActive(false);
        }


        RefreshSeasonTime();
        bonus_cell_container.Reset();
        var config = Grid.GetSeasonBonus();
        int prev_id = 0;
        for (int i = 0; i < config.Length; ++i)
        {
            SeasonBonusCell item = bonus_cell_container.GetObject();
            bonus_cell_container.MoveNext();
            // Each tier covers the ids from one past the previous tier's id up to its own: ids 1,
            // 3 and 10 give cells for 1, 2 to 3 and 4 to 10, placed at y 150, 85 and 20.
            if(config[i].id == 1)
            {
                item.Init(config[i].id, config[i].bonus);
            }
            else
            {
                item.Init(prev_id, config[i].id, config[i].bonus);
            }
            prev_id = config[i].id + 1;
            item.transform.localPosition = new Vector3(0, 150 - i * 65, 0);
            item.gameObject.SetActive(true);
        }
        // Pooled cells left unused this time are hidden through MoveAway.
        bonus_cell_container.UnifyRest(MoveAway);

        // Anchors and scroll position are reset after the cells change so the scroll view matches
        // the newly placed list.
        scrollview.panel.ResetAnchors();
        scrollview.panel.UpdateAnchors();
        scrollview.ResetPosition();
    }

    void MoveAway(MonoBehaviour unused)
    {
        unused.gameObject.SetActive(false);
    }

    public void OnClickExit()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        MyPage.RootPopDown();
    }
}
