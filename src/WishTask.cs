using System.Collections.Generic;

/// <summary>
/// A wish of wishconfig: the steps the player completes in order.
/// </summary>
public class WishTask
{
    public List<SubWishTask> subTasks = new List<SubWishTask>();
}
