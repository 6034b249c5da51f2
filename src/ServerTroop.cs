using System.Collections.Generic;

/// <summary>
/// A troop as a room update packs it in one uint: bits 0-15 its unique id in the game, bits 16-27
/// its entity id, bits 28-29 the seat of its player. Manual mode adds where it was placed, in
/// thousandths (MyUtils.FixedToFloat). Pooled: get one with Obtain, give it back with Release.
/// </summary>
public class ServerTroop : IPoolable
{
    private static Stack<ServerTroop> _pool = new Stack<ServerTroop>();

    public int uid;
    public int troopId;
    public int seat;
    public bool manual;
    public float x;
    public float y;

    public static ServerTroop Obtain()
    {
        return _pool.Count > 0 ? _pool.Pop() : new ServerTroop();
    }

    public void Init(uint data)
    {
        uid = (int)(data & 0xFFFF);
        troopId = (int)((data >> 16) & 0xFFF);
        seat = (int)((data >> 28) & 0x3);
        manual = false;
        x = y = 0f;
    }

    public void InitManual(uint data, uint posX, uint posY)
    {
        Init(data);
        manual = true;
        x = MyUtils.FixedToFloat((int)posX);
        y = MyUtils.FixedToFloat((int)posY);
    }

    public void Release()
    {
        _pool.Push(this);
    }
}
