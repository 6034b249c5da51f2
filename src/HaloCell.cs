/*
 * Renders one halo's card: its name, its energy progress bar with one pin per evolution level, the
 * effects of the chosen level, durability, and whether it is the equipped halo. Refresh stores the
 * halo's static data and finds the player's matching HaloInfo, then builds the pins, sizes the bar
 * and draws the selection state. Clicking a pin selects it and redraws the effect text and halo
 * preview for that level. Notifications keep the card in step with halo changes, view ordering and
 * hero changes. The repair and charge buttons work out gold or item amounts and open purchase
 * windows that send the requests.
 */
using UnityEngine;

public class HaloCell : MonoBehaviour {
    public LobbyHeroAnim heroAnim;
    public HaloDisplay haloDisplay;
    public UILabel lbl_name;
    public UILabel lbl_evo_lv;
    public UILabel lbl_effect;
    public UILabel lbl_effect_pct;
    public UILabel lbl_energy_detail;
    public UILabel lbl_select;
    public UISprite spr_select;
    public UISprite spr_hero_frame;
    public UILabel lbl_select_hint;
    public UISprite process_bar;
    public UIButton btn_charge;
    public UIButton btn_repair;
    public ProcessBarPin[] pins;


    HaloEffectData curHaloData;
    HaloInfo curInfo;
    ProcessBarPin selectPin;
    /// <summary>
    /// Durability is a percentage; 100 means full, and it is also the default when the player owns
    /// no record for this halo.
    /// </summary>
    const int DURABILITY_VALUE_MAX = 100;
    /// <summary>
    /// Evolution level seen at the last refresh, so a level-up can move the selection to the new
    /// level's pin.
    /// </summary>
    int last_evo_lv;

