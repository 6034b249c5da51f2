/*
 * Drives one troop button in battle: its icon and frame, enabling by current income, a
 * hold-or-drag tooltip and an optional troop skill. SetTroopID resets the button for a troop and
 * calls InitSkillInfo, which reads switch_cd and trigger from the troop's skill data and picks a
 * starting state. Update ticks the press timer and the skill timers, moving Active to CD and CD to
 * Normal. A skill click is sent to the room server when online, or applied to the local
 * PlayerSyncData otherwise. Room notifications for this player and troop also move the state.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class IngameTroopBtn : MonoBehaviour
{
    public UISprite troop_spr;
    public UIButton troop_btn;
    public UILabel lbl_evo_lv;
    public UISprite spr_frame;//realtime change for hero troop

    private UISprite spr_skill;
    private UISprite spr_sklll_mask;
    private UISprite skill_progress;
    private ParticleVector skillParticle;
    private UISprite spr_skillHint;

    /// <summary>
    /// Full cycle length in seconds; the CD phase lasts skillSwitchCD minus skillTriggerTime.
    /// </summary>
    private float skillSwitchCD;
    /// <summary>
    /// Length of the Active phase; 0 makes the skill a switch skill instead of a trigger skill.
    /// </summary>
    private float skillTriggerTime;
    /// <summary>
    /// Counts down the current phase and is reset each time SetSkillState enters CD or Active.
    /// </summary>
    private float skillTimer;

    private ObscuredInt id;
    private ObscuredInt cost;
    private bool hasShowTip;

    /// <summary>
    /// While the state is NotInit or NoSkill, _updateSkill does nothing and clicks are ignored.
    /// </summary>
    public enum SkillState
    {
        NotInit,
        NoSkill,
        CD,
        Active,
        Normal
    }

    private float pressTimer;
    private bool isPress;
    private SkillState state;
    /// <summary>
    /// Seconds a press must be held before the tooltip shows.
    /// </summary>
    private const float PRESS_TIME = 0.6f;

    /// <summary>
    /// Follows the skill sprite's visibility, which SetSkillState hides for NoSkill and shows for
    /// the other states it handles.
    /// </summary>
    public bool hasSkill { get { return spr_skill.gameObject.activeInHierarchy; } }
    public int ID { get { return id; } }

    #region Unity
    void Awake()
    {
        // Removing a handler before adding it keeps a single subscription of each.
        var UIListenr = UIEventListener.Get(gameObject);
        UIListenr.onPress -= OnPressIcon;
        UIListenr.onPress += OnPressIcon;
        UIListenr.onDrag -= OnDragIcon;
        UIListenr.onDrag += OnDragIcon;

        spr_skill = transform.Find("btn_skill").GetComponent<UISprite>();
        spr_sklll_mask = transform.Find("mask_skill").GetComponent<UISprite>();
        skill_progress = transform.Find("progress").GetComponent<UISprite>();

        //bind skill hint component
        spr_skillHint = spr_skill.transform.Find("skill_hint").GetComponent<UISprite>();

        //bind skill button
        UIEventListener.Get(spr_skill.gameObject).onClick = OnClickSkillBtn;
    }

    void OnDisable()
    {
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TROOP_SKILL_TRIGGER, OnTroopSkillTriiggered);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TROOP_SKILL_SWITCH, OnTroopSkillSwitch);
        Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TROOP_SKILL_ADJUST_CD, OnTroopSkillAdjust);
    }
    #endregion

    public void SetTroopID(int troopID)
    {
        id = troopID;
        // -1 marks an unknown cost, which makes OnIncomeChanged ignore income.
        cost = -1;

        // A negative troop id hides the button, but detail, tip and skill state are still reset
        // below.
        if (troopID < 0)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
            var info = Grid.GetEnetityInfoByID(troopID);
            if (info != null)
            {
                cost = info.cost;
            }

            RefreshIcon();
        }

        HideDetail();
        _resetTipState();
        InitSkillInfo();
    }

    private void RefreshIcon()
    {
        // Only troop 38 has a second sprite, with suffix _1 while its switch is active. The switch
        // state comes from the local player's sync data, or from the player at position 1 when not
        // connected.
        if ((int)id == 38)
        {
            var psd = WebSocketClient.instance.IsConnected ? PlayerSyncData.self : DFE.instance.GetPlayerSyncDataByPos(1);
            troop_spr.spriteName = psd.tsSwitch.IsActive(ID) ? string.Format("troop_{0}_1", id) : string.Format("troop_{0}", id);
        }
        else
        {
            troop_spr.spriteName = string.Format("troop_{0}", id);
        }
    }

    private void HideDetail()
    {
        if (lbl_evo_lv != null)
            lbl_evo_lv.gameObject.SetActive(false);
    }

    public void SetDetail(EnetityInfo info)
    {
        if (lbl_evo_lv != null && (int)info.glyphsLv > 0)
        {
            lbl_evo_lv.gameObject.SetActive(true);
            lbl_evo_lv.text = Localization.Format("lv-display", info.glyphsLv);
        }
        if (spr_frame != null)
        {
            spr_frame.spriteName = MyUtils.GetTroopFrame(info.glyphsLv);
            // When the frame sprite is on the button's own object, normalSprite must match it, or
            // the button restores the old sprite on its next state change.
            if (spr_frame.gameObject == troop_btn.gameObject)
            {
                troop_btn.normalSprite = spr_frame.spriteName;
            }
        }
    }

    void Update()
    {
        _updatePress();
        _updateSkill();
    }

    public void OnIncomeChanged(float income)
    {
        if (cost < 0) return;

        // For example, income 4.5 with cost 5 disables the button and greys the icon; at 5 it is
        // enabled.
        troop_btn.isEnabled = income >= cost;
        troop_spr.color = troop_btn.isEnabled ? Color.white : Color.grey;
    }

    #region INPUT
    void OnDragIcon(GameObject go, Vector2 delta)
    {
        if (!isPress) return;

        // While pressed, any drag step with a squared length over 8 (about 2.8 units) shows the
        // tooltip at once.
        if (delta.sqrMagnitude > 8)
        {
            _showTip();
        }
    }

    void OnPressIcon(GameObject go, bool press)
    {
        if (press)
        {
            _resetTipState();
        }
        isPress = press;
    }

    private void _updatePress()
    {
        // pressTimer is reset to PRESS_TIME only on press down, so holding for 0.6 seconds shows
        // the tooltip; hasShowTip limits it to once per press.
        if (isPress && pressTimer > 0)
        {
            pressTimer -= Time.deltaTime;
            if (pressTimer <= 0)
            {
                _showTip();
            }
        }
    }

    private void _updateSkill()
    {
        if (!DFE.instance.gameRunning) return;

        if (state == SkillState.CD)
        {
            skillTimer -= Time.deltaTime;
            // The mask fills from 1 down to 0 over the CD phase. With switch_cd 10 and trigger 4,
            // Active lasts 4 seconds, CD lasts 6, and then the state is Normal.
            spr_sklll_mask.fillAmount = skillTimer / (skillSwitchCD - skillTriggerTime);
            if (skillTimer <= 0)
                SetSkillState(SkillState.Normal);
        }
        else if (state == SkillState.Active)
        {
            skillTimer -= Time.deltaTime;
            skill_progress.fillAmount = skillTimer / skillTriggerTime;
            if (skillTimer <= 0)
            {
                // When the cycle is no longer than the trigger time there is no CD phase.
                if (skillSwitchCD > skillTriggerTime)
                {
                    SetSkillState(SkillState.CD);
                }
                else
                {
                    SetSkillState(SkillState.Normal);
                }
            }
        }

    }

    private void _resetTipState()
    {
        hasShowTip = false;
        isPress = false;
        pressTimer = PRESS_TIME;
    }

    #endregion INPUT

    #region Tips
    private void _showTip()
    {
        if (!hasShowTip)
        {
            IngamePage.Instance.ShowTooltip(ID, transform.localPosition, false, false);
            hasShowTip = true;
        }
    }

    #endregion


    #region Click Skill

    void OnClickSkillBtn(GameObject go)
    {
        // The skill is usable only in Normal state, and not while DFE is in Embattle_Prepare.
        if (state != SkillState.Normal || DFE.instance.gameMode == DFE.GameMode.Embattle_Prepare) return;
        var psd = WebSocketClient.instance.IsConnected ? PlayerSyncData.self : DFE.instance.GetPlayerSyncDataByPos(1);
        // A switch skill toggles its active flag; otherwise a triggerable skill is fired.
        if (psd.tsSwitch.IsSwitchable(ID))
        {
            SetSkillActive(psd, !psd.tsSwitch.IsActive(ID));
        }
        else if (psd.tsSwitch.IsTriggerable(ID))
        {
            TriggerSkill(psd);
        }
    }

    private void TriggerSkill(PlayerSyncData psd)
    {
        PlaySkillHint();
        // Online, the request goes to the room server and the button enters CD at once; a later
        // TROOP_SKILL_TRIGGER with active true moves it to Active. Offline, the local sync data
        // triggers the skill and the button shows the Active phase.
        if (WebSocketClient.instance.IsConnected && RoomData.isOnlineGame)
        {
            RoomClient.instance.TroopSkillTrigger(ID);
            SetSkillState(SkillState.CD);
        }
        else
        {
            psd.TSTrigger(ID);
            SetSkillState(SkillState.Active);
        }
    }

    private void SetSkillActive(PlayerSyncData psd, bool active)
    {
        PlaySkillHint();
        if (WebSocketClient.instance.IsConnected && RoomData.isOnlineGame)
        {
            RoomClient.instance.TroopSkillSwitch(ID, active);
        }
        else
        {
            psd.TSAppend(ID, active);
        }

        // A switch without a cooldown leaves the button in Normal.
        if (skillSwitchCD > 0)
        {
            SetSkillState(SkillState.CD);
        }
    }

    private void InitSkillInfo()
    {
        ResetSkillHint();
        // NotInit is set first so the SetSkillState calls below are never skipped by its
        // same-state check.
        state = SkillState.NotInit;
        // Sprite names are set before the info lookup, so an unknown troop keeps its icons but
        // stays NotInit.
        var skillIconName = string.Format("skill_{0}", ID);
        spr_skill.spriteName = skillIconName;
        spr_skillHint.spriteName = skillIconName;
        spr_sklll_mask.spriteName = skillIconName;
        var iconInfo = Grid.GetEnetityInfoByID(ID);
        if (iconInfo == null) return;
        var td = iconInfo.GetTroopSkill();
        skillSwitchCD = td.GetValue<float>("switch_cd", 0);
        skillTriggerTime = td.GetValue<float>("trigger", 0);

        if (skillSwitchCD > 0)
        {
            // A cooldown recorded on the local sync data is restored: CD is entered first, then
            // its full-length timer is overwritten with the recorded value.
            if (WebSocketClient.instance.IsConnected && PlayerSyncData.self.tsSwitch.GetCooldownRecorded(ID) > 0)
            {
                SetSkillState(SkillState.CD);
                skillTimer = PlayerSyncData.self.tsSwitch.GetCooldownRecorded(ID);
            }
            else
            {
                SetSkillState(SkillState.Normal);
            }

            // Trigger skills listen for trigger events and switch skills for switch events; both
            // listen for cooldown adjustments. Listeners are removed in OnDisable, or here when
            // the troop has no skill.
            if (skillTriggerTime > 0)
            {
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TROOP_SKILL_TRIGGER, OnTroopSkillTriiggered);
            }
            else
            {
                Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TROOP_SKILL_SWITCH, OnTroopSkillSwitch);
            }
            Singleton<NotificationCenter>.Instance.AddListener(NotificationID.TROOP_SKILL_ADJUST_CD, OnTroopSkillAdjust);
        }
        else
        {
            SetSkillState(SkillState.NoSkill);
            Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TROOP_SKILL_TRIGGER, OnTroopSkillTriiggered);
            Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TROOP_SKILL_SWITCH, OnTroopSkillSwitch);
            Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.TROOP_SKILL_ADJUST_CD, OnTroopSkillAdjust);
        }
    }

    private void SetSkillState(SkillState newState)
    {
        // Re-entering the current state is ignored, so its timer is not restarted; a caller that
        // needs a specific timer sets skillTimer after this call.
        if (newState == state) return;
        state = newState;

        if (state == SkillState.NoSkill)
        {
            spr_skill.gameObject.SetActive(false);
            spr_sklll_mask.gameObject.SetActive(false);
            skill_progress.gameObject.SetActive(false);
        }
        else if (state == SkillState.CD)
        {
            spr_skill.gameObject.SetActive(true);
            spr_sklll_mask.gameObject.SetActive(true);
            skill_progress.gameObject.SetActive(false);
            skillTimer = skillSwitchCD - skillTriggerTime;
            spr_sklll_mask.fillAmount = skillTimer / (skillSwitchCD - skillTriggerTime);
        }
        else if (state == SkillState.Active)
        {
            spr_skill.gameObject.SetActive(true);
            spr_sklll_mask.gameObject.SetActive(false);
            skill_progress.gameObject.SetActive(true);
            skillTimer = skillTriggerTime;
            skill_progress.fillAmount = skillTimer / skillTriggerTime;
        }
        else if (state == SkillState.Normal)
        {
            spr_skill.gameObject.SetActive(true);
            spr_sklll_mask.gameObject.SetActive(false);
            skill_progress.gameObject.SetActive(false);
            // Each entry into Normal flashes the hint.
            PlaySkillHint();
        }
    }

    #endregion

    #region Notification

    private void OnTroopSkillTriiggered(Notification no)
    {
        // Payload: index 0 is the player id, 1 the troop id and 2 the active flag. Events for
        // other players or troops are ignored.
        int playerID = (int)no.GetInfo(0);
        if (playerID != Singleton<PlayerData>.Instance.id) return;
        int troopID = (int)no.GetInfo(1);
        if (troopID != ID) return;
        bool active = (bool)no.GetInfo(2);
        if (active)
        {
            SetSkillState(SkillState.Active);
        }
        else
        {
            //end the Active phase early
            SetSkillState(SkillState.CD);
        }

    }

    private void OnTroopSkillSwitch(Notification no)
    {
        int playerID = (int)no.GetInfo(0);
        if (playerID != Singleton<PlayerData>.Instance.id) return;
        int troopID = (int)no.GetInfo(1);
        if (troopID != ID) return;
        SetSkillState(SkillState.CD);
        RefreshIcon();
    }

    private void OnTroopSkillAdjust(Notification no)
    {
        int playerID = (int)no.GetInfo(0);
        if (playerID != Singleton<PlayerData>.Instance.id) return;
        int troopID = (int)no.GetInfo(1);
        if (troopID != ID) return;
        float gameTimer = (float)no.GetInfo(2);

        // Info 2 is the game time when the cooldown ends. With 50 and a current game time of 47,
        // the button enters CD with 3 seconds left; an end time already passed makes it Normal.
        float cd = gameTimer - DFE.instance.gametimeSinceStartup;
        if (cd > 0)
        {
            SetSkillState(SkillState.CD);
            skillTimer = cd;
        }
        else
        {
            SetSkillState(SkillState.Normal);
        }
        RefreshIcon();
    }

    #endregion


    #region SKILL hint
    private void PlaySkillHint()
    {
        spr_skillHint.gameObject.SetActive(true);
        spr_skillHint.transform.localScale = Vector3.one;
        spr_skillHint.color = Color.white;

        var go = spr_skillHint.gameObject;
        // Over 0.3 seconds the hint grows to 1.5 times its size while fading to zero alpha;
        // ResetSkillHint restores its scale and colour and hides it.
        TweenScale.Begin(go, 0.3f, 1.5f * Vector3.one);
        TweenAlpha.Begin(go, 0.3f, 0f, 0f);
    }

    private void ResetSkillHint()
    {
        spr_skillHint.transform.localScale = Vector3.one;
        spr_skillHint.color = Color.white;
        spr_skillHint.gameObject.SetActive(false);
    }
    #endregion
}
