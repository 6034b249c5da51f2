using System.Collections.Generic;

/// <summary>
/// A pooled boxed float, passed by reference to the skill effects that add to it.
/// </summary>
public class FloatVector
{
    private static Stack<FloatVector> _pool = new Stack<FloatVector>();

    public float value;

    public static FloatVector Obtain()
    {
        FloatVector v = _pool.Count > 0 ? _pool.Pop() : new FloatVector();
        v.value = 0f;
        return v;
    }

    public void Release()
    {
        _pool.Push(this);
    }
}
