using UnityEngine;

/// <summary>
/// One manor of the enemy guild in a running guild war: its defender and hero, taken or not; the
/// attack button fights the defender's recorded formation.
/// </summary>
public class GuildFightCell : MonoBehaviour
{
    public UILabel lbl_index;
    public UILabel lbl_name;
    public UISprite spr_hero;
    public UISprite spr_captured;
    public UIButton btn_attack;

    ManorInfo info;

    void Awake()
    {
        btn_attack.onClick.Add(new EventDelegate(OnClickAttack));
    }

    public void Initial(ManorInfo info, int index)
    {
        this.info = info;
        lbl_index.text = Localization.Format("manor-index", index + 1);
        lbl_name.text = info.nickname;
        spr_hero.spriteName = string.Format("troop_{0}_circle", info.heroInfo.id);
        spr_captured.gameObject.SetActive(info.captured);
        btn_attack.gameObject.SetActive(!info.captured);
    }

    void OnClickAttack()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // The battle plays against the defender's formation; IngamePage reports a win for this
        // manor through GuildFightResult.
        DFE.instance.LevelManor = info;
        DFE.instance.StartGame((int)DFE.RoomType.GVG_Embattle, (int)DFE.GameMode.Embattle_Prepare, Random.Range(1, 5));
    }
}