    /// <summary>
    /// Removing the handler before adding it keeps repeated Awake calls from attaching it twice.
    /// </summary>
    void Awake(){
        UIEventListener eventListener = UIEventListener.Get (spr_hero_frame.gameObject);
        eventListener.onClick -= OnClickSelect;
        eventListener.onClick += OnClickSelect;
        
        btn_repair.onClick.Clear ();
        btn_repair.onClick.Add (new EventDelegate(OnClickRepair));

        btn_charge.onClick.Clear ();
        btn_charge.onClick.Add (new EventDelegate(OnClickCharge));
    }
    /// <summary>
    /// Listeners added here are removed in OnDisable, so a hidden cell ignores notifications.
    /// </summary>
    void OnEnable(){
        heroAnim.gameObject.SetActive (true);
        Singleton<NotificationCenter>.Instance.AddListener (NotificationID.HALO_INFO_CHANGED, OnHaloInfoChanged);
        Singleton<NotificationCenter>.Instance.AddListener (NotificationID.VIEW_BRING_TO_FRONT, onViewBring2Front);
        Singleton<NotificationCenter>.Instance.AddListener (NotificationID.CURRENT_HERO_CHANGED, onNotifyCurrentHeroChanged);
    }
    void OnDisable(){
        haloDisplay.Clear ();
        Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.HALO_INFO_CHANGED, OnHaloInfoChanged);
        Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.VIEW_BRING_TO_FRONT, onViewBring2Front);
        Singleton<NotificationCenter>.Instance.RemoveListener (NotificationID.CURRENT_HERO_CHANGED, onNotifyCurrentHeroChanged);
    }
    public void Refresh(HaloEffectData haloData){
        if (haloData == null)
            return;
        curHaloData = haloData;
        // No matching HaloInfo leaves curInfo null, and every reader then treats energy as 0.
        curInfo = Singleton<PlayerData>.Instance.haloList != null ? Singleton<PlayerData>.Instance.haloList.Find (e => e.id == (int)haloData.id) : null;

        heroAnim.SetHeroID (Singleton<PlayerData>.Instance.currentHero, LobbyHeroAnim.View.Halo);
        lbl_name.text = Localization.Get (string.Format("halo-name-{0}", curHaloData.id), true);

        int energy = curInfo != null ? curInfo.energy : 0;
        last_evo_lv = curHaloData.GetEvoLv(energy);

        _prepareProcessBar ();

        _refreshEnergy ();
        _refreshSelected ();
    }
    /// <summary>
    /// Activates one pin per entry of energyList, so pins must hold at least that many. The
    /// selected pin is the current level, or pin 1 when the level is 0, because evoLvTemp is at
    /// least 1.
    /// </summary>
    void _prepareProcessBar(){
        selectPin = null;

        int energy = curInfo != null ? curInfo.energy : 0;
        int evoLv = curHaloData.GetEvoLv(energy);
        int evoLvTemp = Mathf.Max (1, evoLv);
        int evoLvMax = curHaloData.energyList.Count;
        int energyMax = (int)curHaloData.energyList[curHaloData.energyList.Count - 1];
        int processBarPinWidth = process_bar.width;
        for (int i = 0; i < evoLvMax; i++) {
            int evo_energy = (int)curHaloData.energyList [i];
            ProcessBarPin pin = pins [i];
            pin.gameObject.SetActive (true);
            pin.Initial (evo_energy, energy, i + 1, onSelectEvoTab);
            pin.isSelected = false;
            if (evoLvTemp == i + 1) {
                onSelectEvoTab (pin, evoLvTemp);
            }
        }
    }
    /// <summary>
    /// Bar width is 30 for the first segment and 195 for each later one, filled in proportion to
    /// energy within the segment where energy stops. With energyList 100, 300, 600 and energy 250:
    /// the first segment is passed (+30), the second adds 195*(250-100)/(300-100) = 146.25, giving
    /// width 176. Energy above the last threshold fills every segment fully.
    /// </summary>
    void _refreshEnergy(){
        int energy = curInfo != null ? curInfo.energy : 0;
        int evoLv = curHaloData.GetEvoLv(energy);
        bool isEnough = evoLv > 0;

        int evoLvMax = curHaloData.energyList.Count;
        int energyMax = (int)curHaloData.energyList[curHaloData.energyList.Count - 1];
        float curProcessBarPinWidth = 0;
        bool isFoundStopPin = false;
        int lastLimit = 0;
        for (int i = 0; i < evoLvMax; i++) {
            int evo_energy = (int)curHaloData.energyList [i];
            ProcessBarPin pin = pins [i];
            // A pin lights only when energy is strictly above its threshold.
            pin.SetActive (energy > evo_energy);
            if (!isFoundStopPin) {
                float pinWidth = i == 0 ? 30 : 195;
                if (energy <= evo_energy) {
                    curProcessBarPinWidth += pinWidth * (energy - lastLimit) / (evo_energy - lastLimit);
                    isFoundStopPin = true;
                } else {
                    curProcessBarPinWidth += pinWidth;
                }
                lastLimit = evo_energy;
            }
        }
        process_bar.width = Mathf.RoundToInt (curProcessBarPinWidth);

        btn_repair.gameObject.SetActive (isEnough);
        lbl_energy_detail.text = string.Format ("{0}/{1}", energy, energyMax);
    }
    /// <summary>
    /// The equipped halo is whichever id is held in HaloTab.selectHaloID; only that card's hero
    /// animation keeps playing.
    /// </summary>
    void _refreshSelected(){
        int energy = curInfo != null ? curInfo.energy : 0;
        int evoLv = curHaloData.GetEvoLv(energy);
        bool isEnough = evoLv > 0;

        bool isSeleced = (int)curHaloData.id == HaloTab.selectHaloID;
        if (isSeleced) {
            spr_hero_frame.spriteName = "halo_hero_bg";
            spr_select.gameObject.SetActive (true);
            lbl_select.text = Localization.Get ("unload-text", true);
        } else {
            spr_hero_frame.spriteName = "halo_hero_bg_inactive";
            spr_select.gameObject.SetActive (false);
            lbl_select.text = isEnough ? Localization.Get ("equip-halo-text", true) : Localization.Get ("unactivated-word", true);
        }

        haloDisplay.isPause = false;
        if (isSeleced) {
            heroAnim.Resume ();
        } else {
            heroAnim.Pause ();
        }
    }
    /// <summary>
    /// Scales each effect by energy/1000 times durability/100. For the current level the real
    /// energy is used, for another level that level's threshold. Example: energy 500 and durability
    /// 80 give 500*0.001*80*0.01 = 0.4 of the base value. Values show in red whenever durability is
    /// below full. evoLv must be at least 1, since it indexes energyList[evoLv - 1].
    /// </summary>
    void _refreshEvoInfo(int evoLv){
        int energy = curInfo != null ? curInfo.energy : 0;
        int curEvoLv = curHaloData.GetEvoLv(energy);
        int dur = curInfo != null ? curInfo.dur : DURABILITY_VALUE_MAX;
        bool isCurEvo = evoLv == curEvoLv;

        lbl_evo_lv.text = string.Format ("{0}", Localization.Format ("evolve-display", evoLv));

        string effect_desc = string.Empty;
        string hight_light_color = dur < DURABILITY_VALUE_MAX ? "FF0000" : "FFFFFF";
        for (int i = 0; i < curHaloData.effectList.Count; i++) {
            AHaloEffect buffData = curHaloData.effectList[i];
            int temp_halo_energy = isCurEvo ? energy : (int)curHaloData.energyList[evoLv - 1];
            float coefficient = temp_halo_energy * 0.001f * dur * 0.01f;
            effect_desc = string.Format ("{0}{1}  ", effect_desc, "[279e24]" + MyUtils.GetDetailEffectDesc ((HeroSkillBase.SkillType)(int)buffData.type, (float)buffData.baseValue * coefficient, (string)buffData.targetString, string.Empty, hight_light_color) + "[-]");
        }
        lbl_effect.text = string.Format ("{0}", effect_desc);
        lbl_effect_pct.text = Localization.Format ("skill_added_detail_des", dur.ToString () + "%");

        SwitchHalo (curHaloData, evoLv);
    }
    /// <summary>
    /// Reselecting the same pin does nothing; _prepareProcessBar clears selectPin first, so a
    /// rebuild always redraws.
    /// </summary>
    void onSelectEvoTab(ProcessBarPin pin, int evoLv){
        if (selectPin == pin)
            return;
        if(selectPin != null)
            selectPin.isSelected = false;
        selectPin = pin;
        selectPin.isSelected = true;

        _refreshEvoInfo (evoLv);
    }
    /// <summary>
    /// Finds the pin whose curID equals the level and selects it; no match changes nothing.
    /// </summary>
    void selectActivePin(int evoLv){
        foreach (ProcessBarPin pin in pins) {
            if (pin.curID == evoLv) {
                onSelectEvoTab (pin, evoLv);
                return;
            }
        }
    }

    /// <summary>
    /// Level 0 shows no halo. The durability constant goes in as Display's sorting-order offset.
    /// </summary>
    void SwitchHalo(HaloEffectData haloData, int evoLevel){
        if (evoLevel > 0) {
            string path = HaloConfig.GetHaloPrefabPath ((int)haloData.id, evoLevel);
            haloDisplay.Display (path, DURABILITY_VALUE_MAX);
        } else {
            haloDisplay.Clear ();
        }
    }

    /// <summary>
    /// After a change the view jumps to the new level's pin only when the level is nonzero and
    /// differs from the last one seen; otherwise the pin already viewed is redrawn, so new energy
    /// or durability shows in its text.
    /// </summary>
    void OnHaloInfoChanged(Notification no){
        if (no.id != NotificationID.HALO_INFO_CHANGED)
            return;
        if (curHaloData == null)
            return;
            
        curInfo = Singleton<PlayerData>.Instance.haloList != null ? Singleton<PlayerData>.Instance.haloList.Find (e => e.id == (int)curHaloData.id) : null;

        _refreshEnergy ();
        _refreshSelected ();

        int energy = curInfo != null ? curInfo.energy : 0;
        int evoLv = curHaloData.GetEvoLv(energy);
        if (evoLv != 0 && evoLv != last_evo_lv) {
            selectActivePin (evoLv);
            last_evo_lv = evoLv;
        } else if (selectPin != null) {
            _refreshEvoInfo (selectPin.curID);
        }
    }
    /// <summary>
    /// Toggles equipping by writing the id, or -1 to unequip, into HaloTab.selectHaloID; a halo
    /// below level 1 cannot be chosen.
    /// </summary>
    void OnClickSelect(GameObject go){
        int energy = curInfo != null ? curInfo.energy : 0;
        int evoLv = curHaloData.GetEvoLv(energy);
        bool isEnough = evoLv > 0;
        if (!isEnough)
            return;
        SoundManager.PlaySFX ("Sounds/sfx/decide");

        if (HaloTab.selectHaloID == (int)curHaloData.id) {
            HaloTab.selectHaloID = -1;
        } else {
            HaloTab.selectHaloID = (int)curHaloData.id;
        }
    }
    /// <summary>
    /// Each missing durability point costs the configured price, default 50. Example: durability 70
    /// gives 30 points at 1500 gold; with only 400 gold the offer shrinks to floor(400/50) = 8
    /// points at 400 gold, and with under 50 gold it is still 1 point at 50.
    /// </summary>
    void OnClickRepair(){
        SoundManager.PlaySFX ("Sounds/sfx/decide");
        int dur = curInfo.dur;
        if (DURABILITY_VALUE_MAX <= dur) {
            Alert.Init (Localization.Get ("full-of-durability", true), null, null);
            return;
        }

        int phaseRepairPrice = Grid.GetGameConfig<int> ("halo-repair-price", 50);
        int percent = DURABILITY_VALUE_MAX - dur;
        int repairPrice = percent * phaseRepairPrice;

        int repairPercent = percent;
        if (Singleton<PlayerData>.Instance.gold < repairPrice) {
            repairPercent = Mathf.FloorToInt ((float)Singleton<PlayerData>.Instance.gold / phaseRepairPrice);
            repairPercent = repairPercent < 1 ? 1 : repairPercent;
        }
        int useGoldCount = repairPercent * phaseRepairPrice;
        PurchaseWin.Init2 (PurchaseWin.WinContentType.REPAIR_HALO_DUR,Localization.Get("halo-charge-energy",true),"(g)",useGoldCount, (int)curHaloData.id);
    }
    /// <summary>
    /// Offers at most the energy still missing, limited by items held. With a last threshold of
    /// 600, energy 450 and 200 items, the window opens at 150; the chosen amount is sent only when
    /// positive.
    /// </summary>
    void OnClickCharge(){
        SoundManager.PlaySFX ("Sounds/sfx/decide");
        int energy = curInfo != null ? curInfo.energy : 0;
        int energyMax = (int)curHaloData.energyList[curHaloData.energyList.Count - 1];
        if (energy >= energyMax) {
            Alert.Init (Localization.Get ("full-of-energy", true), null, null);
            return;
        }
        int moraleCount = Singleton<PlayerData>.Instance.GetItemNum(ItemID.Energy);
        if (moraleCount <= 0) {
            Alert.Init (Localization.Get ("out-of-morale", true), null, null);
            return;
        }
        int useItemNum = Mathf.Min (moraleCount, energyMax - energy);

        GameObject go = MyPage.RootPopUp ("ChargeEnergyWin");
        ChargeEnergyWin winUI = go.GetComponent<ChargeEnergyWin> ();
        winUI.Initial (Localization.Get ("inject-txt", true), 
            "(item51)", 
            useItemNum, 
            1, 
            (num) => {
                if (num > 0) {
                    WebSocketClient.instance.EnergyHalo ((int)curHaloData.id, num, s => {
                        if (s) {
                            return true;
                        }
                        return false;
                    });
                }
            }, 1f, string.Empty);

        winUI.InitHaloInfo (curHaloData, energy);
    }

    /// <summary>
    /// The hero animation shows only while this cell's UI root is the top view and the tab is not
    /// "Formation".
    /// </summary>
    void onViewBring2Front(Notification no){
        if (no.id != NotificationID.VIEW_BRING_TO_FRONT)
            return;
        string topViewName = no.GetInfo (0) as string;
        string topViewTab = no.GetInfo (1) as string;
        Transform uiRoot = MyUtils.FindUIRootNode (HUD.instance.transform, this.transform);
        if (uiRoot.name.Equals (topViewName) && !topViewTab.Equals("Formation")) {
            heroAnim.gameObject.SetActive (true);
        } else {
            heroAnim.gameObject.SetActive (false);
        }
    }
    void onNotifyCurrentHeroChanged(Notification no){
        heroAnim.SetHeroID (Singleton<PlayerData>.Instance.currentHero, LobbyHeroAnim.View.Halo);
    }
}
