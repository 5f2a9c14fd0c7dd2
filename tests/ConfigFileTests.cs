/*
 * Exercises ConfigFile by writing temporary XML and binary .par files, loading them by a path
 * without extension, and reading typed properties through dotted paths. The XML fixtures nest
 * childNode elements whose nodeProperty children hold typed entries, and one chain of [inherit]
 * entries links nodes. Reads are checked against a stack of current paths, under the culture used
 * while loading, with conversions between types and with missing properties. SimplePoolSetting is
 * checked pulling its three values from Root.SimplePool.
 */
using System.Globalization;
using System.IO;
using System.Text;
using Common;
using UnityEngine;
using Xunit;

public class ConfigFileTests
{
    static string WriteXml(string xml)
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        File.WriteAllText(path + ".xml", xml);
        // The file gets a .xml suffix but the bare path is returned, because Load is given a path
        // without extension and picks the file from it.
        return path;
    }

    /// <summary>
    /// Nested childNode elements give the dotted paths A and A.B, each with its own int x, so a
    /// read of x shows which path is current.
    /// </summary>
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
        // PushPath takes the full dotted path, not one relative to the top entry, so A.B is pushed
        // as written rather than as A.A.B.
        cf.PushPath("A.B");
        Assert.Equal("A.B", cf.currentPath);
        Assert.Equal(2, cf.GetInt("x"));

        cf.PopPath();
        Assert.Equal("A", cf.currentPath);
        Assert.Equal(1, cf.GetInt("x"));

        // SetCurrentPath overwrites the top entry instead of pushing. The stack goes from A to
        // A.B, so the next PopPath leaves the path empty.
        cf.SetCurrentPath("A.B");
        Assert.Equal(2, cf.GetInt("x"));
        cf.PopPath();
        Assert.Equal(string.Empty, cf.currentPath);
    }

    /// <summary>
    /// Covers each supported type name and vectors stored in v0 to v3 attributes. It also has a
    /// nested Level whose lives shadows Game's, and an [inherit] chain from Elite to Unit to Base.
    /// </summary>
    const string Typed =
        "<root>" +
        "<node nodeType=\"childNode\" name=\"Game\">" +
        "  <props nodeType=\"nodeProperty\">" +
        "    <p name=\"lives\" type=\"int\" value=\"3\"/>" +
        "    <p name=\"title\" type=\"string\" value=\"Hero\"/>" +
        "    <p name=\"speed\" type=\"float\" value=\"1.5\"/>" +
        "    <p name=\"sound\" type=\"bool\" value=\"True\"/>" +
        "    <p name=\"seed\" type=\"unsigned int\" value=\"4000000000\"/>" +
        "    <p name=\"p2\" type=\"vector2\" v0=\"1\" v1=\"2\"/>" +
        "    <p name=\"p3\" type=\"vector3\" v0=\"1\" v1=\"2\" v2=\"3\"/>" +
        "    <p name=\"p4\" type=\"vector4\" v0=\"1\" v1=\"2\" v2=\"3\" v3=\"4\"/>" +
        "  </props>" +
        "  <node nodeType=\"childNode\" name=\"Level\">" +
        "    <props nodeType=\"nodeProperty\"><p name=\"lives\" type=\"int\" value=\"5\"/></props>" +
        "  </node>" +
        "</node>" +
        "<node nodeType=\"childNode\" name=\"Base\">" +
        "  <props nodeType=\"nodeProperty\"><p name=\"armor\" type=\"int\" value=\"7\"/></props>" +
        "</node>" +
        "<node nodeType=\"childNode\" name=\"Unit\">" +
        "  <props nodeType=\"nodeProperty\">" +
        "    <p name=\"[inherit]\" type=\"string\" value=\"Base\"/>" +
        "    <p name=\"kind\" type=\"string\" value=\"orc\"/>" +
        "  </props>" +
        "</node>" +
        "<node nodeType=\"childNode\" name=\"Elite\">" +
        "  <props nodeType=\"nodeProperty\">" +
        "    <p name=\"[inherit]\" type=\"string\" value=\"Unit\"/>" +
        "    <p name=\"kind\" type=\"string\" value=\"elite\"/>" +
        "  </props>" +
        "</node>" +
        "</root>";

    [Fact]
    public void LoadFindsTheXmlFileAndReadsEachType()
    {
        ConfigFile cf = new ConfigFile();
        CultureInfo culture = CultureInfo.CurrentCulture;
        // In de-DE the decimal separator is a comma, so loading under it checks that 1.5 is still
        // parsed as one and a half.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.True(cf.Load(WriteXml(Typed)));
        }
        finally
        {
            // CurrentCulture belongs to the thread, so it is restored before any assertion can
            // fail.
            CultureInfo.CurrentCulture = culture;
        }

        Assert.Equal(3, cf.GetInt("Game.lives"));
        Assert.Equal(5, cf.GetInt("Game.Level.lives"));
        Assert.Equal("Hero", cf.GetString("Game.title"));
        Assert.Equal(1.5f, cf.GetFloat("Game.speed"));
        Assert.True(cf.GetBool("Game.sound"));
        // 4000000000 is above int's maximum of 2147483647, so it fits only when read as unsigned.
        Assert.Equal(4000000000u, cf.GetUInt("Game.seed"));
        Assert.Equal(new Vector2(1f, 2f), cf.GetVector2("Game.p2"));
        Assert.Equal(new Vector3 { x = 1f, y = 2f, z = 3f }, cf.GetVector3("Game.p3"));
        Assert.Equal(new Vector4 { x = 1f, y = 2f, z = 3f, w = 4f }, cf.GetVector4("Game.p4"));
    }

    [Fact]
    public void InheritanceConversionsAndMissingProperties()
    {
        ConfigFile cf = new ConfigFile();
        Assert.True(cf.Load(WriteXml(Typed)));

        Assert.Equal("elite", cf.GetString("Elite.kind"));
        // Elite's own kind shadows the one it inherits from Unit.
        Assert.Equal("orc", cf.GetString("Unit.kind"));
        cf.PushPath("Elite");
        // Elite -> Unit -> Base.
        Assert.Equal(7, cf.GetInt("armor"));
        // A name missing along the whole inheritance chain still gives 0.
        Assert.Equal(0, cf.GetInt("mana"));
        cf.PopPath();

        Assert.True(cf.GetBool("Game.lives"));
        // Get converts across types: int 3 reads as true, and float 1.5 reads as 1, with the
        // fraction dropped rather than rounded.
        Assert.Equal(1, cf.GetInt("Game.speed"));
        // An int read as a string gives an empty string rather than a converted value.
        Assert.Equal(string.Empty, cf.GetString("Game.lives"));
        Assert.True(cf.TryGet_Float("Game.speed", out float speed));
        Assert.Equal(1.5f, speed);
        // The TryGet forms do not convert, so a float read as an int fails and leaves 0.
        Assert.False(cf.TryGet_Int("Game.speed", out int asInt));
        Assert.Equal(0, asInt);
        Assert.False(cf.TryGet_Bool("Game.lives", out bool asBool));
        // A path that continues below a property finds nothing and leaves the string empty.
        Assert.False(cf.TryGet_String("Game.title.x", out string deep));
        Assert.Equal(string.Empty, deep);

        Assert.Equal(0, cf.GetInt("Game.none"));
        // With the path stack empty, lives is looked up at the root, where no such property
        // exists.
        Assert.Equal(0, cf.GetInt("lives"));
        Assert.Equal(string.Empty, cf.GetString("Nowhere.title"));
        Assert.Equal(Vector2.zero, cf.GetVector2("Game.none"));
        Assert.False(cf.GetBool("Game.none"));
    }

    static void WriteName(BinaryWriter w, string name)
    {
        // The length is a 4-byte int followed by raw ASCII bytes, not BinaryWriter's own string
        // format with its 7-bit encoded length.
        w.Write(name.Length);
        w.Write(Encoding.ASCII.GetBytes(name));
    }

    static void WriteProp(BinaryWriter w, string name, int type)
    {
        WriteName(w, name);
        w.Write(type);
    }

    [Fact]
    public void LoadReadsABinaryParFile()
    {
        string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        using (BinaryWriter w = new BinaryWriter(File.Create(path + ".par")))
        {
            WriteName(w, "A");
            // After the name come the child count and then the property count. A has 1 child and 8
            // properties, and its child B follows once A's properties end.
            w.Write(1);
            w.Write(8);
            WriteProp(w, "i", 1); w.Write(7);
            // é takes two bytes in UTF-8, so the short length prefix is 6 for the 5 characters.
            byte[] text = Encoding.UTF8.GetBytes("h\u00e9llo");
            WriteProp(w, "s", 2); w.Write((short)text.Length); w.Write(text);
            // Floats and vector parts are written as 8-byte doubles.
            WriteProp(w, "f", 3); w.Write(2.5);
            WriteProp(w, "b", 4); w.Write((byte)1);
            // 4000000000 does not fit an int, so its 32-bit pattern is written and then read back
            // as unsigned.
            WriteProp(w, "u", 5); w.Write(unchecked((int)4000000000u));
            WriteProp(w, "v2", 6); w.Write(1.0); w.Write(2.0);
            WriteProp(w, "v3", 7); w.Write(1.0); w.Write(2.0); w.Write(3.0);
            WriteProp(w, "v4", 8); w.Write(1.0); w.Write(2.0); w.Write(3.0); w.Write(4.0);

            WriteName(w, "B");
            w.Write(0);
            w.Write(1);
            WriteProp(w, "i", 1); w.Write(8);

            // C follows B's data and is read as a second top-level node, so its property sits at
            // C.i rather than under A.
            WriteName(w, "C");
            w.Write(0);
            w.Write(1);
            WriteProp(w, "i", 1); w.Write(9);
        }

        ConfigFile cf = new ConfigFile();
        // With neither a .xml nor a .par file at this path, Load returns false.
        Assert.False(cf.Load(path + "-missing"));
        // File.OpenRead keeps the .par open with read sharing only, so Load succeeds only if it
        // opens the file for reading alone.
        using (File.OpenRead(path + ".par"))
        {
            Assert.True(cf.Load(path));
        }

        Assert.Equal(7, cf.GetInt("A.i"));
        Assert.Equal("h\u00e9llo", cf.GetString("A.s"));
        Assert.Equal(2.5f, cf.GetFloat("A.f"));
        Assert.True(cf.GetBool("A.b"));
        Assert.Equal(4000000000u, cf.GetUInt("A.u"));
        Assert.Equal(new Vector2(1f, 2f), cf.GetVector2("A.v2"));
        Assert.Equal(new Vector3 { x = 1f, y = 2f, z = 3f }, cf.GetVector3("A.v3"));
        Assert.Equal(new Vector4 { x = 1f, y = 2f, z = 3f, w = 4f }, cf.GetVector4("A.v4"));
        Assert.Equal(8, cf.GetInt("A.B.i"));
        Assert.Equal(9, cf.GetInt("C.i"));
        Assert.Equal(1, cf.GetChildCount("A.i"));
    }

    [Fact]
    public void SimplePoolSettingReadsRootSimplePool()
    {
        ConfigFile cf = new ConfigFile();
        Assert.True(cf.Load(WriteXml(
            "<root><node nodeType=\"childNode\" name=\"Root\">" +
            "<node nodeType=\"childNode\" name=\"SimplePool\"><props nodeType=\"nodeProperty\">" +
            "<p name=\"DequeuePeriod\" type=\"float\" value=\"12.5\"/>" +
            "<p name=\"DequeuePercent\" type=\"float\" value=\"0.25\"/>" +
            "<p name=\"PoolMinCount\" type=\"int\" value=\"4\"/>" +
            "</props></node></node></root>")));

        float period = SimplePoolSetting.dequeuePeriod;
        float percent = SimplePoolSetting.dequeuePercent;
        int minCount = SimplePoolSetting.poolMinCount;
        try
        {
            SimplePoolSetting.Setting(cf);
            Assert.Equal(12.5f, SimplePoolSetting.dequeuePeriod);
            Assert.Equal(0.25f, SimplePoolSetting.dequeuePercent);
            Assert.Equal(4, SimplePoolSetting.poolMinCount);
            // Setting leaves the path stack as it found it.
            Assert.Equal(string.Empty, cf.currentPath);

            SimplePoolSetting.Setting((ConfigFile)null);
            // A null ConfigFile leaves the values as they were.
            Assert.Equal(4, SimplePoolSetting.poolMinCount);
        }
        finally
        {
            // The static values are restored through the overload that takes them directly, so
            // later tests see the originals.
            SimplePoolSetting.Setting(period, percent, minCount);
        }
    }
}
