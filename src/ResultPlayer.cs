/*
 * Fills one player row on a result screen from either a room player or sync data, hiding the row
 * for an empty slot. Like and friend buttons are shown by room type and enabled by relationship.
 * Update polls every frame for like counts and friend status. Clicks send a like or a friend
 * request, or offer to raise the friend limit.
 */
using UnityEngine;

public class ResultPlayer : MonoBehaviour
{
	public UIButton	btn_like;
	public UIButton btn_friend;

	public UILabel	name_txt;
    public TroopIcon icon;
	public UILabel score_txt;

	public UILabel like_txt;

	/// <summary>
	/// 0 means no player; Update skips the friend check for it.
	/// </summary>
	public int playerId;
	private bool isAi;

    public static string    addgold;
    public static string    addexp;

	void Awake()
	{
		UIEventListener.Get(btn_like.gameObject).onClick += OnClick;
		UIEventListener.Get(btn_friend.gameObject).onClick += OnClick;
	}

	public void Init(ServerRoomPlayer player)
	{
		// Id 0 marks an empty slot, so the row is hidden and nothing else is set.
		if(player.id == 0)
		{
			gameObject.SetActive(false);
            return;
		}

		playerId = player.id;
		gameObject.SetActive(true);

		isAi = player.ai;

        icon.SetHeroInfo(player.hero);
		score_txt.text = string.Format("(score){0}", player.score);
		name_txt.text = player.name;

        // The like button is hidden in type 6 and type 8 rooms and disabled on the local player's
        // own row.
        bool isHallRoom = Singleton<RoomData>.Instance.type == 6;
        bool isFriendRoom = Singleton<RoomData>.Instance.type == 8;
        btn_like.gameObject.SetActive(!isHallRoom && !isFriendRoom);
        if (btn_like.gameObject.activeSelf)
        {
            btn_like.isEnabled = playerId != Singleton<PlayerData>.Instance.id;
        }

        // The friend button is hidden in type 8 rooms and for AI players in type 6 rooms; it is
        // disabled for an existing friend or for self.
        btn_friend.gameObject.SetActive(!isFriendRoom && (!player.ai || !isHallRoom));
        if (btn_friend.gameObject.activeSelf)
        {
            btn_friend.isEnabled = !Singleton<PlayerData>.Instance.friendsInfo.ContainsKey(playerId)
                                && playerId != Singleton<PlayerData>.Instance.id;
        }
	}

    public void InitFromSyncData(PlayerSyncData syncData)
    {
        if (syncData == null || syncData.playerUserId == 0)
        {
			gameObject.SetActive(false);
            return;
        }

        playerId = syncData.playerUserId;
        gameObject.SetActive(true);

        // Builds a minimal HeroInfo from the synced fields so the icon can render.
        HeroInfo heroInfo = new HeroInfo();
        heroInfo.id             = syncData.currentHero;
        heroInfo.level          = syncData.heroLv;
        heroInfo.skillLevel     = syncData.activeSkillLv;
        icon.SetHeroInfo(heroInfo);
        // Only the local player's own score is known here; every other row shows 0.
        score_txt.text = Singleton<PlayerData>.Instance.id == syncData.playerUserId ? string.Format("(score){0}", Singleton<PlayerData>.Instance.score) : string.Format("(score){0}", 0);
        name_txt.text = syncData.playerNickName;

        btn_like.gameObject.SetActive(false);
        btn_friend.gameObject.SetActive(false);
    }

	void Update()
	{
		// Polled each frame so a friendship that appears later disables the button without any
		// event.
		if (playerId > 0 && Singleton<PlayerData>.Instance.friendsInfo.ContainsKey(playerId))
		{
			btn_friend.isEnabled = false;
		}

		// Shows the size of the like collection stored for this player id, or blank when none
		// exists.
		if(Singleton<RoomData>.Instance.like.ContainsKey(playerId))
		{
			like_txt.text = string.Format("+{0}", Singleton<RoomData>.Instance.like[playerId].Count);
		}
		else
		{
			like_txt.text = string.Empty;
		}
	}

	void OnClick(GameObject go)
	{
		if(go == btn_like.gameObject)
		{
			// Disabled at once, before any server reply, so repeated clicks send one like.
			btn_like.isEnabled = false;

			RoomClient.instance.Like(playerId);
		}

		if(go == btn_friend.gameObject)
		{
			// AI players get no request; the button is just disabled.
			if(isAi)
			{
				btn_friend.isEnabled = false;
			}
			else if(Singleton<PlayerData>.Instance.friendsInfo.Count < Singleton<PlayerData>.Instance.friendsLimit)
			{
				// A request is sent only below the friend limit, and the button is disabled only
				// when the callback reports success.
				WebSocketClient.instance.FriendRequest(playerId.ToString(), "id", delegate(bool s) {
					if(s == true)
					{
						btn_friend.isEnabled = false;
					}

					return false;
				});
			}
			else
			{
				// At the limit, an alert shows the price; accepting opens PurchaseWin with type 2,
				// and its callback re-runs this click, which checks the limit again.
				Alert.Init(Localization.Format("friend-needmore", Grid.GetAFriendPrice()), delegate() {
					PurchaseWin.Init(2, delegate() {
						OnClick(btn_friend.gameObject);
					}, null, null);
				}, null);
			}
		}
	}
}
