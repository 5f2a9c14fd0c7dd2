using System.IO;
using Common;
using Xunit;

public class ConfigFileTests
{
    static string WriteXml(string xml)
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        File.WriteAllText(path + ".xml", xml);
        return path;
    }

    const string Sections =
        "<root>" +
        "<node nodeType=\"childNode\" name=\"A\">" +
        "  <props nodeType=\"nodeProperty\"><p name=\"x\" type=\"int\" value=\"1\"/></props>" +
        "  <node nodeType=\"childNode\" name=\"B\">" +
        "    <props nodeType=\"nodeProperty\"><p name=\"x\" type=\"int\" value=\"2\"/></props>" +
        "  </node>" +
        "</node>" +
        "</root>";

    [Fact]
    public void PathStackKeepsTheLastPushedPathCurrent()
    {
        ConfigFile cf = new ConfigFile();
        Assert.True(cf.Load(WriteXml(Sections)));

        cf.PushPath("A");
        cf.PushPath("A.B");
        Assert.Equal("A.B", cf.currentPath);
        Assert.Equal(2, cf.GetInt("x"));

        cf.PopPath();
        Assert.Equal("A", cf.currentPath);
        Assert.Equal(1, cf.GetInt("x"));

        cf.SetCurrentPath("A.B");
        Assert.Equal(2, cf.GetInt("x"));
        cf.PopPath();
        Assert.Equal(string.Empty, cf.currentPath);
    }
}
