/*
 * Base for one tab panel: Refresh rebuilds its content, and OnHide is an optional hook run when
 * the owning page closes.
 */
using UnityEngine;

public abstract class TabSubviewBase:MonoBehaviour{

	public abstract void Refresh();

	public virtual void OnHide()
	{
	}
}
