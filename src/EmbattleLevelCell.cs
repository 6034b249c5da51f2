/*
 * Shows one level entry. RefreshCell stores the level id and the last finished level, locks every
 * level beyond the next one, and shows either a completed label or the reward list. OnClickFight
 * repeats the lock check before setting DFE's LevelID and starting the game.
 */
using UnityEngine;
using System.Collections.Generic;

public class EmbattleLevelCell : MonoBehaviour
{
    public UIButton btn_enter;
    public UILabel lbl_name;
    public UILabel lbl_reward;
    public UISprite spr_icon;

    int levelID;
    int lastFinishedLevel;

    void Awake()
    {
        btn_enter.onClick.Clear();
        btn_enter.onClick.Add(new EventDelegate(OnClickFight));
    }

    public void RefreshCell(int levelID, List<ItemStruct> reward, int lastFinishedLevel)
    {
        this.lastFinishedLevel = lastFinishedLevel;
        // Only the level right after the last finished one is open. With 1203 finished, 1204 is
        // playable and 1205 is locked.
        var locked = levelID > lastFinishedLevel + 1;
        this.levelID = levelID;
        // Only the last two digits are shown, so 1204 displays as level 4.
        lbl_name.text = Localization.Format("game-level", levelID % 100);
        spr_icon.spriteName = locked ? "level_icon_lock" : "level_icon_unlock";
        var rewardString = string.Empty;
        if (Singleton<PlayerData>.Instance.IsLevelRewarded(levelID))
        {
            rewardString = string.Format("[8f8f8f]{0}[-]", Localization.Get("embattle-level-complete",true));
        }
        else
        {
            for (int i = 0; i < reward.Count; i++)
            {
                // Each reward is appended as "(id)num" followed by two spaces.
                rewardString = string.Format("{0}({1}){2}  ", rewardString, reward[i].id, reward[i].num);
            }
        }
        lbl_reward.text = rewardString;
        btn_enter.isEnabled = !locked;
    }

    void OnClickFight()
    {
        SoundManager.PlaySFX("Sounds/sfx/decide");
        if (levelID > lastFinishedLevel + 1) return;
        //暂时使用无尽模式的随机种子，因为若使用之前的随机种子，会有重复关卡的概率
        int sceneID = 100;
        DFE.instance.LevelID = levelID;
        // Random.Range on ints excludes 5, so the last argument is 1 to 4.
        DFE.instance.StartGame(sceneID, 4, Random.Range(1, 5));
    }
}
