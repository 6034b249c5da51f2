/// <summary>
/// One shared instance of a plain class, made on first use.
/// </summary>
public class Singleton<T> where T : class
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null) _instance = (T)System.Activator.CreateInstance(typeof(T), true);
            return _instance;
        }
    }

    public static T instance
    {
        get { return Instance; }
    }
}
