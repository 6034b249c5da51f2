/*
 * Cumulative-recharge reward row: Initial shows the threshold and its rewards. When the threshold
 * is in the claimed list, it swaps the claim button for a "got" label. Claiming sends the
 * threshold to the server and does the same swap on success.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
public class ChargeBonus : MonoBehaviour {
    public UILabel desc_txt;
    public UILabel bonus_txt;
    public UIButton get_btn;
    public UILabel got_txt;

    int _charge;

    void Start()
    {
    }

    void Update()
    {

    }

    public void Initial(int charge, Dictionary<string, int> bonus, int playerCharge, List<int> getList)
    {
        _charge = charge;
        desc_txt.text = Localization.Format("charge-reach", charge);
        string str = string.Empty;
        Dictionary<string, int>.Enumerator iter = bonus.GetEnumerator();
        while (iter.MoveNext())
        {
            // Rewards are joined as "(key)value" with no separator, in the dictionary's
            // enumeration order; keys a and b with values 100 and 5 give "(a)100(b)5".
            str += string.Format("({0}){1}", iter.Current.Key, iter.Current.Value);
        }
        bonus_txt.text = str;
        get_btn.gameObject.SetActive(getList == null || !getList.Contains(charge));
        got_txt.gameObject.SetActive(getList != null &&getList.Contains(charge));
        // A null claim list counts as nothing claimed. The button can be clicked only once
        // playerCharge reaches the threshold, so a threshold of 100 needs playerCharge of 100 or
        // more.
        get_btn.isEnabled = playerCharge >= charge;
    }

    public void OnClickSelf()
    {
        WebSocketClient.instance.Activity(8, "charge", _charge, b =>
        {
            if (b)
            {
                get_btn.gameObject.SetActive(false);
                got_txt.gameObject.SetActive(true);
                return true;
            }
            return false;
        });
    }
}
