/*
 * Lists every halo from HaloConfig as a vertical column in a clipped scroll view and tracks which
 * halo is selected. Refresh loads the selection from the player data. The selectHaloID setter
 * notifies listeners on each change, and OnDisable sends the new choice to the server only when it
 * differs from the last confirmed one. FixedUpdate passes the panel's clip bounds to the first
 * cell's hero material, and OnEnable and OnDisable switch that material between the clipping and
 * normal additive shaders.
 */
using System;
using UnityEngine;

public class HaloTab : TabSubviewBase
{
	public UIScrollView scrollview;
	public HaloCell temp_cell;
	private ListContainer<HaloCell> container;
	MeshRenderer tempHeroRenderer = null;
	HaloCell activeCell = null;
	/// <summary>
	/// This holds the id last confirmed by the server, and it is compared with _selectID to decide
	/// whether OnDisable must send anything.
	/// </summary>
	static int _last_selectID = -1;
	static int _selectID = -1;
	public static int selectHaloID
	{
		get
		{
			return _selectID;
		}
		set
		{
			if (_selectID != value)
			{
				_selectID = value;
				Singleton<NotificationCenter>.Instance.Notify(NotificationID.HALO_INFO_CHANGED);
			}
		}
	}

	void Awake ()
	{
		container = new ListContainer<HaloCell>(temp_cell, true);
	}

	void OnEnable()
	{
		temp_cell.heroAnim.isClip = true;
		if (tempHeroRenderer != null && tempHeroRenderer.sharedMaterial.shader.name.Equals("tk2d/BlendAdditiveVertexColor"))
		{
			tempHeroRenderer.sharedMaterial.shader = Shader.Find("tk2d/BlendAdditiveVertexColorClip");
		}
	}

	void OnDisable()
	{
		temp_cell.heroAnim.isClip = false;
		if (tempHeroRenderer != null)
		{
			if (tempHeroRenderer.sharedMaterial.shader.name.Equals("tk2d/BlendAdditiveVertexColorClip"))
			{
				tempHeroRenderer.sharedMaterial.shader = Shader.Find("tk2d/BlendAdditiveVertexColor");
			}
			tempHeroRenderer = null;
		}
		activeCell = null;

		// _last_selectID changes only after the server reports success, so a failed request leaves
		// the two ids apart.
		if (_last_selectID != _selectID)
		{
			WebSocketClient.instance.SelectHalo(_selectID, delegate (bool s)
			{
				if (s)
				{
					_last_selectID = _selectID;
					return true;
				}
				return false;
			});
		}
	}

	public override void Refresh ()
	{
		MyPage.ReplaceSubview("TroopTabPage", "HaloTab");

		var info = Singleton<PlayerData>.Instance.selectHaloInfo;
		// A null selection is stored as -1 in both fields, so nothing is sent on disable unless
		// the user picks a halo.
		_last_selectID = _selectID = info == null ? -1 : info.id;
		RefreshScrollview();
	}

	private void _swap(int[] arr, int indexA, int indexB)
	{
		if (indexA >= arr.Length || indexB >= arr.Length || indexA * indexB < 0)
		{
			return;
		}
		int temp = arr[indexA];
		arr[indexA] = arr[indexB];
		arr[indexB] = temp;
	}
	/// <summary>
	/// Halo ids run from 1 to Count, and then the first and third entries trade places. For a count
	/// of 4 that gives [1,2,3,4] and then [3,2,1,4]. With fewer than three halos, _swap returns
	/// without changes. Cells are stacked 265 units apart going down, and the first cell becomes
	/// activeCell.
	/// </summary>
	private void RefreshScrollview()
	{
		tempHeroRenderer = null;
		activeCell = null;
		container.Reset();
		float height = 265;
		Vector3 position = Vector3.zero;
		
		int index_start = 1;
		int index_end = index_start + Singleton<HaloConfig>.Instance.Count;
		int[] halos = new int[Singleton<HaloConfig>.Instance.Count];
		int index = 0;
		for(int i = index_start; i < index_end; i++)
		{
			halos[index ++] = i;
		}
		_swap(halos, 0, 2);

		for (int i = 0; i < halos.Length; i++)
		{
			int key = halos[i];
			var config = Singleton<HaloConfig>.Instance.GetConfig(key);
			var cell = container.GetObject();
			container.MoveNext();
			cell.gameObject.SetActive(true);
			cell.heroAnim.isClip = true;
			cell.Refresh(config);
			if(activeCell == null) activeCell = cell;
			cell.transform.localPosition = position;
			position.y -= height;
		}

		container.UnifyRest(MyUtils.MoveAway);
		scrollview.panel.ResetAnchors();
		scrollview.panel.UpdateAnchors();
		scrollview.ResetPosition();
	}

	void FixedUpdate()
	{
		// The first cell's renderer is kept only once it has a material, so clipping starts on the
		// first fixed step after that.
		if (tempHeroRenderer == null)
		{
			MeshRenderer renderer = activeCell.heroAnim.GetComponent<MeshRenderer>();
			if (renderer.sharedMaterial != null)
			{
				tempHeroRenderer = renderer;
			}
			else
			{
				return;
			}
		}

		// The clip range is read as a centre (x, y) with half extents (z, w). Its lower-left and
		// upper-right corners are turned into the shader's _Min and _Max values, offset by the
		// panel's position relative to this tab.
		Vector4 clip = scrollview.panel.drawCallClipRange;
		Vector3 parentSVPos = scrollview.panel.transform.position - this.transform.position;
		Vector3 distToView = this.transform.TransformPoint(new Vector3(-clip.z + clip.x, -clip.w + clip.y)) - scrollview.panel.root.transform.position;
		tempHeroRenderer.sharedMaterial.SetFloat("_MinX", distToView.x + parentSVPos.x);
		tempHeroRenderer.sharedMaterial.SetFloat("_MinY", distToView.y + parentSVPos.y);
		distToView = this.transform.TransformPoint(new Vector3(clip.z + clip.x, clip.w + clip.y)) - scrollview.panel.root.transform.position;
		tempHeroRenderer.sharedMaterial.SetFloat("_MaxX", distToView.x + parentSVPos.x);
		tempHeroRenderer.sharedMaterial.SetFloat("_MaxY", distToView.y + parentSVPos.y);
	}
}
