/*
 * Shows one stage entry, locked while the player's level is below unlockPlayerLV. OnClickEnter
 * repeats that check, opens EmbattleEnterWin, and passes it the stage id.
 */
using UnityEngine;

public class EmbattleStageCell : MonoBehaviour 
{
    public UIButton btn_enter;
    public UILabel lbl_name;
    public UISprite spr_icon;
    public UILabel lbl_lock;

    int stageID;
    int unlockLV;

    void Awake()
    {
        btn_enter.onClick.Clear();
        btn_enter.onClick.Add(new EventDelegate(OnClickEnter));
    }

    public void RefreshCell(int stageID,int unlockPlayerLV)
    {
        unlockLV = unlockPlayerLV;
        bool locked = Singleton<PlayerData>.Instance.lv < unlockPlayerLV;
        this.stageID = stageID;
        // A stage id of 0 or below shows the newbie stage name instead of a number.
        lbl_name.text = stageID <= 0 ? Localization.Get("newbie-stage", true) : Localization.Format("stage-level", stageID);
        spr_icon.spriteName = locked ? "level_icon_lock" : "level_icon_unlock";
        // Locked stages show the required level. Open ones clear the label.
        lbl_lock.text = locked ? Localization.Format("chest-unlock-time", Localization.Format("lv-display", unlockPlayerLV)) : string.Empty;
        btn_enter.isEnabled = !locked;

    }

    void OnClickEnter()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        if (Singleton<PlayerData>.Instance.lv < unlockLV) return;
        var win = MyPage.RootPopUp("EmbattleEnterWin");
        var embattleWin = win.GetComponent<EmbattleWin>();
        embattleWin.RefershLevel(stageID);
    }
}
