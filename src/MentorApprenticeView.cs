/*
 * Lists the player's apprentices in a scroll view with pooled MentorApprenticeItem objects.
 * Refresh rewinds the pool, fills one item per apprentice in order, hides leftover items through
 * MoveAway, then repositions the grid and resets the scroll position.
 */
using UnityEngine;

public class MentorApprenticeView : TabSubviewBase {
	public MentorApprenticeItem mentorApprenticeItem;
	private ListContainer<MentorApprenticeItem> container;
	public UIScrollView scrollview;

	void Awake() {
		container = new ListContainer<MentorApprenticeItem>(mentorApprenticeItem);
	}

	public override void Refresh () {
		container.Reset ();
		for (int i = 0; i < Singleton<PlayerData>.Instance.mentorShip.apprentices.Count; ++i) {
			MentorApprenticeItem obj = container.GetObject ();
			container.MoveNext ();
			obj.gameObject.SetActive (true);
			obj.Init (Singleton<PlayerData>.Instance.mentorShip.apprentices [i]);
		}
		container.UnifyRest (MoveAway);
		scrollview.GetComponent<UIGrid> ().Reposition ();
		scrollview.ResetPosition ();
	}

	private void MoveAway(MonoBehaviour mo) {
		mo.gameObject.SetActive (false);
	}
}
