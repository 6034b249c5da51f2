/*
 * One recharge product row. Init copies the product's display fields. When targetId is 0 and a
 * first-charge activity exists, it replaces the bonus with amount × ratio while this product has
 * been bought fewer times than allowed, and shows a remaining-times badge. A VIP charge_extra rate
 * adds a second bonus figure. cash and amount are kept for the handler set in onClick.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;
public class ChargeItem : MonoBehaviour {
    public PurchaseProduct product;
    public string productId;
    public UISprite icon;
    public UILabel itemName_txt;
    public UILabel price_txt;
    public UILabel itemDes_txt;
    public UISprite firstCharge;
    public UILabel[] lblCharges;
    public Action<ChargeItem> onClick;
    public double cash;
    public double amount;

    public void Init(PurchaseProduct product,int targetId)
    {
        this.product = product;
        productId = product.id;
        icon.spriteName = product.icon;
        itemName_txt.text = Localization.Format(product.title, product.amount);
        price_txt.text = product.priceString;
        int extra = product.extra;
        firstCharge.gameObject.SetActive(false);

        if (targetId == 0)
        {
            ActivityInfo info = Grid.GetActivityByType(ActivityTypeCommon.FirstCharge);
            if (info != null)
            {
                int nowCharge = 0;
                if (Singleton<PlayerData>.Instance.activity.ContainsKey(info.id))
                {
                    // The activity entry maps chargeId to how many times the player has bought
                    // that product; a missing entry counts as 0.
                    Dictionary<int, int> dict = DataParser.ToObject<Dictionary<int, int>>(Singleton<PlayerData>.Instance.activity[info.id]);
                    if (dict.ContainsKey(product.chargeId))
                    {
                        nowCharge = dict[product.chargeId];
                    }
                }
                // value1 must hold "times" and "ratio" keys, or the indexers below throw.
                Dictionary<string, float> did = DataParser.DeserializeObject<Dictionary<string, float>>(info.value1);
                int times = Mathf.CeilToInt(did["times"]);
                float ratio = did["ratio"];
                if (nowCharge < times)
                {
                    // The cast truncates: amount 99 with ratio 0.5 gives 49.5, so extra becomes
                    // 49.
                    extra = (int)(product.amount * ratio);

                    // Lays the three badge labels out left to right from a fixed start, each
                    // placed after the previous label's width. The middle one shows the remaining
                    // count, so times 3 with nowCharge 1 shows 2.
                    Vector3 point = new Vector3(-47, 13, 0);
                    lblCharges[0].transform.localPosition = point;
                    point.x += lblCharges[0].width;
                    lblCharges[1].text = string.Format("[b]{0}", (times - nowCharge));
                    lblCharges[1].transform.localPosition = point;
                    point.x += lblCharges[1].width;
                    lblCharges[2].transform.localPosition = point;

                    firstCharge.gameObject.SetActive(true);
                }
            }
        }

        // The VIP rate comes back as a string and is parsed with the invariant culture; an empty
        // result means no VIP bonus. extra 100 with rate "0.5" shows "(c)100+(c)50".
        string rate = Grid.GetVIPRightsValue(Singleton<PlayerData>.Instance.charge, VIPRights.charge_extra);
        var s = string.Format("(c){0}", extra);
        if (!string.IsNullOrEmpty(rate))
        {
            s = string.Format("(c){0}+(c){1}", extra, (int)(extra * Convert.ToDouble(rate, System.Globalization.CultureInfo.InvariantCulture)));
        }

        itemDes_txt.text = Localization.Format(product.description, s);
        cash = product.rmb;
        amount = product.amount;
    }

    void OnClick()
    {
        if (onClick != null)
        {
            onClick(this);
        }
    }
}
