/// <summary>
/// One step of a wish, one row of wishconfig: the wish id, what the step measures and the amount
/// it needs. A wish's rows are its steps in order.
/// </summary>
public class WishRawConfig
{
    public int id;
    public string task;
    public int value;
}
