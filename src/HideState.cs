/*
 * Makes a troop invisible. Enter sets every child tk2dSprite to fully transparent and hides the
 * halo; Leave sets the collected sprites to Color.black and shows the halo again. The state only
 * ends through SetOver.
 */
using UnityEngine;

public class HideState : StateBase
{
	private Troop target;
	private tk2dSprite[] sprites;

	public HideState()
	{
	}

	public void Init(Troop target)
	{
		this.target = target;
        _priority = 9;
	}

	public void SetOver()
	{
		_isOver = true;
	}

	public override void Enter()
	{
		_isOver = false;
		sprites = target.GetComponentsInChildren<tk2dSprite>();
		for (int i = 0; i < sprites.Length; ++i)
		{
			sprites[i].color = new Color(0, 0, 0, 0);
		}
		target.HideHalo();
	}

	public override void Update(float deltaTime)
	{
	}

	public override void Leave()
	{
		if (sprites != null)
		{
			for (int i = 0; i < sprites.Length; ++i)
			{
				sprites[i].color = UnityEngine.Color.black;
			}
		}
		target.ShowHalo();
	}

    protected override void Reset()
    {
        base.Reset();
		target = null;
    }
}
