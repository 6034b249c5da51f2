/*
 * Feeds a UIWidget's on-screen rectangle into the materials of the particle renderers below this
 * object as _MinX/_MinY/_MaxX/_MaxY. The range is recomputed on enable, whenever the widget
 * reports a change, on demand, and every LateUpdate while isRangeUpdate is set.
 */
using UnityEngine;

public class WidgetClipParticle : MonoBehaviour
{
	public UIWidget widget;

	private bool _isRangeUpdate = false;

	public bool isRangeUpdate
	{
		set { _isRangeUpdate = value; }
	}

	//refresh the particle shader clip , when widget rect changed
	void OnEnable()
	{
		if (widget != null)
		{
			// Removing before adding keeps one subscription when the component is enabled
			// repeatedly.
			widget.onChange -= OnDimensionsChanged;
			widget.onChange += OnDimensionsChanged;
		}

		_refreshClipRange();
	}

	void OnDisable()
	{
		if (widget != null) {
			widget.onChange -= OnDimensionsChanged;
		}
	}

	void OnDimensionsChanged()
	{
		_refreshClipRange();
	}

	void LateUpdate()
	{
		if (_isRangeUpdate)
		{
			_refreshClipRange();
		}
	}

	public void RefreshRange()
	{
		_refreshClipRange();
	}

	//set widget bound rect to shader clip range
	void _refreshClipRange()
	{
		if (widget == null) {
			return;
		}

		Vector4 range = Vector4.zero;

		range.x = widget.transform.position.x;
		range.y = widget.transform.position.y;
		// Width is scaled by the root's local scale to get world units: a 200-wide widget under a
		// 0.5-scaled root spans 100.
		range.z = widget.width * widget.root.transform.localScale.x;
		range.w = widget.height * widget.root.transform.localScale.y;
		
		// Treats the widget position as the centre, so a widget centred at x=0 that is 100 wide
		// clips from -50 to 50.
		range.x -= range.z * 0.5f;
		range.y -= range.w * 0.5f;

		var renderers = GetComponentsInChildren<ParticleSystemRenderer>();
		foreach (var renderer in renderers) {
			if (renderer.sharedMaterial == null) {
				continue;
			}
			// sharedMaterial is written, so every renderer that uses the same material gets this
			// clip range.
			renderer.sharedMaterial.SetFloat("_MinX", range.x);
			renderer.sharedMaterial.SetFloat("_MinY", range.y);
			renderer.sharedMaterial.SetFloat("_MaxX", range.x + range.z);
			renderer.sharedMaterial.SetFloat("_MaxY", range.y + range.w);
		}
	}
}
