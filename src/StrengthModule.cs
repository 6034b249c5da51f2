/*
 * Computes three strength scores for the current player (glyphs, equipment and hero) and animates
 * each on screen. RefreshValue reads PlayerData and game config, then gives each new total to its
 * own ValueIncrement. The difference each one returns drives ShowAddtion's coloured, fading change
 * label. Update then advances every ValueIncrement each frame and writes the rounded current
 * values into the three main labels. Awake must run before either, since it builds the
 * incrementers and finds the arrow sprites under the addition labels.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

/// <summary>
/// 战力模块
/// </summary>
public class StrengthModule : MonoBehaviour
{
    public UILabel lbl_hero;
    public UILabel lbl_equipment;
    public UILabel lbl_glyphs;

    public UILabel lbl_hero_addition;
    public UILabel lbl_equipment_addition;
    public UILabel lbl_glyphs_addition;

    /// <summary>
    /// Each eases its displayed value to a new target over CHANGE_IN_SECS and is reset when the
    /// player changes, see _last_player_id.
    /// </summary>
    private ValueIncrement hero_increment;
    private ValueIncrement equipment_increment;
    private ValueIncrement glyphs_increment;

    private UISprite spr_hero_arrow;
    private UISprite spr_equipmen_arrow;
    private UISprite spr_glyphs_arrow;

    private const float CHANGE_IN_SECS = 2f;
    private const float DISAPPEAR_TIME = 2f;
    /// <summary>
    /// Starts at -1 so the first RefreshValue always treats the player as new.
    /// </summary>
    private int _last_player_id = -1;

    private void Awake()
    {
        hero_increment = new ValueIncrement(CHANGE_IN_SECS);
        equipment_increment = new ValueIncrement(CHANGE_IN_SECS);
        glyphs_increment = new ValueIncrement(CHANGE_IN_SECS);

        spr_hero_arrow = lbl_hero_addition.GetComponentInChildren<UISprite>();
        spr_equipmen_arrow = lbl_equipment_addition.GetComponentInChildren<UISprite>();
        spr_glyphs_arrow = lbl_glyphs_addition.GetComponentInChildren<UISprite>();
    }

    public void RefreshValue()
    {
        // When the player changes, the incrementers forget their state. The next SetValue then
        // jumps straight to the new totals and reports no change, instead of animating from
        // another player's numbers.
        if (_last_player_id != Singleton<PlayerData>.Instance.id)
        {
            hero_increment.ClearInitFlag();
            equipment_increment.ClearInitFlag();
            glyphs_increment.ClearInitFlag();
            _last_player_id = Singleton<PlayerData>.Instance.id;
        }

        int new_glyphsStrength = 0;
        int new_equipmentStrength = 0;
        int new_heroStrength = 0;

        // Counts usable glyphs per glyph level. Only levels 1 to 10 have keys, and the indexing
        // below relies on info.lv falling in that range.
        Dictionary<int, int> supported_glyphs_type = new Dictionary<int, int>
        {
            {1,0},{2,0},{3,0},{4,0},{5,0},{6,0},{7,0},{8,0},{9,0},{10,0}
        };
        var supportedTroopsId = Singleton<PlayerData>.Instance.troopSelected;
        var glyphs_list = Singleton<PlayerData>.Instance.glyphsList[Singleton<PlayerData>.Instance.glyphsPage];
        for (int i = 0; i < glyphs_list.Count; i++)
        {
            int id = (int)glyphs_list[i];
            // Ids of 0 or less are skipped.
            if (id > 0)
            {
                GlyphsConfigExpand info = Grid.GetGlyphsConfig(id);
                if (info == null)
                {
                    continue;
                }

                // A glyph counts only when its troop is among the selected troops.
                if (Array.FindIndex(supportedTroopsId, (int obj) => { return obj == (int)info.troop; }) < 0)
                {
                    continue;
                }

                int lv = (int)info.lv;
                supported_glyphs_type[lv] = supported_glyphs_type[lv] + 1;
            }
        }

        // 刻印战力=Σ刻印战力系数EXP^刻印UMA等级*使用刻印数
        int level_factor = (int)Grid.GetGameConfig("glyphs_compose_factor");
        foreach (var item in supported_glyphs_type)
        {
            // Example: with a factor of 3, two level-1 glyphs and one level-3 glyph give 3^1*2 +
            // 3^3*1 = 33.
            new_glyphsStrength += (int)Mathf.Pow(level_factor, item.Key) * item.Value;
        }

        // 装备战力=Σ(装备的战力系数*装备强化系数^装备等级)
        level_factor = Grid.GetGameConfig<int>("equip_compose_factor", 3);
        var hero_info = Singleton<PlayerData>.Instance.heroList[Singleton<PlayerData>.Instance.currentHero];
        // An entry adds nothing if its item id is empty, the item is not in the package, or the
        // item has no equipment config.
        foreach (var pair in hero_info.equip)
        {
            if (string.IsNullOrEmpty(pair.Value))
            {
                continue;
            }
            var item = Singleton<PlayerData>.Instance.package.Find((ItemInfo obj) => { return obj.id.Equals(pair.Value); });
            if (item == null)
            {
                continue;
            }
            var info = Singleton<EquipmentConfig>.Instance.GetConfig(item.item);
            if (info == null)
            {
                continue;
            }

            // Example: essence 10 with a factor of 3 at item level 2 adds 10*9 = 90; the product
            // is truncated to int.
            new_equipmentStrength += (int)((int)info.essence * Mathf.Pow(level_factor, item.level));
        }

        int use_gold = 0;
        int use_chip = 0;
        // Sums the upgrade gold of every level below the hero's current one, so a level-1 hero
        // costs nothing. The skill loop does the same with chips.
        for (int i = 1; i < hero_info.level; i++)
        {
            use_gold += Grid.GetHeroUpgradeGold(i);
        }
        for (int i = 1; i < hero_info.skillLV; i++)
        {
            use_chip += Singleton<HeroSkillProperty>.Instance.GetActiveSkillLevelInfo(i).chip;
        }
        float chip_rate = Grid.GetGameConfig<float>("herochip_crystal_rate", 6);
        // 假设的金币兑换水晶的价格
        float gold_rate = 0.2f;
        // Example: 1000 gold and 10 chips at a chip rate of 6 give round(200 + 60) = 260.
        new_heroStrength = Mathf.RoundToInt(use_gold * gold_rate + use_chip * chip_rate);


        // Each SetValue returns the change from the previous target, and that change feeds the
        // matching addition label.
        float offset = hero_increment.SetValue(new_heroStrength);
        ShowAddtion(offset, lbl_hero_addition, spr_hero_arrow);
        offset = glyphs_increment.SetValue(new_glyphsStrength);
        ShowAddtion(offset, lbl_glyphs_addition, spr_glyphs_arrow);
        offset = equipment_increment.SetValue(new_equipmentStrength);
        ShowAddtion(offset, lbl_equipment_addition, spr_equipmen_arrow);

    }

    /// <summary>
    /// Makes all three change labels fully transparent. ShowAddtion restores their colour on the
    /// next nonzero change.
    /// </summary>
    public void HideAddition()
    {
        lbl_hero_addition.color = Color.clear;
        lbl_glyphs_addition.color = Color.clear;
        lbl_equipment_addition.color = Color.clear;
    }

    /// <summary>
    /// A zero change leaves the label untouched. A positive change gets a green arrow and colour, a
    /// negative one a red arrow and orange colour, and the label shows the rounded absolute value.
    /// The tween then fades that colour to zero alpha.
    /// </summary>
    private void ShowAddtion(float value, UILabel label, UISprite arrow)
    {
        if (value == 0f)
        {
            return;
        }
        label.text = Mathf.RoundToInt(Mathf.Abs(value)).ToString();
        arrow.spriteName = value > 0f ? "arrow_s_green" : "arrow_s_red";

        var tween = label.GetComponent<TweenColor>();
        Color col = value > 0f ? new Color(0.49f, 0.94f, 0.263f, 1f) : new Color(1f, 0.467f, 0.086f, 1f);
        tween.from = col;
        label.color = col;
        col.a = 0f;
        tween.to = col;
        tween.ResetToBeginning();
        tween.PlayForward();
    }

    /// <summary>
    /// Advances each incrementer by the frame time before drawing, so the labels show the eased
    /// values rounded to whole numbers.
    /// </summary>
    private void Update()
    {
        hero_increment.Update(Time.deltaTime);
        equipment_increment.Update(Time.deltaTime);
        glyphs_increment.Update(Time.deltaTime);

        lbl_hero.text = string.Format("{0}: {1}", Localization.Get("hero-strength"), Mathf.RoundToInt(hero_increment.curValue));
        lbl_glyphs.text = string.Format("{0}: {1}", Localization.Get("glyphs-strength"), Mathf.RoundToInt(glyphs_increment.curValue));
        lbl_equipment.text = string.Format("{0}: {1}", Localization.Get("equipment-strength"), Mathf.RoundToInt(equipment_increment.curValue));
    }
}

/// <summary>
/// Eases a float toward a target at a constant speed, so any change finishes in the time given to
/// the constructor.
/// </summary>
public class ValueIncrement
{
    private float speed;
    private float time;
    /// <summary>
    /// False until the first SetValue, and again after ClearInitFlag. While it is false, SetValue
    /// snaps to the value instead of easing.
    /// </summary>
    private bool isInit;
    public ValueIncrement(float useTime)
    {
        time = useTime;
        isInit = false;
    }

    public float curValue { get; private set; }
    public float targetValue { get; private set; }
    public float SetValue(float value)
    {
        float offset = 0f;
        // Speed comes from the distance still to cover. Example: current 100, new 140 and a time
        // of 2 give 20 per second.
        speed = (value - curValue) / time;

        if (isInit)
        {
            // Reports the change against the previous target, not the shown value, so a refresh
            // mid-animation still reports the full difference.
            offset = value - targetValue;
        }
        else
        {
            // The first value is shown at once and reports 0.
            curValue = value;
            isInit = true;
        }
        targetValue = value;

        return offset;
    }

    public void ClearInitFlag()
    {
        isInit = false;
    }

    public void Update(float deltaTime)
    {
        if (curValue == targetValue)
        {
            return;
        }

        float oldValue = curValue;
        curValue += speed * deltaTime;
        // Once a step reaches or passes the target, the two signed distances to it differ in sign
        // or one is zero. curValue is then set to the target instead of overshooting.
        if ((oldValue - targetValue) * (curValue - targetValue) <= 0)
        {
            curValue = targetValue;
        }

    }
}
