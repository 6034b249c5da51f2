using System;
using UnityEngine;

/// <summary>
/// One threshold pin on an energy bar: lit once the energy has passed it, and a click selects the
/// evolution level it stands for.
/// </summary>
public class ProcessBarPin : MonoBehaviour
{
    public UISprite spr_pin;
    public UISprite spr_selected;
    public UILabel lbl_energy;

    /// <summary>The evolution level of this pin, counted from 1.</summary>
    public int curID;

    Action<ProcessBarPin, int> onSelect;
    bool _isSelected;

    public bool isSelected
    {
        get { return _isSelected; }
        set
        {
            _isSelected = value;
            spr_selected.gameObject.SetActive(value);
        }
    }

    void Awake()
    {
        UIEventListener.Get(gameObject).onClick += OnClickPin;
    }

    /// <param name="pinEnergy">The energy this pin stands for.</param>
    /// <param name="energy">The current energy; the pin is lit when it is higher.</param>
    /// <param name="id">The evolution level of the pin.</param>
    /// <param name="onSelect">Called with the pin and its level on a click; may be null.</param>
    public void Initial(int pinEnergy, int energy, int id, Action<ProcessBarPin, int> onSelect)
    {
        curID = id;
        this.onSelect = onSelect;
        lbl_energy.text = pinEnergy.ToString();
        SetActive(energy > pinEnergy);
    }

    /// <summary>Lights the pin or puts it out.</summary>
    public void SetActive(bool active)
    {
        spr_pin.spriteName = active ? "halo_pin_on" : "halo_pin_off";
    }

    void OnClickPin(GameObject go)
    {
        if (onSelect != null)
        {
            SoundManager.PlaySFX("Sounds/sfx/decide");
            onSelect(this, curID);
        }
    }
}
