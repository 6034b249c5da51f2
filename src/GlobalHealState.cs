/*
 * Channels a repeated heal over one team. After the intro clip, the looping phase heals each
 * eligible troop of the chosen team list whenever a countdown runs out. SetOver switches to the
 * outro clip, and the state finishes when that clip ends. A troop gets a particle effect bound the
 * first time it is healed and is remembered, so Reset can unbind the effects from troops still
 * alive.
 */
using UnityEngine;
using System.Collections.Generic;

public class GlobalHealState : StateBase
{
	private enum State
	{
		NotInit,
		AnimIn,
		Heal,
		AnimOut,
	}

	private float interval;
	private float healValue;
	private float timer;
	private Troop selfTroop;
    private List<Troop> targetList;
	private State state;

	private List<Troop> managedAnimList = new List<Troop>();

	public GlobalHealState()
	{
	}

	private void SetState(State newState)
	{
		// Setting the current phase again does nothing, so a clip is never restarted; because Init
		// sets NotInit, Enter's switch to AnimIn always plays.
		if (state == newState)
		{
			return;
		}
		state = newState;
		if (state == State.AnimIn)
		{
			selfTroop.anim.Play("skill_in");
		}
		else if (state == State.AnimOut)
		{
			selfTroop.anim.Play("skill_out");
		}
		else if (state == State.Heal)
		{
			selfTroop.anim.Play("skill_loop");
		}
	}

	public void Init(float interval, float healValue, Troop selfTroop)
	{
		_priority = 2;
		timer = 0;
		this.interval = interval;
		this.healValue = healValue;
		this.selfTroop = selfTroop;
        this.targetList = selfTroop.isLeft ? DFE.instance.teamA : DFE.instance.teamB;
		state = State.NotInit;
	}

	public void SetOver()
	{
		SetState(State.AnimOut);
	}

	public override void Enter()
	{
		_isOver = false;
		managedAnimList.Clear();
		SetState(State.AnimIn);
	}

	public override void Update(float deltaTime)
	{
		if (state == State.AnimIn)
		{
			if (selfTroop.isAnimOver)
			{
				SetState(State.Heal);
			}
		}
		else if (state == State.AnimOut)
		{
			if (selfTroop.isAnimOver)
			{
				_isOver = true;
			}
		}
		else if (state == State.Heal)
		{
			timer -= deltaTime;
			// The timer starts at 0, so the first heal lands on the first loop update. With
			// interval 1 and 0.3 s frames the timer then runs 0.7, 0.4, 0.1, -0.2 and heals again.
			// At most one heal happens per frame.
			if (timer <= 0)
			{
				timer += interval;
				DoHeal();
			}
		}
	}

	private void DoHeal()
	{
		var id = (int)selfTroop.playerID;
        foreach (var t in targetList)
        {
			if (t.willDie || t.invincible || !t.isAlive)
				continue;
			if ((int)t.playerID != id)
			{
				continue;
			}
			t.Heal(healValue);
			if (!t.HasBind("global_heal_vfx"))
			{
				var go = GameObjectPool.Instantiate("Particles/HealParticle", t.transform, new Vector3());
				t.BindObject("global_heal_vfx", go.transform, new Vector3(0, 0, -0.0001f));
				managedAnimList.Add(t);
			}
        }
	}

	public override void Leave()
	{
		selfTroop.SetLockTime(0);
	}

	protected override void Reset()
	{
		base.Reset();
        targetList = null;
		selfTroop = null;
		foreach (var t in managedAnimList)
		{
			if (t.isAlive)
			{
				t.UnbindObject("global_heal_vfx");
			}
		}
		managedAnimList.Clear();
	}
}
