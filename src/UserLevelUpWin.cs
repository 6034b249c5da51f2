using UnityEngine;

/// <summary>
/// Shown when the player's level went up: the old and the new level.
/// </summary>
public class UserLevelUpWin : MonoBehaviour
{
    public UILabel lbl_title;
    public UILabel lbl_from;
    public UILabel lbl_to;
    public UIButton btn_ok;

    void Awake()
    {
        btn_ok.onClick.Add(new EventDelegate(OnClickOK));
    }

    public void Init(int fromLV, int toLV)
    {
        SoundManager.PlaySFX("Sounds/sfx/battle_loot");
        lbl_title.text = Localization.Get("level-up");
        lbl_from.text = Localization.Format("lv-display", fromLV);
        lbl_to.text = Localization.Format("lv-display", toLV);
    }

    void OnClickOK()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        MyPage.RootPopDown("UserLevelUpWin");
    }
}
