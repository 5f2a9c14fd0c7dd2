/*
 * Round-trips a repetitive buffer through SharpZipLib's BZip2.Compress and Decompress, and checks
 * that a true owner flag makes each call close both streams it was given.
 */
using System.IO;
using ICSharpCode.SharpZipLib.BZip2;
using Xunit;

public class BZip2Tests
{
    [Fact]
    public void CompressThenDecompressGivesTheBytesBack()
    {
        byte[] data = new byte[10000];
        for (int i = 0; i < data.Length; ++i)
            data[i] = (byte)(i % 7);

        MemoryStream packed = new MemoryStream();
        BZip2.Compress(new MemoryStream(data), packed, false, 9);
        // The bytes cycle through 0 to 6, so at level 9 the output is expected to come out smaller
        // than the 10000 input bytes.
        Assert.True(packed.Length > 0 && packed.Length < data.Length);

        MemoryStream unpacked = new MemoryStream();
        BZip2.Decompress(new MemoryStream(packed.ToArray()), unpacked, false);
        Assert.Equal(data, unpacked.ToArray());
    }

    [Fact]
    public void AsStreamOwnerBothStreamsAreClosed()
    {
        MemoryStream input = new MemoryStream(new byte[] { 1, 2, 3 });
        MemoryStream packed = new MemoryStream();
        BZip2.Compress(input, packed, true, 1);
        Assert.False(input.CanRead);
        Assert.False(packed.CanWrite);

        // ToArray still works on a closed MemoryStream, so the packed bytes survive the close
        // above.
        MemoryStream source = new MemoryStream(packed.ToArray());
        MemoryStream unpacked = new MemoryStream();
        BZip2.Decompress(source, unpacked, true);
        Assert.False(source.CanRead);
        Assert.False(unpacked.CanWrite);
    }
}
