/*
 * Fills one arena level panel from an ArenaConfig: a title with its score range, income and
 * population, victory gold, one chest per slot, and a score bar shown only when this arena is the
 * player's current one.
 */
using UnityEngine;

public class ArenaLevelCell : MonoBehaviour
{
    public UILabel arena_txt;
    public UILabel info_txt;
    public UILabel equipment_txt;
    public ArenaChest[] chests;
    public UISprite score_bar;
    public UIWidget close;

    void Awake()
    {
        UIEventListener.Get(close.gameObject).onClick = OnClickClose;
    }

    public void Initial( ArenaConfig config )
    {
        arena_txt.text = Localization.Format("arena-level", new object[] { Localization.Get(config.name) });

        info_txt.text = string.Format("{0}:{1}", Localization.Get("income-init"), config.income_init);
        info_txt.text += string.Format("  {0}:{1}", Localization.Get("income-max"), config.income_max);
        info_txt.text += string.Format("  {0}:{1}", Localization.Get("population"), config.population);

        equipment_txt.text = Localization.Format("victory-gold", new object[]{ "(g)" + config.gold});

        for (int i = 0; i < chests.Length; ++i)
        {
            // Chest slots are 1-based levels, so slot 0 is level 1 with sprite "chest1".
            int lv = i + 1;

            chests[i].Initial(lv, config.GetValueByLv(lv), config.equipment_lv);

            chests[i].icon.spriteName = string.Format("chest{0}", lv );
        }
        
        // 当前等级状态。
        ArenaConfig nextConfig = null;
        // The next arena is the first config in list order with a larger id; null means this is
        // the top arena.
        foreach (ArenaConfig c in Grid.GetArenaConfigs())
        {
            if (c.id > config.id)
            {
                nextConfig = c;
                break;
            }
        }

        int cur_arena = Grid.GetArenaByScore(Singleton<PlayerData>.Instance.score).id;

        if (config.id == cur_arena)
        {
            if (nextConfig == null)
            {
                score_bar.gameObject.SetActive(false);
            }
            else
            {
                // Progress between this arena's score and the next one's: score 1500 with
                // thresholds 1000 and 2000 fills 0.5.
                score_bar.fillAmount = (float)(Singleton<PlayerData>.Instance.score - config.score) / (float)(nextConfig.score - config.score);
                score_bar.gameObject.SetActive(true);
            }
        }
        else
        {
            score_bar.gameObject.SetActive(false);
        }

        // Arena 1 shows a closed range, such as 0-999 when the next arena starts at 1000; every
        // other arena shows an open score+ range.
        if (config.id == 1 && nextConfig != null)
        {
            arena_txt.text += string.Format("  (score){0}-{1}", config.score, nextConfig.score - 1);
        }
        else
        {
            arena_txt.text += string.Format("  (score){0}+", config.score);
        }
        
    }

    void OnClickClose(GameObject go)
    {
      SoundManager.PlaySFX("Sounds/sfx/cancel");

        // Closing hides the parent object, not just this cell.
        transform.parent.gameObject.SetActive(false);
    }


}
