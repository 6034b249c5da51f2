using UnityEngine;

/// <summary>
/// One player's hero hp on the battle page: a bar and the hp in numbers, followed each frame.
/// </summary>
public class HeroHealthBar : MonoBehaviour
{
    public UISprite spr_bar;
    public UILabel lbl_hp;

    private PlayerSyncData playerData;

    public void Initial(PlayerSyncData data)
    {
        playerData = data;
        Refresh();
    }

    void Update()
    {
        if (playerData != null)
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        var boss = playerData.boss;
        if (boss == null)
        {
            spr_bar.fillAmount = 0f;
            lbl_hp.text = string.Empty;
            return;
        }
        float hp = Mathf.Max(0f, boss.hp);
        spr_bar.fillAmount = hp / boss.maxHp;
        lbl_hp.text = string.Format("{0}/{1}", Mathf.CeilToInt(hp), Mathf.CeilToInt(boss.maxHp));
    }
}
