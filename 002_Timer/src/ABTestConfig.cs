using System.Collections.Generic;

/// <summary>
/// The A/B tests (abtestconfig: id is the test's name, value a JSON object of each group's share
/// in percent, e.g. {"A":50,"B":50}).
/// </summary>
public static class ABTestConfig
{
    private static Dictionary<string, Dictionary<string, int>> tests;

    public static void OnConfigUpdated(string key)
    {
        if (key == "abtestconfig")
        {
            tests = null;
        }
    }

    /// <summary>The groups of a test and their shares in table order; null for a test the table lacks.</summary>
    public static Dictionary<string, int> GetGroups(string testID)
    {
        if (tests == null)
        {
            tests = new Dictionary<string, Dictionary<string, int>>();
            foreach (GameConf row in CSV.ToClassArray<GameConf>(Singleton<ConfigManager>.Instance.GetConfig("abtestconfig")))
            {
                tests[row.id] = DataParser.DeserializeObject<Dictionary<string, int>>(row.value);
            }
        }
        Dictionary<string, int> groups;
        return tests.TryGetValue(testID, out groups) ? groups : null;
    }
}
