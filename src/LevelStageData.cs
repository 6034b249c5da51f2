using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>An embattle stage: the player level that opens it and how many levels it has.</summary>
public class LevelStageData
{
    public int id;
    public ObscuredInt lv_lock;
    public ObscuredInt num;
}
