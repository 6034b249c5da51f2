/*
 * Drives a troop through a three-phase counter-jump onto an enemy. Init picks a landing point
 * beside the target and builds a free-fall helper from a start speed derived from the flight time.
 * Enter makes the troop invincible and untargetable. Update then runs take-off, air and landing in
 * turn: height comes from the free fall and the ground position steps toward the landing point.
 * Leave releases the free fall and nulls it, so Init must run again before re-entry.
 */
using UnityEngine;

public class FightBackState : StateBase
{
	private const float JUMP_HEIGHT = 0.6f;

	private FreeFallCom freeFall;
	private Vector3 targetPos;
	private float speed;
	private Troop selfTroop;
	private bool isRight;

	private enum SubState
	{
		JUMP_START,
		JUMP_AIR,
		JUMP_LAND,
	}
	private SubState state;

	public FightBackState()
	{
	}

	private void SetState(SubState s)
	{
		state = s;
		if (state == SubState.JUMP_START)
		{
			selfTroop.anim.Play("jump_start");
		}
		else if (state == SubState.JUMP_AIR)
		{
			selfTroop.anim.Play("jump_air_up");
		}
		else if (state == SubState.JUMP_LAND)
		{
			selfTroop.anim.Play("jump_land");
		}
	}

	public void Init(Troop target, Troop self, float speed)
	{
		selfTroop = self;
		this.speed = speed;
		// isRight is true when the troop starts left of the target, and the landing point then
		// sits 0.2 to the target's left; for example, self x 1 and target x 3 give 2.8.
		isRight = self._x < target._x;

		targetPos = GetTargetPos(target, isRight);
		var direction = new Vector2(targetPos.x - self._x, targetPos.y - self._y);
		var distance = direction.magnitude;
		// Flight time is straight-line distance over speed; for example, 2 units at speed 4 give
		// 0.5 s.
		var allTime = distance / speed;
		var startSpeed = FreeFallCom.GetStartSpeed(allTime);
		freeFall = FreeFallCom.Create(startSpeed);
	}

	private Vector3 GetTargetPos(Troop to, bool right)
	{
		var targetPos = new Vector3(to._x, to._y, 0);
		targetPos.x = right ? (targetPos.x - 0.2f) : (targetPos.x + 0.2f);
		return targetPos;
	}

	public override void Enter()
	{
		_isOver = false;
		selfTroop.InvincibleIn();
		selfTroop.UntargetableIn();
		SetState(SubState.JUMP_START);
	}

	public override void Update(float deltaTime)
	{
		if (state == SubState.JUMP_START)
		{
			if (selfTroop.isAnimOver)
			{
				SetState(SubState.JUMP_AIR);
			}
		}
		else if (state == SubState.JUMP_AIR)
		{
			selfTroop.z = freeFall.Update(deltaTime);
			if (freeFall.isLand)
			{
				// On landing the troop snaps exactly onto the landing point, whatever the
				// per-frame steps left over.
				selfTroop.x = targetPos.x;
				selfTroop.y = targetPos.y;
				SetState(SubState.JUMP_LAND);
			}
			else
			{
				var direction = targetPos;
				direction.x -= selfTroop._x;
				direction.y -= selfTroop._y;
				float dis = speed * deltaTime;
				Vector3 s = direction.normalized * dis;
				selfTroop.x = selfTroop._x + s.x;
				selfTroop.y = selfTroop._y + s.y;
			}
			selfTroop.SetPosition();
		}
		else if (state == SubState.JUMP_LAND)
		{
			if (selfTroop.isAnimOver)
			{
				selfTroop.SetLockTime(0);
				_isOver = true;
			}
		}
	}

	public override void Leave()
	{
		selfTroop.InvincibleOut();
		selfTroop.UntargetableOut();
		selfTroop.ClearTarget();
		selfTroop.ResetFramePos();
		if (freeFall != null)
		{
			freeFall.Release();
			freeFall = null;
		}
	}

	protected override void Reset()
	{
		base.Reset();
		selfTroop = null;
	}
}
