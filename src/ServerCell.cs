/*
 * One entry in a server list. It shows the name, optional city and flag, ping text, and a progress
 * sprite tinted along the colors array by ping. isUsing swaps the button sprite.
 */
using UnityEngine;

public class ServerCell : MonoBehaviour
{
	public UISprite sprFlag;
	
	public UILabel  lblName;

	public UILabel  lblPing;

    public UILabel  lblSpeed;

    public UILabel  lblCity;

	public UISprite sprProgress;
	public long     ping;
	
	/// <summary>
	/// Ordered from worst to best ping; SetPing interpolates between neighbours.
	/// </summary>
	public Color[] colors = {Color.red, Color.yellow, Color.green};

    const string    BTN_INUSING_SPRITE = "btn_4_selected";
    const string    BTN_UNUSING_SPRITE = "btn_4";
	
	/// <summary>
	/// Empty after SetEmpty, so callers can tell a placeholder cell.
	/// </summary>
	private string  _id = string.Empty;
	public  string  serverId
	{
		get { return _id; }
	}

    bool            _isUsing = false;

    public void SetServerInfo(GameServerInfo info)
    {
		_id = info.id;
		lblName.text = info.tag;

        if (lblCity != null)
        {
            lblCity.text = info.city;
        }

		sprFlag.spriteName = MyUtils.GetCountrySprite(info.flag);

		sprProgress.color = Color.grey;
		lblPing.text = "...";
	}

	public void SetEmpty()
	{
		_id = string.Empty;

		lblName.text = "?????";

        if (lblCity != null)
        {
            lblCity.text = string.Empty;
        }

		sprFlag.spriteName = MyUtils.GetCountrySprite("zz");

		sprProgress.color = Color.grey;
		lblPing.text = "...";
	}

	public void SetMaintain()
	{
		lblPing.text = Localization.Get("server-maintaining");
	}

	/// <summary>
	/// A negative ping means unknown: the grey bar and "..." come back and the stored ping is kept.
	/// Otherwise the ping is clamped to 200–500 and mapped linearly to 1–0, then scaled by
	/// colors.Length - 1. With three colors, 350ms gives 1.0, which is yellow; 260ms gives 1.6,
	/// which lerps 60% from yellow to green; 200ms or less gives green; 500ms or more gives red.
	/// </summary>
	public void SetPing(long ping)
	{
        if (ping < 0)
        {
			sprProgress.color = Color.grey;
			lblPing.text = "...";
        }
        else
        {
			this.ping = ping;

			lblPing.text = string.Format("{0}ms", ping);
	
			// The ping and its text are stored even when there is no bar to tint.
			if (sprProgress == null || colors.Length == 0)
				return;

			float value = Mathf.Clamp(ping, 200, 500);

			value = 1 - (value - 200) / 300;
			value *= colors.Length - 1;

			int c0 = Mathf.FloorToInt (value);

			Color color = colors[0];

			if (c0 >= 0)
			{
				if (c0 + 1 < colors.Length)
				{
					float f = value - c0;
					color = Color.Lerp(colors[c0], colors[c0 + 1], f);
				}
				else if (c0 < colors.Length)
				{
					color = colors[c0];
				}
				else
				{
					color = colors[colors.Length - 1];
				}
			}

			// Keeps the sprite's current alpha so only the hue changes.
			color.a = sprProgress.color.a;
			sprProgress.color = color;
        }
	}

    /// <summary>
    /// Write-only; each assignment looks up the UIButton and UISprite on this same object and sets
    /// the sprite name and tint to match.
    /// </summary>
    public bool isUsing
    {
        set
        {
            _isUsing = value;

            UIButton  btn = GetComponent<UIButton>();
            UISprite spr  = GetComponent<UISprite>();
            if (_isUsing)
            {
                btn.normalSprite = BTN_INUSING_SPRITE;
                spr.spriteName   = BTN_INUSING_SPRITE;
                spr.color        = new Color(0.67f,0.67f,0.67f);
            }
            else
            {
                btn.normalSprite = BTN_UNUSING_SPRITE;
                spr.spriteName   = BTN_UNUSING_SPRITE;
                spr.color        = Color.white;
            }
        }
    }
}
