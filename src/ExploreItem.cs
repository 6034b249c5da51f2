/*
 * One explore entry: Initial supplies its config, and a click asks the server to run it with the
 * player's current hero.
 */
using UnityEngine;

public class ExploreItem : MonoBehaviour
{
	private ExploreConfig config;

	public UIButton explore_btn;

    public void Awake()
    {
    }

    void Start()
    {
        // Cleared first so that only this handler is attached.
        explore_btn.onClick.Clear();
        explore_btn.onClick.Add(new EventDelegate(OnClickExplore));
    }

    void Update()
    {
    }

    public void Initial(ExploreConfig config)
    {
        this.config = config;
    }

    public void OnClickExplore()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        WebSocketClient.instance.Explore(config.id, Singleton<PlayerData>.Instance.currentHero, delegate(bool b)
        {
            if (b)
            {
                return true;
            }
            return false;
        });
    }
}
