/*
 * Slides a troop in fixed-point coordinates from its current position to a point the given
 * distance along the direction, over the given time, and then ends itself.
 */
using System;
using UnityEngine;

public class PushedState : StateBase
{
	private Vector2Int _start_pos;
	private Vector2Int _end_pos;
	private float _total_time;
	private float _timer;

	private Troop target;

	public PushedState()
	{
	}

	public void Init(Troop target, Vector2 direction, float distance, float time)
	{
		this.target = target;
		_priority = 5;

        _start_pos = new Vector2Int(target._fixedX, target._fixedY);
		int deltaDis = MyUtils.FloatToFixed(distance);
        Vector2 normal = direction.normalized;
		int endX = _start_pos.x + Mathf.CeilToInt(normal.x * deltaDis);
		int endY = _start_pos.y + Mathf.CeilToInt(normal.y * deltaDis);
		_end_pos = new Vector2Int(endX, endY);

		_timer = 0f;
		_total_time = time;
	}

	public void SetOver()
	{
		_isOver = true;
	}

	public override void Enter()
	{
		_isOver = false;
	}

	public override void Update(float deltaTime)
	{
		_timer += deltaTime;
		int x, y;
		if (_timer >= _total_time)
		{
			_isOver = true;
			x = _end_pos.x;
			y = _end_pos.y;
		}
		else
		{
			// The square root eases the motion out. With time 0.15, at 0.0375 s per is sqrt(0.25)
			// = 0.5, so half the distance is covered in the first quarter of the time. The final
			// frame snaps exactly to the end point.
			double per = _timer / _total_time;
			per = Math.Sqrt(per);
			x = Mathf.CeilToInt(Mathf.Lerp(_start_pos.x, _end_pos.x, (float)per));
			y = Mathf.CeilToInt(Mathf.Lerp(_start_pos.y, _end_pos.y, (float)per));
		}
		target.fixedX = x;
		target.fixedY = y;
		target.SetPosition();
	}

	public override void Leave()
	{
		target.ClearTarget();
	}

	protected override void Reset()
	{
		base.Reset();
		target = null;
	}
}
