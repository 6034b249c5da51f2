/*
 * Extends DonateWin with an energy bar. InitHaloInfo places one pin per threshold in
 * haloData.energyList, positioned against the last entry, and fills the bar with the current
 * energy. OnSliderChanged then tweens a second bar to preview the energy after adding the slider's
 * value.
 */
using UnityEngine;
using System;
using Newtonsoft.Json;

public class ChargeEnergyWin : DonateWin
{
    public UISprite process_bar;
    public UISprite target_process_bar;
    public UILabel lbl_energy_detail;
    public ProcessBarPin tempPin;
    private ListContainer<ProcessBarPin> pinContainer;

    int _maxEnergy;
    int _curEnergy;

    protected override void Awake()
    {
        base.Awake();
        pinContainer = new ListContainer<ProcessBarPin>(tempPin);
    }

    public void InitHaloInfo(HaloEffectData haloData, int curEnergy)
    {
        pinContainer.Reset();
        int len = haloData.energyList.Count;
        // The last entry is the scale for every pin and for the fill; an empty list throws here.
        int maxExp = (int)haloData.energyList[haloData.energyList.Count - 1];
        int process_sprite_length = process_bar.width;
        _maxEnergy = maxExp;
        _curEnergy = curEnergy;

        Vector3 isNobyPolicePosition = new Vector3(0, 0, 0);
        for (int i = 0; i < len; i++)
        {
            int _energy = (int)haloData.energyList[i];
            float standard_bar_scale = (float)_energy / (float)maxExp;
            // The pin x offset is proportional to its threshold. Example: a 400-wide bar with list
            // [100, 250, 500] puts pins at 80, 200 and 400.
            isNobyPolicePosition.x = process_sprite_length * standard_bar_scale;

            ProcessBarPin go = pinContainer.GetObject();
            pinContainer.MoveNext();

            go.gameObject.SetActive(true);
            go.Initial(_energy, Int32.MaxValue, i+1, null);
            go.transform.localPosition = isNobyPolicePosition;
        }
        // Pins left over from a longer earlier list are moved away rather than reused.
        pinContainer.UnifyRest(MyUtils.MoveAway);

        lbl_energy_detail.text = string.Format("{0}/{1}", curEnergy, maxExp);

        process_bar.fillAmount = (float)_curEnergy / (float)_maxEnergy;
        target_process_bar.fillAmount = process_bar.fillAmount;

        // Called once here so the preview bar reflects the current slider value right away.
        OnSliderChanged();
    }

    protected override void OnSliderChanged()
    {
        base.OnSliderChanged();
        // Example: current 200, slider 50, max 500 tweens the preview bar to 0.5 over 0.3 seconds.
        float fillAmount = (float) (_curEnergy + value) / (float) _maxEnergy;
        TweenFill.Begin(target_process_bar.gameObject, 0.3f, fillAmount);
    }
}
