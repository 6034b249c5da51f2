/*
 * Tab subview that refreshes by calling Refresh on the assigned selfWin.
 */
using UnityEngine;

public class MentorRootTab : TabSubviewBase {
	public MentorRootWin selfWin;
	public override void Refresh () {
		selfWin.Refresh ();
	}
}
