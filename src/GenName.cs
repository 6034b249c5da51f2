using UnityEngine;

/// <summary>
/// Random nicknames for the forced first naming: an adjective, "的" and a noun, e.g. "勇敢的骑士".
/// </summary>
public static class GenName
{
    static readonly string[] adjectives = {
        "勇敢", "机智", "快乐", "沉默", "狂野", "无敌", "神秘", "闪耀", "孤独", "疾风",
        "钢铁", "火焰", "冰霜", "幸运", "暴躁", "温柔", "霸气", "飞翔", "黄金", "暗影",
    };

    static readonly string[] nouns = {
        "骑士", "将军", "法师", "猎人", "船长", "剑客", "勇士", "游侠", "巨人", "狮子",
        "猛虎", "苍鹰", "战狼", "熊猫", "龙王", "刺客", "守卫", "国王", "元帅", "先锋",
    };

    public static string Gen()
    {
        return adjectives[Random.Range(0, adjectives.Length)] + "的" + nouns[Random.Range(0, nouns.Length)];
    }
}
