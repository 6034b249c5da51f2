using System;
using System.Collections.Generic;

/// <summary>
/// A state that takes a troop over from its normal behaviour (see Troop.SwitchState). States are
/// pooled by type: Obtain gives a released one back, or null when none is free.
/// </summary>
public abstract class StateBase
{
    private static Dictionary<Type, Stack<StateBase>> _pool = new Dictionary<Type, Stack<StateBase>>();

    protected int _priority;
    protected bool _isOver;

    /// <summary>
    /// A state replaces the current one only with an equal or higher priority.
    /// </summary>
    public int priority
    {
        get { return _priority; }
    }

    public bool isOver
    {
        get { return _isOver; }
    }

    public static StateBase Obtain(Type type)
    {
        Stack<StateBase> stack;
        if (_pool.TryGetValue(type, out stack) && stack.Count > 0)
        {
            return stack.Pop();
        }
        return null;
    }

    /// <summary>
    /// Back to the pool without Leave.
    /// </summary>
    public void Release()
    {
        Reset();
        Stack<StateBase> stack;
        if (!_pool.TryGetValue(GetType(), out stack))
        {
            stack = new Stack<StateBase>();
            _pool[GetType()] = stack;
        }
        if (!stack.Contains(this))
        {
            stack.Push(this);
        }
    }

    /// <summary>
    /// Leaves the state, then releases it.
    /// </summary>
    public void Quit()
    {
        Leave();
        Release();
    }

    public abstract void Enter();

    public abstract void Update(float deltaTime);

    public abstract void Leave();

    protected virtual void Reset()
    {
        _priority = 0;
        _isOver = false;
    }
}
