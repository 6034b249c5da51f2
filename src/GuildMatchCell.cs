/*
 * Shows one opposing guild's name and season rank in a list row, and asks the server to start a
 * guild fight against it when the row's button is pressed.
 */
using UnityEngine;

public class GuildMatchCell : MonoBehaviour {
    public UILabel lbl_name;
    public UILabel lbl_rank;
    public UILabel lbl_state;
    public UIButton btn_fight;
    BattleGuildInfo target_guild;

    void Awake(){
        btn_fight.onClick.Clear ();
        btn_fight.onClick.Add (new EventDelegate(OnClickFight));
    }
    public void Initial(BattleGuildInfo info){
        target_guild = info;
        lbl_name.text = info.name;
        lbl_rank.text = Localization.Format ("season-rank", info.rank);
        btn_fight.isEnabled = true;
    }
    void OnClickFight(){
        // Uses the guild stored by Initial, so Initial must run first; on success the current root
        // popup is closed and the fight window opened.
        WebSocketClient.instance.GuildFightStart (target_guild.id, (s) => {
            if(s){
                MyPage.RootPopDown(string.Empty);
                MyPage.RootPopUp ("GVGFightWin");
            }
            return false;
        });
    }
}
