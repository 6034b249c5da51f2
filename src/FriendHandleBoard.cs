/*
 * Shows the action panel for one selected friend, with buttons to delete them, view their profile
 * and send a mentorship request. Initial binds the panel to a player id, and every later action
 * uses that id. The mentor button is shown or hidden again whenever the panel is initialised and
 * whenever a MENTOR_ACCEPT or MENTOR_ALLOW notification arrives. Delete and mentor requests go
 * through WebSocketClient, and the result callbacks decide what the user sees afterwards.
 */
using UnityEngine;

public class FriendHandleBoard : MonoBehaviour {
    public UIButton btnDelete;
    public UIButton btnPlayerInfo;
    public UIButton btnMentor;

    int playerID;
    string friendName;

    /// <summary>
    /// These three properties are read from friendsInfo live on each access, so they always reflect
    /// the latest data. They need playerID to still be a key there.
    /// </summary>
    public PlayerState state {
        get {
            return Singleton<PlayerData>.Instance.friendsInfo[playerID].state;
        }
    }

    public bool online {
        get {
            return Singleton<PlayerData>.Instance.friendsInfo[playerID].online;
        }
    }

    public int friendHero {
        get {
            return Singleton<PlayerData>.Instance.friendsInfo[playerID].currentHero;
        }
    }

	public int TargetID {
		get { return playerID; }
	}

    void Awake() {
        btnDelete.onClick.Clear();
        btnPlayerInfo.onClick.Clear();

        btnDelete.onClick.Add(new EventDelegate(OnClickDelete));
        btnPlayerInfo.onClick.Add(new EventDelegate(OnClickPlayerInfo));
        btnMentor.onClick.Add(new EventDelegate(OnClickMentor));

        // Both mentorship notifications re-run the same visibility check. The listeners are
        // removed in OnDestroy so the singleton keeps no reference to a destroyed panel.
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.MENTOR_ACCEPT, OnMentorAccept);
        Singleton<NotificationCenter>.Instance.AddListener(NotificationID.MENTOR_ALLOW, OnMentorAccept);
    }

    void OnDestroy() {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.MENTOR_ACCEPT, OnMentorAccept);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.MENTOR_ALLOW, OnMentorAccept);
    }

    public void Initial(int playerID) {
        this.playerID = playerID;
        // The name is cached so the delete and request alerts can still show it.
        friendName = Singleton<PlayerData>.Instance.friendsInfo [playerID].name;
        // Re-enabled here because a delete that was started for an earlier target can leave the
        // button disabled.
        btnDelete.isEnabled = true;

        CheckMentor();
    }

    void OnMentorAccept(Notification no) {
        CheckMentor();
    }

    void CheckMentor() {
        // The button shows when there is no mentorShip. If there is one, it shows only when mentor
        // is not positive and this friend is not already among the apprentices.
        bool find = !(Singleton<PlayerData>.Instance.mentorShip != null && (Singleton<PlayerData>.Instance.mentorShip.mentor > 0 || Singleton<PlayerData>.Instance.mentorShip.apprentices.Find(m => m.id == playerID) != null));
        btnMentor.gameObject.SetActive(find);
    }

    void OnClickDelete() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // The button stays disabled while the confirm dialog and the server call are pending, so
        // they cannot be started twice. It is re-enabled only on cancel or failure; after a
        // successful removal it stays off.
        btnDelete.isEnabled = false;
        Alert.Init(Localization.Format("friend-delete", friendName), () => {
            WebSocketClient.instance.FriendRemove(playerID, (success) => {
                if (success) {
                    return true;
                }
                else {
                    btnDelete.isEnabled = true;
                    return false;
                }
            });
        }, () => {
            btnDelete.isEnabled = true;
        });
    }

    void OnClickPlayerInfo() {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        StatusWin.ShowStatus(playerID);
    }

    void OnClickMentor() {
        SoundManager.PlaySFX("Sounds/sfx/decide");

        // Players below the configured level, which defaults to 5, only get an alert.
        int limit = Grid.GetGameConfig<int>("mentor_level_limit", 5);
        if (Singleton<PlayerData>.Instance.lv < limit) {
            Alert.Init(Localization.Format("feature-limit-level", limit));
            return;
        }

        // After leaving a mentorship, new requests are blocked until the configured number of
        // hours has passed, 24 by default. Example: leaving 10 hours ago with a 24-hour limit
        // shows 14 hours remaining.
        if (Singleton<PlayerData>.Instance.mentorShip != null && Singleton<PlayerData>.Instance.mentorShip.awayAt != null) {
            float hourLimit = Grid.GetGameConfig<float>("mentor_away_punish", 24);
            System.DateTime awayTime = DataParser.ParseDateTime(Singleton<PlayerData>.Instance.mentorShip.awayAt);
            System.TimeSpan span = Singleton<ServerData>.Instance.Now - awayTime;
            double hours = span.TotalHours;
            if (hours < hourLimit) {
                span = awayTime.AddHours(hourLimit) - Singleton<ServerData>.Instance.Now;
                Alert.Init(
                    Localization.Format("mentor-away-punish", MyUtils.FormatTimeSpan(span))
                );
                return;
            }
        }

        // The confirmation alert appears only when the server reports success.
        WebSocketClient.instance.MentorApprentice(playerID, (b) => {
            if (b) {
                Alert.Init(
                    Localization.Format("apprentice-request-send", friendName)
                );
                return true;
            } else {
                return false;
            }
        });
    }
}
