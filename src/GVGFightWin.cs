/*
 * Shows the current guild battle from GuildData.crtBattleData: a horizontal row of manor cells,
 * the defender's name, and either a countdown or a win or lose label. OnEnter draws both parts and
 * subscribes to fight-data changes, while GVG_END notifications are added in OnEnable; OnDisable
 * removes both. Update counts battleTimer down each frame and calls RefreshBaseInfo again once it
 * reaches zero, so the result label replaces the countdown.
 */
using UnityEngine;
using System.Collections.Generic;

public class GVGFightWin: MonoBehaviour, IReappear {

	public UILabel lbl_def_name;
	public UILabel lbl_time_left;
	public UILabel lbl_result;
	public UIButton btn_exit;

	/// <summary>
	/// Seconds left until the battle's end time; any value of 0 or less means no countdown runs and
	/// Update does nothing.
	/// </summary>
	float battleTimer;

	public GuildFightCell original_cell;
	ListContainer<GuildFightCell> cell_container;
	public UIWidget drag;

	void Awake() {
		cell_container = new ListContainer<GuildFightCell>(original_cell); 
		btn_exit.onClick.Add(new EventDelegate(OnClickExit));
	}
	
	void OnEnter() {
		var battleData = Singleton<GuildData>.Instance.crtBattleData;
		RefreshScrollview(battleData);
		RefreshBaseInfo(battleData);
		Singleton<GuildData>.Instance.onFightDataChanged -= _onFightDataChanged;
		Singleton<GuildData>.Instance.onFightDataChanged += _onFightDataChanged;
	}

	void OnDisable() {
		Singleton<GuildData>.Instance.onFightDataChanged -= _onFightDataChanged;
		Singleton<NotificationCenter>.Instance.RemoveListener(NotificationID.GVG_END, OnGVGEnd);
	}

	void Update() {
		if (battleTimer > 0) {
			battleTimer -= Time.deltaTime;
			RefreshTime();
			// On the frame the timer crosses zero, RefreshBaseInfo re-reads the battle and sets
			// either the win label or the lose label with a non-positive timer, unless the end
			// time has moved later.
			if (battleTimer <= 0f) {
				var battleData = Singleton<GuildData>.Instance.crtBattleData;
				RefreshBaseInfo(battleData);
			}
		}
	}

	void RefreshScrollview(GuildBattleData battleData = null) {
		if (battleData == null) {
			battleData = Singleton<GuildData>.Instance.crtBattleData;
		}

		cell_container.Reset();
		List<ManorInfo> infoList = battleData.manorList;
		for (int i = 0; i < infoList.Count; i++) {
			var info = infoList[i];
			GuildFightCell cell = cell_container.GetObject();
			cell_container.MoveNext();
			cell.Initial(info, i);
			cell.transform.localPosition = new Vector3(-381 + i * 206, cell.transform.localPosition.y, 0);
			cell.gameObject.SetActive(true);
		}
		// Width rounds up to whole units, so 3 manors give 618.
		drag.width = Mathf.CeilToInt(infoList.Count * 206f);
		cell_container.UnifyRest(MoveAway);
	}

	void RefreshBaseInfo(GuildBattleData battleData = null) {
		if (battleData == null) {
			battleData = Singleton<GuildData>.Instance.crtBattleData;
		}
		lbl_def_name.text = Localization.Format("guild-battle-target", battleData.defender.name);
		lbl_time_left.text = string.Empty;
		lbl_result.text = string.Empty;
		var isWin = battleData.IsWin();
		if (isWin) {
			battleTimer = 0f;
			lbl_result.text = Localization.Get("result-win");
		} else {
			// End time minus server time: an end 90 s after Now gives 90 and a running countdown,
			// while an end already past gives a negative value and the lose label.
			battleTimer = (float)(battleData.GetEndTime() - Singleton<ServerData>.Instance.Now).TotalSeconds;
			if (battleTimer > 0) {
				RefreshTime();
			} else {
				lbl_result.text = Localization.Get("result-lose");
			}
		}
	}

	void RefreshTime() {
		lbl_time_left.text = Localization.Get("time-left") + MyUtils.FormatTime(battleTimer);
	}

	void OnEnable() {
		Singleton<NotificationCenter>.Instance.AddListener(NotificationID.GVG_END, OnGVGEnd);
	}

	void MoveAway(MonoBehaviour behaviour) {
		behaviour.gameObject.SetActive(false);
	}

	void OnClickExit() {
		SoundManager.PlaySFX("Sounds/sfx/decide");
		MyPage.RootPopDown(string.Empty);
	}

	void OnGVGEnd(Notification no) {
		// Passing null makes each refresh read the latest crtBattleData from GuildData.
		RefreshScrollview(null);
		RefreshBaseInfo(null);
	}

	void _onFightDataChanged() {
		RefreshScrollview(null);
		RefreshBaseInfo(null);
	}

	#region IReappear 成员

	public List<object> GetParameters() {
		var paramList = new List<object>();
		return paramList;
	}

	/// <summary>
	/// GetParameters stores nothing, so there is nothing to restore.
	/// </summary>
	public void Reappear(List<object> parameterList) {
	}
	
	#endregion

}
