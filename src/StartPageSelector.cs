/*
 * Shows the login selector on the start page. SetInfo hides every selector, picks the first and,
 * in multiplayer builds, initialises it with a login callback that hands a logged StartPageInfoIn
 * to root.SetInfo.
 */
using UnityEngine;

public class StartPageSelector : MonoBehaviour
{
    public SelectorBase[] selectors;
    SelectorBase curSelector;

    public StartPageRoot root { private get; set; }
    private enum SelectorIndex
    {
        Default = 0,
        DefaultThirdPart = 1,
        TencentPay = 2,
    }
    /// <summary>
    /// True only when this object and at least one selector are active; root uses it to choose the
    /// offline button size.
    /// </summary>
    public bool active
    {
        get
        {
            if (!gameObject.activeSelf)
            {
                return false;
            }
            foreach (var item in selectors)
            {
                if (item.gameObject.activeSelf)
                {
                    return true;
                }
            }
            return false;
        }
    }

    public void SetInfo(StartPageInfoIn info)
    {
        gameObject.SetActive(true);
        foreach (var item in selectors)
        {
            item.gameObject.SetActive(false);
        }

        curSelector = selectors[(int)SelectorIndex.Default];

        if (BraneVioConfig.Multi)
        {
            curSelector.Initial(info, OnLoginSuccess);
        }
    }

    void OnLoginSuccess(LoginInfoOut info)
    {
        var infoNext = new StartPageInfoIn(true, PlayerData.nickname2, "StartPageSelector");
        infoNext.isGuest = info.isGuest;
        root.SetInfo(infoNext);
    }
}
