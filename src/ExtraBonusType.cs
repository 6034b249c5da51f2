/// <summary>
/// Kinds of extra bonus on the result page, sent as an int. Each kind is followed by its video-ad
/// variant, which ResultPage reaches by adding 1.
/// </summary>
public enum ExtraBonusType
{
    Other,
    OtherVideo,
    Matching,
    MatchingVideo
}
