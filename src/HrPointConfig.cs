/// <summary>
/// The HR points needed for each HR level.
/// </summary>
public class HrPointConfig
{
    public int hr;
    public int point;
}
