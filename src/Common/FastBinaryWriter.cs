using System.IO;

namespace Common
{
    /// <summary>
    /// The writer paired with FastBinaryReader. BinaryWriter writes little-endian, which is the
    /// native order the reader expects on the platforms the game runs on.
    /// </summary>
    public class FastBinaryWriter : BinaryWriter
    {
        public FastBinaryWriter(Stream output) : base(output) { }
    }
}
