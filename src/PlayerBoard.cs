/*
 * Shows the local player's name, level, score, flag and bonus statuses from PlayerData, and
 * redraws on every onChange (subscribed in Awake, removed in OnDestroy). The double-exp and
 * double-gold day lines go in status_txt, and a coroutine rewrites them as the day counts change.
 * The "chatpaint" buff line goes in status2_txt, or in status_txt when that is empty.
 */
using UnityEngine;
using System.Collections;

public class PlayerBoard : MonoBehaviour
{
	public UILabel name_txt;
	public UISprite country_img;
	public UILabel lv_txt;
	public UILabel score_txt;
	public UILabel status_txt;
	public UILabel status2_txt;

	void Awake()
	{
		Singleton<PlayerData>.Instance.onChange += OnDataChange;
	}

	void OnDestroy()
	{
		Singleton<PlayerData>.Instance.onChange -= OnDataChange;
	}

	public void OnDataChange()
	{
		// Stops any earlier refresh loop so that at most one _refreshDays runs at a time.
		StopAllCoroutines();
		// The name stays blank while needRename is set.
		name_txt.text = Singleton<PlayerData>.Instance.needRename ? string.Empty : Singleton<PlayerData>.Instance.nickname;
		lv_txt.text = Localization.Format( "lv-display", Singleton<PlayerData>.Instance.lv );
		score_txt.text = Singleton<PlayerData>.Instance.score.ToString();
		country_img.spriteName = MyUtils.GetCountrySprite( Singleton<PlayerData>.Instance.country );
		country_img.MakePixelPerfect();
		string msg = string.Empty;
		if( Singleton<PlayerData>.Instance.doubleExpDays > 0 )
			msg += Localization.Format( "double-exp-days", Singleton<PlayerData>.Instance.doubleExpDays ) + "  ";
		if( Singleton<PlayerData>.Instance.doubleGoldDays > 0 )
			msg += "\n" + Localization.Format( "double-gold-days", Singleton<PlayerData>.Instance.doubleGoldDays ) + "  ";
		// Unity cannot start a coroutine on an inactive object, so the loop starts only when the
		// board is active in the hierarchy and a bonus line is shown.
		if( msg.Length > 0 && this.gameObject.activeInHierarchy )
		{  
			StartCoroutine( _refreshDays() );
		}
		status_txt.text = msg;
		msg = string.Empty;

		PlayerBuffStatus buffStatus = Singleton<PlayerData>.Instance.GetBuffer( "chatpaint" );
		if( buffStatus != null && buffStatus.expireTime > Singleton<ServerData>.Instance.Now )
		{
			var ts = buffStatus.expireTime - Singleton<ServerData>.Instance.Now;
			// Reuses the "double-exp-days" template with the remaining days rounded up (1.2 days
			// shows 2), then replaces the "(dexp)" marker with "(msg<buff id>)".
			var str = Localization.Format( "double-exp-days", Mathf.CeilToInt( (float)ts.TotalDays ) );
			str = str.Replace( "(dexp)", string.Format( "(msg{0})", buffStatus.id ) );
			msg += str;
		}

		if( status_txt.text.Contains( "\n" ) )
			msg += "\n";
		// With no bonus-day text, the buff line moves up into status_txt and status2_txt is
		// cleared.
		if( string.IsNullOrEmpty( status_txt.text ) )
		{
			status_txt.text = msg;
			status2_txt.text = string.Empty;
		}
		else
		{
			status2_txt.text = msg;
		}
	}

	IEnumerator _refreshDays()
	{
		while( Singleton<PlayerData>.Instance.doubleExpDays > 0 ||
		       Singleton<PlayerData>.Instance.doubleGoldDays > 0 )
		{
			float nextTimeGold = float.MaxValue;
			float nextTimeExp = float.MaxValue;
			if( Singleton<PlayerData>.Instance.doubleExpDays > 0 )
			{
				var ts = Singleton<PlayerData>.Instance.doubleExpTimeAt - Singleton<ServerData>.Instance.Now;
				float _t = (float)ts.TotalSeconds;
				// Seconds until the day count next drops: the time to doubleExpTimeAt minus the
				// remaining whole days after today. For 3 days with 50 hours left, that is 180000
				// - 2*86400 = 7200 seconds.
				nextTimeExp = _t - ( Singleton<PlayerData>.Instance.doubleExpDays - 1 ) * 24 * 3600;
			}
			if( Singleton<PlayerData>.Instance.doubleGoldDays > 0 )
			{
				var ts = Singleton<PlayerData>.Instance.doubleGoldTimeAt - Singleton<ServerData>.Instance.Now;
				float _t = (float)ts.TotalSeconds;
				nextTimeGold = _t - ( Singleton<PlayerData>.Instance.doubleGoldDays - 1 ) * 24 * 3600;
			}
			float nextTime = Mathf.Min( nextTimeExp, nextTimeGold );
			// Waits 0.1 seconds past the nearer boundary, then rebuilds only status_txt from the
			// current counts. The loop ends once both counts are 0.
			yield return new WaitForSeconds( nextTime + 0.1f );
			string status = string.Empty;
			if( Singleton<PlayerData>.Instance.doubleExpDays > 0 )
				status += Localization.Format( "double-exp-days", Singleton<PlayerData>.Instance.doubleExpDays ) + "  ";
			if( Singleton<PlayerData>.Instance.doubleGoldDays > 0 )
				status += "\n" + Localization.Format( "double-gold-days", Singleton<PlayerData>.Instance.doubleGoldDays ) + "  ";
			status_txt.text = status;
		}
	}
}
