/*
 * Feeds a two-part config to a ConfigManager on a bare GameObject and reads it back by dotted
 * path, checking the overrides and the fallbacks.
 */
using SimpleJSON;
using UnityEngine;
using Xunit;

// Boot applies the config as ConfigManager merges it: several parts deep-merged in order, read by dotted paths.
public class ConfigManagerTests
{
    [Fact]
    public void LaterPartsMergeIntoEarlierOnesKeyByKeyAndMissingPathsGiveTheDefaults()
    {
        ConfigManager config = new GameObject("config").AddComponent<ConfigManager>();
        // The second part wins for A.B (1 becomes 2), A.C and A.Color survive from the first, and
        // L turns from [1,2] into {Item1:9}.
        config.setConfig(JSON.Parse("[{\"A\":{\"B\":1,\"C\":\"x\",\"Color\":\"#FF0000\"},\"L\":[1,2]},{\"A\":{\"B\":2,\"D\":{\"E\":true}},\"L\":{\"Item1\":9}}]").AsArray);

        Assert.Equal(2, config.GetInt("A.B"));
        Assert.Equal("x", config.GetString("A.C"));
        Assert.True(config.GetBool("A.D.E"));
        JSONArray list = config.GetJsonArray("L");
        Assert.Equal(1, list.Count);
        Assert.Equal(9, list[0].AsInt);

        Assert.Equal(7, config.GetInt("A.Missing.Deeper", 7));
        Assert.Equal("none", config.GetString("Nowhere", "none"));
        Assert.Equal(Color.red, config.GetColor("A.Color"));
        // A.B holds a number, not a colour, so white comes back.
        Assert.Equal(Color.white, config.GetColor("A.B"));
        Assert.Equal(0, config.GetJsonArray("A.Missing").Count);
    }
}
