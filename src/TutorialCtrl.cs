/// <summary>
/// Tutorial ids that screens check by name.
/// </summary>
public static class TutorialCtrl
{
    public enum Sequence
    {
        PING = TutorialSelectServer.TUTORIALID,
    }
}
