/*
 * Fills one leaderboard row from a player, guild, HR or raw dictionary entry. Each Init overload
 * writes the 1-based rank, name and score, then shows a country flag or guild icon or hides the
 * flag. The troop icon is shown only for HR rows. no_txt and level are null-checked in every
 * overload.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class LeaderboardResult : MonoBehaviour
{
    public UISprite no_sp;
    public UISprite no_lights;

    public UILabel no_txt;
    public UILabel playerName;
    public UISprite flag;
    public UILabel score;
    public UILabel level;
    public UILabel guild;
    public UISprite spr_score;

    public TroopIcon troopIcon;

    public void Init(RankingPlayer player, int index, bool showScoreIcon = true)
    {
        if (no_txt != null)
        {
            // index is 0-based, so index 0 shows "1.".
            no_txt.text = (index + 1) + ".";
        }
        playerName.text = player.name;
        flag.gameObject.SetActive(true);
        flag.spriteName = MyUtils.GetCountrySprite(player.country);
        flag.MakePixelPerfect();
        score.text = player.score.ToString();
        if (level != null)
        {
            level.text = string.Empty;
        }
        guild.text = player.guildName;
        if (troopIcon != null)
        {
            troopIcon.gameObject.SetActive(false);
        }
        // Passing showScoreIcon false hides the score icon for player rows.
        spr_score.gameObject.SetActive(showScoreIcon);
    }

    public void Init(RankingGuild rank, int index)
    {
        if (no_txt != null)
        {
            no_txt.text = (index + 1) + ".";
        }
        playerName.text = rank.name;
        flag.gameObject.SetActive(true);
        flag.spriteName = "icon_guild";
        flag.MakePixelPerfect();
        score.text = rank.score.ToString();
        if (level != null)
        {
            level.text = Localization.Format("lv-display", rank.level);
        }
        
        guild.text = string.Empty;
        if (troopIcon != null)
        {
            troopIcon.gameObject.SetActive(false);
        }
        spr_score.gameObject.SetActive(true);
    }

    public void Init(RankingHR hr, int index)
    {
        if (no_txt != null)
        {
            no_txt.text = (index + 1) + ".";
        }
        if (level != null)
        {
            level.text = string.Empty;
        }
        playerName.text = hr.name;
        guild.text = hr.guildName;
        flag.gameObject.SetActive(false);
        // The score column shows the HR level derived from the raw hr value. troopIcon is not
        // null-checked here, so rows used for HR must have it set.
        score.text = Localization.Format("hr-display", Grid.GetHrLevel(hr.hr));
        spr_score.gameObject.SetActive(false);
        troopIcon.gameObject.SetActive(true);
        troopIcon.SetHeroInfo(new HeroInfo(hr.hero, 30, hr.skill));
    }

    public void Init(Dictionary<string, object> dic, int index)
    {

        if (no_txt != null)
        {
            no_txt.text = (index + 1) + ".";
        }
        // The keys name, country and score must be present, since the indexer throws
        // KeyNotFoundException otherwise; line breaks are stripped from the name.
        playerName.text = Convert.ToString(dic["name"]).Replace("\n", string.Empty).Replace("\r", string.Empty);
        flag.gameObject.SetActive(true);
        flag.spriteName = MyUtils.GetCountrySprite(Convert.ToString(dic["country"]));
        flag.MakePixelPerfect();
        score.text = Convert.ToString(dic["score"]);
        if (level != null)
        {
            level.text = string.Empty;
        }
        guild.text = string.Empty;
        if (spr_score != null)
        {
            spr_score.gameObject.SetActive(true);
        }
        if (troopIcon != null)
        {
            troopIcon.gameObject.SetActive(false);
        }
    }
}
