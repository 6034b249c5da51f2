/*
 * Shows a troop, hero or hero chip through IconBase and keeps the shown id in crtID, which a click
 * passes to an optional callback. SetTroopID also clears any trial mark and tints the parts white
 * or gray by enabled state. SetHeroInfo picks a frame from the hero's progress. Shake, MovePos and
 * AlphaTrans each keep at most one tween at a time. A second call does nothing until that tween is
 * destroyed, either when it finishes or by StopShake.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using System;
using UnityEngine;

/// <summary>
/// 部队Icon
/// </summary>
public class TroopIcon : IconBase
{
	/// <summary>
	/// Stays -1 until a setter runs; the click callback receives this value.
	/// </summary>
	protected int crtID = -1;
	private bool isEnable = false;
	public int trialId = 0;

	private Action<GameObject, int> clickCallback = null;
	private TweenRotation rotateTween;
	private TweenPosition positionTween;
	private TweenColor alphaTween;

	public int GetTroopID() { return crtID; }

	protected override void Awake()
	{
		base.Awake();

		// The click handler is attached once per icon; clicks before SetClickCallback do nothing.
		UIEventListener.Get(gameObject).onClick += OnClickIcon;
	}

	private void OnClickIcon(GameObject go)
	{
		if (clickCallback != null)
		{
			clickCallback(go, crtID);
		}
	}

	/// <summary>
	/// Replaces any earlier callback, so only the latest one fires.
	/// </summary>
	public void SetClickCallback(Action<GameObject, int> callback)
	{
		clickCallback = callback;
	}

	public virtual void SetTroopID(int id, bool enable = true, bool circleIcon = false)
	{
		// A new troop drops any trial id, so SetTrial must be called after SetTroopID to mark one.
		trialId = 0;
		if (lbl_trial != null)
			lbl_trial.gameObject.SetActive(false);
		crtID = id;
		if (circleIcon)
		{
			SetIconInfo(id, 1, Shape.Circle);
		}
		else
		{
			SetIconInfo(id, 1, Shape.Square);
		}

		isEnable = enable;
		if (isEnable)
		{
			if (spr_icon != null)
				spr_icon.color = Color.white;
			if (spr_icon_bg != null)
				spr_icon_bg.color = Color.white;
			if (spr_icon_frame != null)
				spr_icon_frame.color = Color.white;
			if (lbl_amount != null)
				lbl_amount.color = Color.white;
		}
		else
		{
			if (spr_icon != null)
				spr_icon.color = Color.gray;
			if (spr_icon_bg != null)
				spr_icon_bg.color = Color.gray;
			if (spr_icon_frame != null)
				spr_icon_frame.color = Color.gray;
			if (lbl_amount != null)
				lbl_amount.color = Color.gray;
		}
	}

	public void SetTrial(int id)
	{
		trialId = id;
		// The trial label shows only for ids above 0.
		lbl_trial.gameObject.SetActive(trialId > 0);
	}

	public virtual void SetHeroInfo(HeroInfo info)
	{
		if (info == null)
			return;

		crtID = info.id;
		SetIconInfo(info.id, 1, Shape.Square);
		if (spr_icon_frame != null)
		{
			spr_icon_frame.gameObject.SetActive(true);
			// A maxed skill level wins over a maxed hero level, so a hero at both maxes gets
			// icon_frame_3.
			if (info.skillLV >= GlobalConfig.SKILL_LEVEL_MAX)
			{
				spr_icon_frame.spriteName = "icon_frame_3";
			}
			else if (info.level >= GlobalConfig.HERO_LEVEL_MAX)
			{
				spr_icon_frame.spriteName = "icon_frame_2";
			}
			else
			{
				spr_icon_frame.spriteName = "icon_frame_1";
			}

			// Keeps an 11:13 frame ratio; for example, a width of 110 gives a height of 130.
			spr_icon_frame.height = Mathf.RoundToInt(spr_icon_frame.width * 13f / 11f);
		}
	}

	public virtual void SetChipID(int id, bool circleIcon = false)
	{
		crtID = id;
		if (circleIcon)
		{
			SetIconInfo("herochip" + id, 1, Shape.Circle);
		}
		else
		{
			SetIconInfo("herochip" + id, 1, Shape.Square);
		}
	}

	/// <summary>
	/// 图标晃动
	/// </summary>
	public void Shake()
	{
		if (rotateTween == null)
		{
			// Swings between -5 and +5 degrees about z over 0.2 seconds in ping-pong until
			// StopShake.
			rotateTween = TweenRotation.Begin(gameObject, 0.2f, Quaternion.Euler(Vector3.zero));
			rotateTween.from = new Vector3(0, 0, -5);
			rotateTween.to = new Vector3(0, 0, 5);
			rotateTween.style = UITweener.Style.PingPong;
		}
	}

	public void StopShake()
	{
		if (rotateTween != null)
		{
			DestroyImmediate(rotateTween);
			// Resets the rotation, since destroying the tween leaves the icon at its last angle.
			transform.localRotation = Quaternion.Euler(Vector3.zero);
		}
	}

	public void MovePos(Vector3 from, Vector3 to, float time)
	{
		if (positionTween == null)
		{
			// Jumps to the start point before tweening to the target.
			gameObject.transform.localPosition = from;
			positionTween = TweenPosition.Begin(gameObject, time, to);
			positionTween.SetOnFinished(OnFinishMove);
		}
	}

	public void AlphaTrans(float from, float to, float time)
	{
		if (alphaTween == null)
		{
			var sp = GetComponent<UISprite>();
			if (sp != null)
			{
				var co_from = sp.color;
				var co_to = sp.color;
				co_from.a = from;
				co_to.a = to;
				sp.color = co_from;
				// Only alpha changes and the colour channels are kept. If this object has no
				// UISprite, nothing happens.
				alphaTween = TweenColor.Begin(gameObject, time, co_to);
				alphaTween.SetOnFinished(OnFinishAlphaTrans);
			}
		}
	}

	private void OnFinishMove()
	{
		if (positionTween != null)
		{
			// Unity's null check treats a destroyed component as null, so after this a later
			// MovePos can start a new tween; the same holds for the alpha tween.
			DestroyImmediate(positionTween);
		}
	}

	private void OnFinishAlphaTrans()
	{
		if (alphaTween != null)
		{
			DestroyImmediate(alphaTween);
		}
	}
}
