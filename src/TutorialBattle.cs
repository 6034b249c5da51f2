/// <summary>
/// An offline tutorial battle, offered on the offline button (CONDITION_BATTLE): 1001 plays room
/// -10 and, once it is finished, 1002 plays room -11 with the second preset deck. A battle played
/// to its result is recorded as finished; one quit before is offered again on the next offline
/// click.
/// </summary>
public class TutorialBattle : ITutorial
{
    private readonly int id;
    private readonly int roomType;
    private bool ended;

    public TutorialBattle(int id, int roomType)
    {
        this.id = id;
        this.roomType = roomType;
    }

    public int GetTutorialID()
    {
        return id;
    }

    public bool IsTriggered(int condition)
    {
        return (condition & TutorialManager.CONDITION_BATTLE) != 0;
    }

    public void Play()
    {
        ended = false;
        DFE.instance.onGameResult += OnGameResult;
        DFE.instance.onLeaveGame += OnLeaveGame;
        SingleGameManager.instance.StartSingleGame(roomType);
    }

    void OnGameResult()
    {
        ended = true;
    }

    // The result button and the settings popup's quit both leave through DFE.LeaveGame.
    void OnLeaveGame(bool showAd)
    {
        Reset();
        Singleton<NotificationCenter>.Instance.Notify(NotificationID.TUTORIAL_FINISH, ended);
    }

    public void Reset()
    {
        DFE.instance.onGameResult -= OnGameResult;
        DFE.instance.onLeaveGame -= OnLeaveGame;
    }

    public void Skip()
    {
        ended = true;
        DFE.instance.LeaveGame();
    }

    public void Update()
    {
    }
}
