/*
 * Challenge entry: Init shows the name, cost and icon, and a click opens a purchase prompt. On its
 * first callback, "hallo" challenges show an alert. The alert's first callback records the id and
 * opens the friend list, and its second starts the challenge directly. Other challenge types start
 * right away, and the prompt's second callback pops both challenge pages.
 */
using UnityEngine;

public class ChallengeCell : MonoBehaviour {
    public ChallengeConfig config;
    public int challengeId;
    public UILabel name_txt;
    public UISprite icon_spr;
    void Start()
    {
        UIEventListener.Get(gameObject).onClick += ClickLevelBtn;
    }

    void Update()
    {

    }

    public void Init(ChallengeConfig challenge)
    {
        config = challenge;
        challengeId = challenge.id;
        name_txt.text = Localization.Get(challenge.name) + string.Format("\n(g){0}", challenge.cost);
        icon_spr.spriteName = challenge.icon;
    }

    void ClickLevelBtn(GameObject go)
    {
        PurchaseWin.Init2(PurchasewinType.Challenge, Localization.Get("challenge"), "(g)", config.cost, challengeId, () =>
        {
            if (config.type == "hallo")
            {
                Alert.Init(Localization.Get("friend-cooperate"), () =>
                {
                    ChallengeLevels.instance.selectChallengeId = challengeId;
                    ChallengeLevels.ShowFriends();
                }, () => { OnChallenge(); });
            }
            else
            {
                OnChallenge();
            }
        }, () =>
        {
            MyPage.RootPopDown("ChallengeLevel");
            MyPage.RootPopDown("BattleChallenge");
        });
    }

    void OnChallenge()
    {
        // The server callback only passes the success flag back; nothing else changes here on
        // either result.
        WebSocketClient.instance.Challenge(challengeId, s =>
        {
            if (s)
            {
                return true;
            }
            else
            { 
                return false; 
            }
        });
    }
}
