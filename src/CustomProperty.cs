using UnityEngine;

/// <summary>
/// Layout values tuned per hero in the scene: where each hero stands in the lobby. Made on first
/// use when the scene has none.
/// </summary>
public class CustomProperty : MonoBehaviour
{
    [System.Serializable]
    public class HeroPos
    {
        public int heroID;
        public Vector2 pos;
    }

    static CustomProperty _instance;

    public static CustomProperty instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindObjectOfType<CustomProperty>();
                if (_instance == null)
                    _instance = new GameObject("CustomProperty").AddComponent<CustomProperty>();
            }
            return _instance;
        }
    }

    public Vector2 defaultLobbyHeroPos = new Vector2(0f, -40f);
    public HeroPos[] lobbyHeroPos = new HeroPos[0];

    /// <summary>
    /// The hero's own lobby position, or the default one for a hero not listed.
    /// </summary>
    public Vector2 GetLobbyHeroPos(int heroID)
    {
        foreach (HeroPos hp in lobbyHeroPos)
        {
            if (hp.heroID == heroID)
                return hp.pos;
        }
        return defaultLobbyHeroPos;
    }
}
