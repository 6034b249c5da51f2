using UnityEngine;

/// <summary>
/// A friend or clan member who can be chosen as the receiver of a gift charge.
/// </summary>
public class FriendGiftItem : MonoBehaviour
{
    public UILabel name_txt;
    public UILabel lv_txt;
    public UISprite spr_icon;

    [HideInInspector]
    public int playerId;

    public void Init(ServerPlayer player)
    {
        Show(player.id, player.name, player.lv, player.currentHero);
    }

    public void Init(GuildMember member)
    {
        Show(member.id, member.nickname, member.lv, member.currentHero);
    }

    void Show(int id, string nickname, int lv, int hero)
    {
        playerId = id;
        name_txt.text = nickname;
        lv_txt.text = Localization.Format("lv-display", lv);
        spr_icon.spriteName = string.Format("troop_{0}_circle", hero);
    }
}
