/*
 * Popup for choosing an integer amount between a minimum and a maximum with a slider and +/-
 * buttons. The label shows the amount, optionally with an equivalent in a second currency.
 * Confirming closes the popup, then passes the amount to the handler given to Initial.
 */
using UnityEngine;

public class DonateWin : MonoBehaviour {

	public UILabel title_text;
	public UILabel num_txt;
	public UILabel num2_txt;
	public UIButton exit_btn;
	public UIButton confrim_btn;
	public UIButton add_btn;
	public UIButton dec_btn;
	public UISlider slider;
	public UISprite type_icon;
	
	private System.Action<int> donate_handler;
	private int max_value;
	private int min_value;
	/// <summary>
	/// Current amount; protected so derived classes can read it.
	/// </summary>
	protected int value;

	private string type1;
	private string type2;
	/// <summary>
	/// Conversion factor for the second-currency text; only the second Initial overload sets it.
	/// </summary>
	private float typeRate;

	/// <summary>
	/// Virtual; the button and slider wiring lives here.
	/// </summary>
	protected virtual void Awake () {
		exit_btn.onClick.Add (new EventDelegate (this.OnClickExit));
		confrim_btn.onClick.Add (new EventDelegate (this.OnClickConfrim));
		add_btn.onClick.Add (new EventDelegate (this.OnClickAdd));
		dec_btn.onClick.Add (new EventDelegate (this.OnClickDec));
		slider.onChange.Add (new EventDelegate (this.OnSliderChanged));
	}

	void OnEnter ()
	{
	}
	public void Initial(string title, string sprName, int maxValue, int minValue, System.Action<int> handler, float defaultSlider=1f, string t2="") {
		num_txt.gameObject.SetActive (false);
		if (type_icon != null)
			type_icon.gameObject.SetActive (false);
		num2_txt.gameObject.SetActive (true);

		this.type1 = sprName;
		this.type2 = t2;

		slider.value = defaultSlider;
		// When the range is inverted, the minimum is reset to 1.
		if(minValue > maxValue)
		{
			minValue = 1;
		}
		max_value = maxValue;
		min_value = minValue;
		donate_handler = handler;


		RefreshNumber ();
		title_text.text = title;

	}

	public void Initial(string title, string sprName1, string sprName2,float rate, int maxValue, int minValue, float sliderValue, System.Action<int> handler) {
		type1 = sprName1;
		type2 = sprName2;
		typeRate = rate;
		num_txt.gameObject.SetActive (false);
		if (type_icon != null)
			type_icon.gameObject.SetActive (false);
		num2_txt.gameObject.SetActive (true);
		slider.value = sliderValue;
		if(minValue > maxValue)
		{
			minValue = 1;
		}

		max_value = maxValue;
		min_value = minValue;
		donate_handler = handler;

		RefreshNumber ();
		title_text.text = title;
	}

	protected virtual void OnSliderChanged ()
	{
		RefreshNumber ();
	}

	void RefreshNumber() {
		// Rounds up: min 1, max 11, slider 0.45 gives 0.45 * 10 + 1 = 5.5, so 6.
		value = Mathf.CeilToInt(slider.value * (max_value - min_value) + min_value);
		if (string.IsNullOrEmpty(type2))
		{
			num2_txt.text = type1 + value;
		}
		else
		{
			if(type2.Contains("snatch"))
			{
				// The digits after "snatch" give a multiplier, e.g. "snatch5" with amount 6 shows
				// 30.
				int rate = int.Parse(type2.Replace("snatch", ""));
				num2_txt.text = string.Format("{0} = (c){1}", Localization.Format("total-amount", value), value * rate);
			}
			else if(type2.Equals("(sig)"))
				num2_txt.text = string.Format("{0} = {1}", type1 + (int)(value * typeRate), type2 + value);
			else
				num2_txt.text = string.Format("{0} = {1}",type1 + value, type2 + (int)(value*typeRate));
		}
    }

	void OnClickConfrim() {
		SoundManager.PlaySFX ("Sounds/sfx/decide");
		MyPage.RootPopDown (string.Empty);
		if (donate_handler != null) 
		{
			donate_handler(value);            
		}
	}

	void OnClickAdd ()
	{
		// Add and Dec clamp at the range ends and then move the slider to match the new amount.
		if (value >= max_value) {
			return;
		}

		value++;
		SetSlider ();
	}

	void OnClickDec ()
	{
		if (value <= min_value) {
			return;
		}

		value--;
		SetSlider ();
	}

	void SetSlider ()
	{
		// Inverse of RefreshNumber: with min 1, max 11, amount 6 gives 5 / 10 = 0.5.
		slider.value = (float)(value - min_value) / (max_value - min_value);
	}

	void OnClickExit() {
		SoundManager.PlaySFX ("Sounds/sfx/cancel");
		MyPage.RootPopDown (string.Empty);
	}
}
