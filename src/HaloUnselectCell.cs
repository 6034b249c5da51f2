/*
 * Draws the "no halo" card in the halo list: it looks selected when the player has no selected
 * halo info, and its hero animation plays only then. Clicking it asks the server to unequip with
 * id -1 unless nothing is equipped already. Halo change notifications redraw the selection state,
 * and view ordering notifications hide the hero animation while its UI root is not the top view.
 */
using UnityEngine;

public class HaloUnselectCell : MonoBehaviour {
    public LobbyHeroAnim heroAnim;
    public UISprite spr_select;
    public UISprite spr_unselect;
    public UISprite btn_select;

    void Awake(){
        UIEventListener eventListener = UIEventListener.Get (btn_select.gameObject);
        eventListener.onClick -= OnClickSelect;
        eventListener.onClick += OnClickSelect;
    }
    void OnEnable(){
        Singleton<NotificationCenter>.Instance.AddListener (NotificationID.HALO_INFO_CHANGED, OnHaloInfoChanged);
        Singleton<NotificationCenter>.Instance.AddListener (NotificationID.VIEW_BRING_TO_FRONT, onViewBring2Front);
    }
    void OnDisable(){
        Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.HALO_INFO_CHANGED, OnHaloInfoChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.VIEW_BRING_TO_FRONT, onViewBring2Front);
    }
    public void Refresh(){
        heroAnim.gameObject.SetActive (true);
        heroAnim.SetHeroID (Singleton<PlayerData>.Instance.currentHero, LobbyHeroAnim.View.Halo);

        _refreshSelected ();
    }

    /// <summary>
    /// Sends nothing when no halo is equipped; any redraw waits for the halo change notification,
    /// not the callback.
    /// </summary>
    void OnClickSelect(GameObject go){
        HaloInfo info = Singleton<PlayerData>.Instance.selectHaloInfo;
        bool isSelected = info == null;
        if (isSelected == true)
            return;
        SoundManager.PlaySFX ("Sounds/sfx/decide");
        WebSocketClient.instance.SelectHalo (-1, (s) => {
            if(s){
                return true;
            }
            return false;
        });
    }
    void OnHaloInfoChanged(Notification no){
        if (no.id != NotificationID.HALO_INFO_CHANGED)
            return;
        _refreshSelected ();
    }
    void onViewBring2Front(Notification no){
        if (no.id != NotificationID.VIEW_BRING_TO_FRONT)
            return;
        string topViewName = no.GetInfo (0) as string;
        Transform uiRoot = MyUtils.FindUIRootNode (HUD.instance.transform, this.transform);
        if (uiRoot.name.Equals (topViewName)) {
            heroAnim.gameObject.SetActive (true);
        } else {
            heroAnim.gameObject.SetActive (false);
        }
    }
    /// <summary>
    /// A null selectHaloInfo means no halo is equipped, which is the state this card stands for.
    /// </summary>
    void _refreshSelected(){
        HaloInfo info = Singleton<PlayerData>.Instance.selectHaloInfo;
        bool isSelected = info == null;
        spr_select.gameObject.SetActive (isSelected);
        spr_unselect.gameObject.SetActive (!isSelected);
        if (isSelected) {
            heroAnim.Resume ();
        } else {
            heroAnim.Pause ();
        }
    }
}
