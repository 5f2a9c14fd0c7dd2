/*
 * Round-trips each fixed-size integer and floating-point type through the fast binary writer and
 * reader in write order, and checks that a value cut off by the end of a short stream throws.
 */
using System.IO;
using Common;
using Xunit;

public class FastBinaryReaderTests
{
    [Fact]
    public void ReadsBackWhatTheWriterWrote()
    {
        MemoryStream stream = new MemoryStream();
        FastBinaryWriter writer = new FastBinaryWriter(stream);
        writer.Write((short)-2);
        writer.Write((ushort)0xF1F2);
        writer.Write(-3);
        writer.Write(0xF1F2F3F4u);
        writer.Write(0x0102030405060708L);
        writer.Write(0xF1F2F3F4F5F6F7F8ul);
        writer.Write(1.25f);
        writer.Write(-2.5e100);
        // The writer is flushed and the stream rewound so that the reader starts at the first byte
        // written.
        writer.Flush();
        stream.Position = 0;

        FastBinaryReader reader = new FastBinaryReader(stream);
        Assert.Equal((short)-2, reader.ReadInt16());
        Assert.Equal((ushort)0xF1F2, reader.ReadUInt16());
        Assert.Equal(-3, reader.ReadInt32());
        Assert.Equal(0xF1F2F3F4u, reader.ReadUInt32());
        Assert.Equal(0x0102030405060708L, reader.ReadInt64());
        Assert.Equal(0xF1F2F3F4F5F6F7F8ul, reader.ReadUInt64());
        Assert.Equal(1.25f, reader.ReadSingle());
        Assert.Equal(-2.5e100, reader.ReadDouble());
    }

    [Fact]
    public void AValueCutOffByTheEndOfTheStreamThrows()
    {
        // Of these six bytes the first four read as 7 in little-endian order, and the last two are
        // too few for a second Int32, so EndOfStreamException is expected.
        FastBinaryReader reader = new FastBinaryReader(new MemoryStream(new byte[] { 7, 0, 0, 0, 9, 0 }));
        Assert.Equal(7, reader.ReadInt32());
        Assert.Throws<EndOfStreamException>(() => reader.ReadInt32());
    }
}
