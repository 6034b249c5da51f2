/*
 * Shows the detail of a guild red packet: the sender's hero icon and name, the total coins, the
 * elapsed time once fully claimed, and a two-column list of claim records. Refresh records msgID
 * and keeps one GUILD_MESSAGE_CHANGE listener. OnMessageChanged re-runs Refresh only for matching
 * messages. Clicking the cover hides the view, and OnDisable drops the listener.
 */
using UnityEngine;

public class RedpacketDetailView : MonoBehaviour
{
    public TroopIcon icon;
    public UILabel lbl_name;
    public UILabel lbl_detail;
    public UILabel lbl_reward;
    public UIScrollView scrollview;
    public UIWidget drag_view;
    public UIWidget cover;
    public RedpacketRecCell tempCell;

    private ListContainer<RedpacketRecCell> container;

    const float CELL_HEIGHT = 100;
    const float CELL_WIGHT = 328;

    int msgID;

    void Awake()
    {
        container = new ListContainer<RedpacketRecCell>(tempCell);
        UIEventListener.Get(cover.gameObject).onClick = OnClickClose;
    }

    void OnEnable()
    {
        // Removing before adding keeps a single registration when OnEnable and Refresh both run.
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GUILD_MESSAGE_CHANGE, OnMessageChanged);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GUILD_MESSAGE_CHANGE, OnMessageChanged);
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GUILD_MESSAGE_CHANGE, OnMessageChanged);
    }

    public void Refresh(GuildMessage msg)
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GUILD_MESSAGE_CHANGE, OnMessageChanged);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GUILD_MESSAGE_CHANGE, OnMessageChanged);

        // The packet counts as used up once it has at least num claim records.
        bool receive = msg.rec.Count >= msg.num;

        msgID = msg.id;

        icon.SetHeroInfo(new HeroInfo(msg.ph, msg.hlv, msg.slv));
        lbl_name.text = Localization.Format("redpacket-from-who", msg.pn);
        var dic = MyUtils.GetRewardDic(msg.bonus);
        // The total is the per-claim "c" amount times the claim count, so 50 × 4 shows (c)200.
        lbl_reward.text = string.Format("(c){0}", dic["c"] * msg.num);
        if (receive)
        {
            // The span from creation (ca) to the last update (up) is shown as the time the packet
            // took.
            var intervalTime = (msg.up - msg.ca);
            lbl_detail.gameObject.SetActive(true);
            lbl_detail.text = Localization.Format("redpacket-content-inactive", MyUtils.FormatTimeSpan(intervalTime));
        }
        else
        {
            lbl_detail.gameObject.SetActive(false);
        }
        var rwdStr = string.Format("{0}", dic["c"]);
        _refreshScrollview(msg, rwdStr);

    }

    void _refreshScrollview(GuildMessage msg, string rwdStr)
    {
        Vector3 vec = Vector3.zero;
        container.Reset();
        var index = 0;
        foreach (var rec in msg.rec)
        {
            var cell = container.GetObject();
            container.MoveNext();
            cell.gameObject.SetActive(true);
            cell.Initial(msg, rec.Key, rwdStr);
            cell.transform.localPosition = vec;
            // Even positions sit on the left and move x right by 328. Odd positions sit on the
            // right, then reset x and move down a 100-unit row.
            if (index % 2 == 0)
            {
                vec.x += CELL_WIGHT;
            }
            else
            {
                vec.x = 0;
                vec.y -= CELL_HEIGHT;
            }
            index++;
        }
        // Cells left over from a larger earlier list are passed to MoveAway.
        container.UnifyRest(MyUtils.MoveAway);

        // After an odd count, vec.y stops on the last row's top, so the final half row is added
        // to the height; e.g. 3 claims give 200.
        drag_view.height = (int)(Mathf.Abs(vec.y) + (index % 2 == 1 ? CELL_HEIGHT : 0));
        // Anchors are reset and updated before ResetPosition so the scroll bounds use the new drag
        // height.
        scrollview.panel.ResetAnchors();
        scrollview.panel.UpdateAnchors();
        scrollview.ResetPosition();
    }

    void OnClickClose(GameObject go)
    {
        gameObject.SetActive(false);
    }

    void OnMessageChanged(Notification no)
    {
        if (no.infoLen > 0)
        {
            var gmsg = (GuildMessage)no.GetInfo(0);
            // Messages whose tp is not 23 are ignored, as are packets other than the one shown.
            if (gmsg.tp != 23) return;
            if (gmsg.id == msgID)
            {
                Refresh(gmsg);
            }

        }
    }
}
