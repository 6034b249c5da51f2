using System.Collections.Generic;

/// <summary>
/// A window that can be shown again as it was: GetParameters gives what Reappear needs to rebuild it.
/// </summary>
public interface IReappear
{
    List<object> GetParameters();
    void Reappear(List<object> parameterList);
}
