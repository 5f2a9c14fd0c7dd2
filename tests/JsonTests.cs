/*
 * Parses a small object with a nested array and checks the counts and values; a number is read
 * through Value as its text, so 3 comes back as "3".
 */
using SimpleJSON;
using Xunit;

public class JsonTests
{
    [Fact]
    public void ParseReadsAnObjectHoldingAnArray()
    {
        JSONNode root = JSON.Parse("{\"name\":\"hero\",\"items\":[3,\"sword\",{\"hp\":12}]}");

        Assert.Equal(2, root.Count);
        Assert.Equal("hero", root["name"].Value);
        JSONNode items = root["items"];
        Assert.Equal(3, items.Count);
        Assert.Equal("3", items[0].Value);
        Assert.Equal("sword", items[1].Value);
        Assert.Equal("12", items[2]["hp"].Value);
    }
}
