/*
 * Shows either the apprentice task or the mentor card. The player counts as doing a task when a
 * mentor is set and finish is 0. For a task, Refresh reads the task id from the server's
 * apprentice entry and parses the config's conditions. For each condition it computes the player's
 * current value and fills one description and one progress label. The claim button is enabled only
 * when every value reaches its target, and clicking it calls MentorTask, which refreshes on
 * success.
 */
using UnityEngine;
using System.Collections.Generic;

public class MentorInfoView : TabSubviewBase {
	public Transform MasterNode;
	public Transform TaskNode;

	public UILabel task_title_txt;
	public UILabel[] task_desc_txt;
	public UILabel[] task_process_txt;
	public RewardCom rewardCom;
	public UIButton task_complete_btn;

	public UILabel mentor_level_txt;
	public UILabel mentor_title_txt;
	public UILabel mentor_point_txt;
	public UILabel mentor_info_txt;
	public UILabel lbl_self_name;
	public UISprite spr_icon;

	void Awake() {
		task_complete_btn.onClick.Clear ();
		task_complete_btn.onClick.Add (new EventDelegate (this.MentorTask));
	}

	public override void Refresh () {
		bool doingTask = Singleton<PlayerData>.Instance.mentorShip.mentorInfo != null && Singleton<PlayerData>.Instance.mentorShip.finish == 0;
		MasterNode.gameObject.SetActive (!doingTask);
		TaskNode.gameObject.SetActive (doingTask);
		if (doingTask) {
			var taskInfo = Singleton<PlayerData>.Instance.mentorShip.task ["apprentice"];
			int taskId = taskInfo ["id"];
			ApprenticeTaskConfig apprenticeTaskConfig = Grid.GetApprenticeTaskConfig (taskId);
			task_title_txt.text = string.Format ("{0}{1}", Localization.Get ("apprentice-task"), taskId);
			// cond is a JSON object mapping a condition key to its target; rows are filled in its
			// order, so both label arrays need at least one entry per condition.
			var arr = DataParser.DeserializeObject<Dictionary<string,int>>(apprenticeTaskConfig.cond);
			bool complete = true;
			int i = 0;
			foreach (var pair in arr) {
				int current = 0;
				string conditionName = pair.Value.ToString ();
				switch (pair.Key) {
				// Arena compares arena ids: the current id is the arena matching maxScore, and
				// both sides are shown by arena name.
				case "arena":
					current = Grid.GetArenaByScore (Singleton<PlayerData>.Instance.maxScore).id;
					conditionName = Localization.Get (Grid.GetArenaConfig (pair.Value).name);
					break;
				case "level":
					current = Singleton<PlayerData>.Instance.lv;
					break;
				case "herolv":
					// Takes the highest hero level among heroes up to and including the current
					// hero in heroList's order, then stops; levels 3, 7 and 5 with the current
					// hero second give 7.
					int herolv = 0;
					foreach (var pair2 in Singleton<PlayerData>.Instance.heroList) {
						herolv = Mathf.Max (pair2.Value.level, herolv);
						if (pair2.Key == Singleton<PlayerData>.Instance.currentHero) {
							break;
						}
					}
					current = herolv;
					break;
				case "glyphs":
					// Each glyph set counts its positive ids, and the fullest set gives the value.
					foreach (var pair3 in Singleton<PlayerData>.Instance.glyphsList) {
						int num = 0;
						foreach (int id in pair3) {
							if (id > 0)
								++num;
						}
						if (num > current)
							current = num;
					}
					break;
				case "heroskill":
					int heroSkillId = 0;
					foreach (var pair4 in Singleton<PlayerData>.Instance.heroList) {
						heroSkillId = Mathf.Max (pair4.Value.skillLV, heroSkillId);
						if (pair4.Key == Singleton<PlayerData>.Instance.currentHero) {
							break;
						}
					}
					current = heroSkillId;
					break;
				case "embattle":
					// Counts level entries whose rank is above zero.
					int embattle = 0;
					if (Singleton<PlayerData>.Instance.levelData != null) {
						foreach (var pair5 in Singleton<PlayerData>.Instance.levelData) {
							if (pair5.Value != null && pair5.Value.ContainsKey ("rank") && System.Convert.ToInt32(pair5.Value ["rank"]) > 0)
								++embattle;
						}
					}
					current = embattle;
					break;
				default:
					// Any other key reads a counter from the server's task entry, or 0 if it is
					// absent.
					current = taskInfo.ContainsKey (pair.Key) ? taskInfo [pair.Key] : 0;
					break;
				}
				// A single condition below its target keeps the claim button disabled.
				if (current < pair.Value)
					complete = false;
				string processTex = current.ToString ();
				if (pair.Key.Equals ("arena")) {
					processTex = Localization.Get (Grid.GetArenaConfig (current).name);
				}
				task_desc_txt [i].text = Localization.Format ("apprentice-task-" + pair.Key, conditionName);
				task_process_txt [i].text = string.Format ("{0}/{1}", processTex, conditionName);
				i++;
			}
			rewardCom.SetReward (apprenticeTaskConfig.bonus);
			task_complete_btn.isEnabled = complete;

		} else {
			lbl_self_name.text = Singleton<PlayerData>.Instance.nickname;
			spr_icon.spriteName = string.Format ("troop_{0}_circle", Singleton<PlayerData>.Instance.currentHero);
			mentor_level_txt.text = Singleton<PlayerData>.Instance.mentorShip.level.ToString ();
			mentor_title_txt.text = Localization.Get (Singleton<PlayerData>.Instance.mentorShip.title);
			mentor_point_txt.text = Singleton<PlayerData>.Instance.mentorShip.mentorPoint.ToString ();
			mentor_info_txt.text = Singleton<PlayerData>.Instance.mentorShip.mentorInfo != null?Singleton<PlayerData>.Instance.mentorShip.mentorInfo.nickname:string.Empty;
		}
	}

	private void MentorTask() {
		// On success the view is rebuilt from the updated player data; the callback returns the
		// same flag it received.
		WebSocketClient.instance.MentorTask ((bool b) => {
			if(b) {
				Refresh();
				return true;
			}
			return false;
		});
	}
}
