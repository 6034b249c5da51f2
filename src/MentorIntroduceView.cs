/*
 * Tab subview whose Refresh override does nothing.
 */
using UnityEngine;

public class MentorIntroduceView : TabSubviewBase {
	public override void Refresh () {
	}
}
