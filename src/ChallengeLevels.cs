using UnityEngine;

/// <summary>
/// The challenge popup: one ChallengeCell a challenge of the table. It remembers the challenge
/// chosen for a team, so that a friend invited from the friend list joins that one.
/// </summary>
public class ChallengeLevels : MonoBehaviour
{
    public static ChallengeLevels instance;

    public ChallengeCell cell;
    public UIScrollView scrollview;
    public UIButton btn_close;

    [HideInInspector]
    public int selectChallengeId;

    ListContainer<ChallengeCell> container;

    void Awake()
    {
        instance = this;
        container = new ListContainer<ChallengeCell>(cell);
        btn_close.onClick.Add(new EventDelegate(OnClickClose));
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    void OnEnter()
    {
        selectChallengeId = 0;
        container.Reset();
        float posy = 0f;
        foreach (ChallengeConfig config in Grid.GetChallengeConfigs())
        {
            ChallengeCell c = container.GetObject();
            container.MoveNext();
            c.name = "challenge" + config.id;
            c.Init(config);
            c.transform.localPosition = new Vector3(0f, posy, 0f);
            posy -= 130f;
        }
        container.UnifyRest(MyUtils.MoveAway);
        scrollview.ResetPosition();
    }

    /// <summary>
    /// Opens the lobby's friend list, where a friend's team button invites to the chosen challenge.
    /// </summary>
    public static void ShowFriends()
    {
        FriendList friends = LobbyPage.instance.friend_list_panel;
        if (!friends.IsOpen())
        {
            friends.OpenView();
            SoundManager.PlaySFX("Sounds/sfx/common_switch_on");
        }
    }

    void OnClickClose()
    {
        SoundManager.PlaySFX("Sounds/sfx/cancel");
        MyPage.RootPopDown(gameObject.name);
    }
}
