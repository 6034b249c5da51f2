/*
 * Lists the player's mentor and classmates in a scroll view with pooled MentorApprenticeItem
 * objects. Refresh rewinds the pool, adds the mentor first when one is set, then adds one item per
 * classmate, hides unused items through MoveAway and repositions the grid.
 */
using UnityEngine;

public class MentorMasterView : TabSubviewBase {
	public MentorApprenticeItem mentorApprenticeItem;
	private ListContainer<MentorApprenticeItem> container;
	public UIScrollView scrollview;
	
	void Awake() {
		container = new ListContainer<MentorApprenticeItem>(mentorApprenticeItem);
	}
	
	public override void Refresh () {
		container.Reset ();
		if (Singleton<PlayerData>.Instance.mentorShip.mentorInfo != null) {
			MentorApprenticeItem obj = container.GetObject ();
			container.MoveNext ();
			obj.Init (Singleton<PlayerData>.Instance.mentorShip.mentorInfo);
		}
		if (Singleton<PlayerData>.Instance.mentorShip.classmates != null) {
			for (int i = 0; i < Singleton<PlayerData>.Instance.mentorShip.classmates.Count; ++i) {
				// The player's own entry in the classmate list is matched by id and skipped.
				if (Singleton<PlayerData>.Instance.mentorShip.classmates [i].id == Singleton<PlayerData>.Instance.id)
					continue;
				MentorApprenticeItem obj = container.GetObject ();
				container.MoveNext ();
				obj.gameObject.SetActive (true);
				obj.Init (Singleton<PlayerData>.Instance.mentorShip.classmates [i]);
			}
		}
		container.UnifyRest (MoveAway);

		scrollview.GetComponent<UIGrid> ().Reposition ();
		scrollview.ResetPosition ();
	}
	
	private void MoveAway(MonoBehaviour mo) {
		mo.gameObject.SetActive (false);
	}
}
