using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The formation panel of the troop page: the player's saved formations (plans), the one in use
/// marked. A click on a plan renames it; the unlock button buys one more plan, up to the game
/// config's "formation_max" (default 5). Rows are InterfaceBinders: labels name and hero, sprite
/// the in-use mark.
/// </summary>
public class FormationPan : MonoBehaviour
{
    public UILabel lbl_title;
    public InterfaceBinder cell;
    public UIButton btn_unlock;
    public UILabel lbl_unlock;

    [HideInInspector]
    public bool isShown;

    ListContainer<InterfaceBinder> container;
    Dictionary<GameObject, int> cell_index = new Dictionary<GameObject, int>();

    void Awake()
    {
        container = new ListContainer<InterfaceBinder>(cell);
        btn_unlock.onClick.Add(new EventDelegate(OnClickUnlock));
    }

    public void Show()
    {
        isShown = true;
        gameObject.SetActive(true);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.FORMATION_CHANGED, OnFormationChanged);
        Refresh();
    }

    public void Hide()
    {
        isShown = false;
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.FORMATION_CHANGED, OnFormationChanged);
        gameObject.SetActive(false);
    }

    public void OnLocalize()
    {
        Refresh();
    }

    void OnFormationChanged(Notification no)
    {
        Refresh();
    }

    void Refresh()
    {
        lbl_title.text = Localization.Get("btn-player-formation");
        List<Formation> formations = Singleton<PlayerData>.Instance.formation;
        container.Reset();
        cell_index.Clear();
        for (int i = 0; i < formations.Count; i++)
        {
            Formation f = formations[i];
            InterfaceBinder row = container.GetObject();
            container.MoveNext();
            row.labels[0].text = PlanName(f, i);
            row.labels[1].text = f.isEmpty ? Localization.Get("formation-empty") : Localization.Get(Grid.GetEnetityInfoByID(f.hero).name);
            row.sprites[0].gameObject.SetActive(f.used);
            row.transform.localPosition = new Vector3(0f, -80f * i, 0f);
            cell_index[row.gameObject] = i;
            UIEventListener.Get(row.gameObject).onClick = OnClickPlan;
        }
        container.UnifyRest(MyUtils.MoveAway);
        btn_unlock.gameObject.SetActive(formations.Count < Grid.GetGameConfig<int>("formation_max", 5));
        lbl_unlock.text = Localization.Get("unlock");
    }

    // Plans are numbered from 1 where they have no name, as the troop page titles them.
    static string PlanName(Formation f, int index)
    {
        return string.IsNullOrEmpty(f.name) ? string.Format("{0} {1}", Localization.Get("formation-plan-txt"), index + 1) : f.name;
    }

    void OnClickPlan(GameObject go)
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        int index = cell_index[go];
        ShopProductInfo product = Grid.GetProduct(ProductList.FORMATION_RENAME);
        PurchaseWin.Init2(ProductList.FORMATION_RENAME, Localization.Get("change-name"), "(g)", product.gold,
            new object[] { index, PlanName(Singleton<PlayerData>.Instance.formation[index], index) }, Refresh);
    }

    void OnClickUnlock()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        PurchaseWin.Init(ProductList.UNLOAD_FORMATION, Refresh);
    }
}
