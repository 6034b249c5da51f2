using UnityEngine;

/// <summary>
/// One clan message of ClanMessageWin: the sender and the text; an ask offers to donate, a red
/// packet to take it (taken of its count).
/// </summary>
public class ClanMessageCell : MonoBehaviour
{
    public UILabel lbl_name;
    public UILabel lbl_msg;
    public UIButton btn_donate;
    public UIButton btn_take;

    private GuildMessage message;

    private void Awake()
    {
        btn_donate.onClick.Clear();
        btn_donate.onClick.Add(new EventDelegate(OnClickDonate));
        btn_take.onClick.Clear();
        btn_take.onClick.Add(new EventDelegate(OnClickTake));
    }

    private void OnClickDonate()
    {
        GetComponentInParent<ClanMessageWin>().Donate(message);
    }

    private void OnClickTake()
    {
        GetComponentInParent<ClanMessageWin>().Take(message);
    }

    public void Initial(GuildMessage msg)
    {
        message = msg;
        lbl_name.text = msg.pn;
        if (msg.tp == 1) {
            lbl_msg.text = Localization.Get("ask-for-chips") + " " + Localization.Get(Grid.GetEnetityInfoByID(msg.chip).name);
        } else if (msg.tp == 23) {
            lbl_msg.text = string.Format("{0} {1}/{2}", Localization.Get("redpacket"), msg.rec.Count, msg.num);
        } else {
            lbl_msg.text = msg.msg;
        }
        btn_donate.gameObject.SetActive(msg.tp == 1);
        btn_take.gameObject.SetActive(msg.tp == 23);
    }
}
