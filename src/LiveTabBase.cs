using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One tab of the live page: the running matches whose player's arena lies in [minArena,
/// maxArena] (maxArena 0: no upper bound), or, with minArena 0, those of followed players.
/// A cell is an InterfaceBinder: labels name and score, sprite hero icon; a click watches it.
/// </summary>
public class LiveTabBase : TabSubviewBase
{
    public int minArena;
    public int maxArena;
    public InterfaceBinder cell;
    public UIScrollView scrollview;
    public UILabel lbl_empty;

    /// <summary>Set by the page when it opens on this tab: the list starts from the top.</summary>
    public bool firstEnter;

    ListContainer<InterfaceBinder> container;
    Dictionary<GameObject, LiveInfo> cell_lives = new Dictionary<GameObject, LiveInfo>();

    void Awake()
    {
        container = new ListContainer<InterfaceBinder>(cell);
    }

    public override void Refresh()
    {
        container.Reset();
        cell_lives.Clear();
        List<LiveInfo> lives = Singleton<ServerData>.Instance.lives;
        float posy = 0f;
        if (lives != null)
        {
            foreach (LiveInfo info in lives)
            {
                if (!IsShown(info))
                    continue;
                InterfaceBinder node = container.GetObject();
                container.MoveNext();
                node.labels[0].text = info.name;
                node.labels[1].text = info.score.ToString();
                node.sprites[0].spriteName = string.Format("troop_{0}_circle", info.hero.id);
                node.transform.localPosition = new Vector3(0f, posy, 0f);
                posy -= 100f;
                cell_lives[node.gameObject] = info;
                UIEventListener.Get(node.gameObject).onClick = OnClickLive;
            }
        }
        container.UnifyRest(MyUtils.MoveAway);
        lbl_empty.text = Localization.Get("no-live");
        lbl_empty.gameObject.SetActive(container.UsingCount == 0);
        if (firstEnter)
        {
            firstEnter = false;
            scrollview.ResetPosition();
        }
    }

    bool IsShown(LiveInfo info)
    {
        if (minArena <= 0)
            return Singleton<PlayerData>.Instance.IsFollow(info.id);
        int arena = (int)Grid.GetArenaByScore(info.score).id;
        return arena >= minArena && (maxArena <= 0 || arena <= maxArena);
    }

    void OnClickLive(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        LiveInfo info = cell_lives[go];
        WebSocketClient.instance.Watch(info.room, info.id, (s) => s);
    }
}
