/*
 * Bundles one stage of an attack: an optional path, damage checker and logic, plus a sprite and
 * callbacks. Begin starts them in that order. Update runs all three each frame and ends the step
 * when any of them reports true. End and Release finish them and return the pooled parts.
 */
using System.Collections.Generic;
using System;
public class AttackStep : IPoolable
{
    private static Stack<AttackStep> _pool = new Stack<AttackStep>();

    public AttackPath path;                                 // animation
    public DamageChecker checker;                   // damage range
    public AttackLogicBase logic;                       // logic
    public string wss;                                      // sprite frame
    public string animLib;                              // sprite animation
    public Action<Troop, object> handler;           // special effect handler
    public object handlerParam;                         // special effect handler param
    /// <summary>
    /// The start and finish callbacks run once and are cleared after firing, so a step reused from
    /// the pool needs them set again.
    /// </summary>
    public Action<Attack> onStartStep;
    public Action<Attack> onFinishStep;

    public AttackStep()
    { }

    private void _initValue(string wss, string animLib = "VFX")
    {
        this.wss = wss;
        this.animLib = animLib;
    }

    public void Begin(Attack agent)
    {
        if (checker != null)
        {
            checker.Begin();
        }
        if (path != null)
        {
            path.Begin(agent);
        }
        if (logic != null)
        {
            logic.Begin(agent);
        }

        agent.SetSpecialEffectHandler(handler, handlerParam);
        if (!string.IsNullOrEmpty(wss))
        {
            // The library loads through a callback, and the sprite is played and alpha set to 1
            // only after it arrives; with no sprite, the agent is hidden at alpha 0.
            AnimationLibrary.LoadAnimationLibrary(animLib, (lib) =>
            {
                agent.anim.Library = lib;
                agent.anim.PlayFrom(wss, 0.001f);
                agent.alpha = 1;
            });
        }
        else
        {
            agent.alpha = 0;
        }
        if (onStartStep != null)
        {
            onStartStep(agent);
            onStartStep = null;
        }
    }

    public bool Update(Attack agent, List<Troop> damagedList, float deltaTime)
    {
        bool endFlag = false;

        if (checker != null)
        {
            // Each part's Update is called before the OR, so all three still run in the frame in
            // which one of them finishes.
            var hit = checker.Update(agent, damagedList, deltaTime);
            endFlag = endFlag || hit;
        }

        if (path != null)
        {
            var stop = path.Update(agent, deltaTime);
            endFlag = endFlag || stop;
        }

        if (logic != null)
        {
            var stop = logic.Update(agent, deltaTime);
            endFlag = endFlag || stop;
        }

        return endFlag;
    }

    public void End(Attack agent, List<Troop> damagedList)
    {
        if (checker != null)
        {
            checker.End(agent, damagedList);
        }

        if (logic != null)
        {
            logic.End(agent);
        }

        if (onFinishStep != null)
        {
            onFinishStep(agent);
            onFinishStep = null;
        }
    }

    public static AttackStep Obtain(string wss, string animLib = "VFX")
    {
        AttackStep token = null;
        if (_pool.Count == 0)
        {
            token = new AttackStep();
        }
        else
        {
            token = _pool.Pop();
        }
        // _initValue resets wss and animLib; Release clears the other members.
        token._initValue(wss, animLib);
        return token;
    }

    public void Release()
    {
        Release(null);
    }

    public void Release(Attack agent)
    {
        if (path != null)
        {
            path.Release();
            path = null;
        }
        if (checker != null)
        {
            checker.Release();
            checker = null;
        }
        if (logic != null)
        {
            // Logic gets End again here, with agent null when the parameterless Release is used;
            // AttackInRow.End does nothing the second time because vfx is already null.
            logic.End(agent);
            logic = null;
        }
        onFinishStep = null;
        onStartStep = null;
        handler = null;
        handlerParam = null;
        wss = null;
        _pool.Push(this);
    }
}
