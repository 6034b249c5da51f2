/*
 * Plays a troop's death clip and then its revive clip, timing each as frame count over clip fps.
 * When the second clip ends it calls the troop's Revive with the stored hit-point fraction.
 */
using UnityEngine;

public class ReviveState : StateBase
{
	private enum State
	{
		Die,
		Revive,
	}

	private Troop target;
	private float percent;
	private float animTime;
	private State _state;

	/// <summary>
	/// The setter plays the clip and restarts animTime only on a real change, which is why Init
	/// writes _state directly.
	/// </summary>
	private State curState
	{
		get
		{ 
			return _state;
		}
		set
		{
			if (_state != value)
			{
				_state = value;
				if (_state == State.Die)
				{
					target.anim.Play("dead");
					animTime = target.anim.CurrentClip.frames.Length / (float)target.anim.ClipFps;
				}
				else if (_state == State.Revive)
				{
					target.anim.Play("revive");
					animTime = target.anim.CurrentClip.frames.Length / (float)target.anim.ClipFps;
				}
			}
		}
	}

	public ReviveState()
	{
	}

	public void Init(Troop troop, float hpPercent = 1f)
	{
		target = troop;
		percent = hpPercent;
		_priority = 10;
		_state = State.Revive;
	}

	public override void Enter()
	{
		// Init left the sub-state on Revive, so this replays the death clip.
		_isOver = false;
		curState = State.Die;
	}

	/// <summary>
	/// Leave nulls target, so Init must run again before the state is re-entered.
	/// </summary>
	public override void Leave()
	{
		if (target != null)
		{
			target.anim.Play("idle");
			target = null;
		}
	}

	private bool isAnimOver
	{
		get
		{
			return animTime <= 0;
		}
	}

	public override void Update(float deltaTime)
	{
		animTime -= deltaTime;
		if (curState == State.Die)
		{
			if (isAnimOver)
			{
				curState = State.Revive;
			}
		}
		else if (curState == State.Revive)
		{
			if (isAnimOver)
			{
				Revive();
				_isOver = true;
			}
		}
	}

	private void Revive()
	{
		target.Revive(percent);
	}
}
