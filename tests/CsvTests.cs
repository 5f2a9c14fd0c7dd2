/*
 * Writes three rows to an in-memory stream, checks the line text recorded on the first row, then
 * reads the same bytes back and expects each row field for field, with false once the rows run
 * out.
 */
using System.IO;
using Common.CsvFile;
using Xunit;

public class CsvTests
{
    [Fact]
    public void WrittenRowsReadBackFieldByField()
    {
        MemoryStream stream = new MemoryStream();
        CsvFileWriter writer = new CsvFileWriter(stream);
        CsvRow first = new CsvRow { "plain", "a,b", "say \"hi\"", "", "end" };
        writer.WriteRow(first);
        writer.WriteRow(new CsvRow { "" });
        writer.WriteRow(new CsvRow { "x", "" });
        writer.Flush();
        // A field holding a comma or a quote is wrapped in quotes with its inner quotes doubled,
        // while plain and empty fields stay bare.
        Assert.Equal("plain,\"a,b\",\"say \"\"hi\"\"\",,end", first.LineText);

        CsvFileReader reader = new CsvFileReader(new MemoryStream(stream.ToArray()));
        CsvRow row = new CsvRow();
        Assert.True(reader.ReadRow(row));
        Assert.Equal(new[] { "plain", "a,b", "say \"hi\"", "", "end" }, row);
        Assert.True(reader.ReadRow(row));
        Assert.Equal(new[] { "" }, row);
        Assert.True(reader.ReadRow(row));
        Assert.Equal(new[] { "x", "" }, row);
        Assert.False(reader.ReadRow(row));
    }
}
