using Common;
using Xunit;

public class DataTableTests
{
    [Fact]
    public void SettingOneRemovedSlotLeavesTheOthersAbsent()
    {
        DataTable table = new DataTable();
        table.Set(0, 1);
        table.Set(1, 2);
        table.Set(2, 3);
        table.Remove(1);
        table.Remove(2);

        table.Set(1, 5);
        Assert.Equal(5, table.GetInteger(1));
        Assert.False(table.Contains(2));
        Assert.Equal(0, table.GetInteger(2));
    }
}
