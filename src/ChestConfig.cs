/// <summary>A chest kind, by chest level: its name and the hours it takes to unlock.</summary>
public class ChestConfig
{
    public int id;
    public string name;
    public float time;
}
