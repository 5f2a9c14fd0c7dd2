/*
 * Exercises a value table addressed both by name and by integer slot, with typed getters, an Add
 * that refuses existing names, removal, a deep-copying copy constructor and a text dump. The slot
 * count grows to the highest index set plus one and does not shrink on removal. Unset and removed
 * slots read as absent.
 */
using Common;
using UnityEngine;
using Xunit;

public class DataTableTests
{
    [Fact]
    public void SettingOneRemovedSlotLeavesTheOthersAbsent()
    {
        // Slots 1 and 2 are both removed, so that setting slot 1 again can be shown not to bring
        // back slot 2.
        DataTable table = new DataTable();
        table.Set(0, 1);
        table.Set(1, 2);
        table.Set(2, 3);
        table.Remove(1);
        table.Remove(2);

        table.Set(1, 5);
        Assert.Equal(5, table.GetInteger(1));
        Assert.False(table.Contains(2));
        // An absent slot reads as 0 through GetInteger.
        Assert.Equal(0, table.GetInteger(2));
    }

    [Fact]
    public void ValuesByNameAndIndexReadBack()
    {
        DataTable table = new DataTable();
        table.Set("hp", 10);
        table.Set("name", "bob");
        table.Set(0, 2.5);
        Assert.True(table.Set(2, new Vector2(1f, 2f)));
        // A negative index is refused and stores nothing.
        Assert.False(table.Set(-1, 1));

        Assert.Equal(10, table.Get<int>("hp"));
        Assert.Equal("bob", table.GetString("name"));
        Assert.True(table.TryGet("name", out string name));
        Assert.Equal("bob", name);
        Assert.False(table.TryGet("missing", out int missing));
        Assert.Equal(0, missing);
        Assert.Equal(2.5, table.Get<double>(0));
        Assert.True(table.TryGet(2, out Vector2 v));
        Assert.Equal(new Vector2(1f, 2f), v);
        // Slot 1 lies between two set slots but was never set, so TryGet fails; the count of 3
        // comes from slot 2.
        Assert.False(table.TryGet(1, out int padding));
        Assert.Equal(3, table.GetArrayCount());

        Assert.True(table.Contains("hp"));
        Assert.True(table.Contains("hp", DataTable.DataType.Integer));
        // Contains with a type matches only the type the value was stored as: 10 was stored as an
        // Integer, not a Double.
        Assert.False(table.Contains("hp", DataTable.DataType.Double));
        Assert.True(table.Contains(0, DataTable.DataType.Double));
        Assert.False(table.Contains(1));

        // Add refuses the existing name and leaves 10 in place, but it stores a value under a new
        // name.
        Assert.False(table.Add("hp", 99));
        Assert.Equal(10, table.GetInteger("hp"));
        Assert.True(table.Add("mp", 5));
        Assert.Equal(5, table.GetInteger("mp"));

        Assert.True(table.Remove("hp"));
        Assert.False(table.Contains("hp"));
        Assert.False(table.Remove("hp"));
        Assert.True(table.Remove(0));
        Assert.False(table.Contains(0));
        Assert.Equal(3, table.GetArrayCount());
    }

    [Fact]
    public void CopyConstructorCopiesNestedTablesDeeply()
    {
        DataTable inner = new DataTable();
        inner.Set("x", 1);
        DataTable source = new DataTable();
        source.Set("inner", inner);
        source.Set("pos", new Vector2(3f, 4f));
        // 5000000000 is beyond the int range, so the copy must keep it as a long.
        source.Set("big", 5000000000L);
        source.Set(1, inner);

        // The copy is changed below through both nested references and the vector, and the source
        // is expected to stay as it was.
        DataTable copy = new DataTable(source);
        Assert.Equal(new Vector2(3f, 4f), copy.Get<Vector2>("pos"));
        copy.GetTable("inner").Set("x", 2);
        copy.GetTable(1).Set("x", 3);
        copy.Set("pos", new Vector2(0f, 0f));

        Assert.Equal(1, inner.GetInteger("x"));
        Assert.Equal(2, copy.GetTable("inner").GetInteger("x"));
        Assert.Equal(3, copy.GetTable(1).GetInteger("x"));
        // inner was stored twice in source, but the copy gives each entry a table of its own.
        Assert.NotSame(copy.GetTable("inner"), copy.GetTable(1));
        Assert.Equal(new Vector2(3f, 4f), source.Get<Vector2>("pos"));
        Assert.Equal(5000000000L, copy.Get<long>("big"));
        // Slot 0 was never set in source; the copy's count of 2 follows from slot 1.
        Assert.False(copy.Contains(0));
        Assert.Equal(2, copy.GetArrayCount());
    }

    [Fact]
    public void ToStringListsNamedThenNumberedEntries()
    {
        DataTable inner = new DataTable();
        inner.Set("x", 1);
        DataTable table = new DataTable();
        table.Set("hp", 10);
        table.Set("inner", inner);
        table.Set("pos", new Vector2(1f, 2f));
        // A null table is stored and printed as null rather than skipped.
        table.Set("none", (DataTable)null);
        table.Set(0, "a");
        table.Set(2, true);
        table.Set(3, (DataTable)null);

        // The nested block is indented one tab and followed by a blank line; slot 1 prints nothing.
        string text = "hp = 10\ninner:\n\tx = 1\n\npos = (1, 2)\nnone = null\n\n[0] = a\n[2] = True\n[3] = null\n";
        Assert.Equal(text, table.ToString());
        // The copy prints the same text, so copying keeps the entry order and the null entries.
        Assert.Equal(text, new DataTable(table).ToString());
    }
}
