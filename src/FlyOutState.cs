/*
 * Knocks a troop through the air. Its height follows a free fall created from the vertical speed,
 * while its ground position moves at a constant horizontal speed along the normalized direction.
 * The state ends when the fall reports landing. The troop stays untargetable throughout, and Leave
 * releases the free fall.
 */
using UnityEngine;

public class FlyOutState : StateBase
{
	private Vector2 _direction;
	private float _speedH;

	private FreeFallCom freeFall;
	private Troop target;

	public FlyOutState()
	{
	}

	public void Init(Troop target, Vector2 direction, float speedV, float speedH)
	{
		this.target = target;
		_priority = 5;
		_speedH = speedH;
		freeFall = FreeFallCom.Create(speedV);
		_direction = direction.normalized;
	}

	public void SetOver()
	{
		_isOver = true;
	}

	public override void Enter()
	{
		_isOver = false;
		target.UntargetableIn();
		target.anim.Play("idle");
	}

	public override void Update(float deltaTime)
	{
		target.z = freeFall.Update(deltaTime);
		var distance = (Vector3)_direction * (deltaTime * _speedH);
		target.x = (target._x + distance.x);
		target.y = (target._y + distance.y);
		if (freeFall.isLand)
		{
			_isOver = true;
		}
		target.SetPosition();
	}

	public override void Leave()
	{
		target.ResetFramePos();
		target.ClearTarget();
		target.UntargetableOut();
		if (freeFall != null)
		{
			freeFall.Release();
			freeFall = null;
		}
	}

	protected override void Reset()
	{
		base.Reset();
		target = null;
	}
}
