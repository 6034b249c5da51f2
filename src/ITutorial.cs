/// <summary>
/// A tutorial that TutorialManager plays when IsTriggered holds for a check's condition. It ends by
/// notifying TUTORIAL_FINISH with whether it is to be recorded as finished.
/// </summary>
public interface ITutorial
{
    int GetTutorialID();
    bool IsTriggered(int condition);
    void Play();
    void Reset();
    void Skip();
    void Update();
}
