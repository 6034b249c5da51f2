using UnityEngine;

/// <summary>
/// The hero's active skill button on the battle page. A click in ACTIVE casts the skill and
/// starts the cooldown; COOLDOWN turns back to ACTIVE when the cooldown has passed in game time.
/// </summary>
public class SkillBtn : MonoBehaviour
{
    public enum State
    {
        ACTIVE,
        INACTIVE,
        COOLDOWN,
        DISABLE,
        SILENCE
    }

    public UISprite spr_icon;
    public UISprite spr_mask;
    public UISprite spr_silence;
    public UILabel lbl_cd;
    // Seconds of game time between two casts.
    public float cooldown = 60f;

    private State _state = State.DISABLE;
    private float readyTime;

    public State state
    {
        get { return _state; }
        set
        {
            _state = value;
            if (_state == State.COOLDOWN)
            {
                readyTime = DFE.instance.gametimeSinceStartup + cooldown;
            }
            // DISABLE is a battle without the skill: the button is not shown.
            gameObject.SetActive(_state != State.DISABLE);
            spr_icon.color = _state == State.ACTIVE ? Color.white : Color.gray;
            spr_mask.fillAmount = _state == State.ACTIVE ? 0f : 1f;
            spr_silence.gameObject.SetActive(_state == State.SILENCE);
            lbl_cd.text = string.Empty;
        }
    }

    void Awake()
    {
        UIEventListener.Get(gameObject).onClick += OnClickSkill;
    }

    public void SetSkillSprite(string spriteName)
    {
        spr_icon.spriteName = spriteName;
        spr_mask.spriteName = spriteName;
    }

    void Update()
    {
        if (_state != State.COOLDOWN || !DFE.instance.gameRunning)
        {
            return;
        }
        float left = readyTime - DFE.instance.gametimeSinceStartup;
        if (left <= 0f)
        {
            state = State.ACTIVE;
            return;
        }
        spr_mask.fillAmount = left / cooldown;
        lbl_cd.text = Mathf.CeilToInt(left).ToString();
    }

    void OnClickSkill(GameObject go)
    {
        var self = PlayerSyncData.self;
        if (_state != State.ACTIVE || self == null || self.boss == null || !self.boss.isAlive)
        {
            return;
        }
        SoundManager.PlaySFX("Sounds/sfx/decide");
        // The cooldown starts first: spending the last use turns the button INACTIVE after it.
        state = State.COOLDOWN;
        if (WebSocketClient.instance.IsConnected && RoomData.isOnlineGame)
        {
            // Online, the room sends the cast back to every player in its frames.
            RoomClient.instance.HeroSkillTrigger();
        }
        else
        {
            IngamePage.Instance.onRoomSkill(self.playerUserId);
        }
    }
}
