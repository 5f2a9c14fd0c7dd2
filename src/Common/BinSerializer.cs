/*
 * Pairs a writer with a reader for each type over BinaryWriter and BinaryReader. The stream
 * records no types, so data written with a run of Write_X calls reads back only through the
 * matching Read_X calls in the same order. Vectors and quaternions are runs of four-byte floats,
 * and byte arrays carry an Int32 length prefix.
 */
using System.IO;
using UnityEngine;

namespace Common
{
    /// <summary>
    /// Reads and writes values in the layout of BinaryWriter; each Read_X reads what Write_X wrote.
    /// </summary>
    public static class BinSerializer
    {
        /// <summary>
        /// Each one-line Write_X hands the value to BinaryWriter's overload for its type: one byte
        /// for a bool, and little-endian fixed sizes for numbers.
        /// </summary>
        public static void Write_Boolean(BinaryWriter w, bool value) { w.Write(value); }
        public static void Write_Byte(BinaryWriter w, byte value) { w.Write(value); }
        public static void Write_SByte(BinaryWriter w, sbyte value) { w.Write(value); }
        public static void Write_Int16(BinaryWriter w, short value) { w.Write(value); }
        public static void Write_UInt16(BinaryWriter w, ushort value) { w.Write(value); }
        public static void Write_Int32(BinaryWriter w, int value) { w.Write(value); }
        public static void Write_UInt32(BinaryWriter w, uint value) { w.Write(value); }
        public static void Write_Int64(BinaryWriter w, long value) { w.Write(value); }
        public static void Write_UInt64(BinaryWriter w, ulong value) { w.Write(value); }
        public static void Write_Single(BinaryWriter w, float value) { w.Write(value); }
        public static void Write_Double(BinaryWriter w, double value) { w.Write(value); }
        /// <summary>
        /// BinaryWriter puts the string's UTF-8 byte length in front as a 7-bit encoded number; a
        /// null string throws ArgumentNullException.
        /// </summary>
        public static void Write_String(BinaryWriter w, string value) { w.Write(value); }

        /// <summary>
        /// Eight bytes, x then y. Vector3 takes twelve bytes, Vector4 and Quaternion sixteen,
        /// always in x, y, z, w order.
        /// </summary>
        public static void Write_Vector2(BinaryWriter w, Vector2 value)
        {
            w.Write(value.x);
            w.Write(value.y);
        }

        public static void Write_Vector3(BinaryWriter w, Vector3 value)
        {
            w.Write(value.x);
            w.Write(value.y);
            w.Write(value.z);
        }

        public static void Write_Vector4(BinaryWriter w, Vector4 value)
        {
            w.Write(value.x);
            w.Write(value.y);
            w.Write(value.z);
            w.Write(value.w);
        }

        public static void Write_Quaternion(BinaryWriter w, Quaternion value)
        {
            w.Write(value.x);
            w.Write(value.y);
            w.Write(value.z);
            w.Write(value.w);
        }

        /// <summary>
        /// An Int32 length, then the bytes. A null array is written as empty.
        /// </summary>
        public static void Write_Bytes(BinaryWriter w, byte[] value)
        {
            // Read_Bytes returns an empty array for such an entry, so null does not survive the
            // round trip.
            if (value == null)
            {
                w.Write(0);
                return;
            }
            w.Write(value.Length);
            // Write(byte[]) adds no length of its own: {1, 2, 3} goes out as 03 00 00 00 01 02 03,
            // seven bytes in all.
            w.Write(value);
        }

        public static bool Read_Boolean(BinaryReader r) { return r.ReadBoolean(); }
        public static byte Read_Byte(BinaryReader r) { return r.ReadByte(); }
        public static sbyte Read_SByte(BinaryReader r) { return r.ReadSByte(); }
        public static short Read_Int16(BinaryReader r) { return r.ReadInt16(); }
        public static ushort Read_UInt16(BinaryReader r) { return r.ReadUInt16(); }
        public static int Read_Int32(BinaryReader r) { return r.ReadInt32(); }
        public static uint Read_UInt32(BinaryReader r) { return r.ReadUInt32(); }
        public static long Read_Int64(BinaryReader r) { return r.ReadInt64(); }
        public static ulong Read_UInt64(BinaryReader r) { return r.ReadUInt64(); }
        public static float Read_Single(BinaryReader r) { return r.ReadSingle(); }
        public static double Read_Double(BinaryReader r) { return r.ReadDouble(); }
        public static string Read_String(BinaryReader r) { return r.ReadString(); }

        public static Vector2 Read_Vector2(BinaryReader r)
        {
            // Arguments are evaluated left to right, so the first float read becomes x, as
            // Write_Vector2 wrote it.
            return new Vector2(r.ReadSingle(), r.ReadSingle());
        }

        public static Vector3 Read_Vector3(BinaryReader r)
        {
            // An object initializer assigns in the order it is written, so the reads follow the
            // writer's x, y, z order.
            return new Vector3 { x = r.ReadSingle(), y = r.ReadSingle(), z = r.ReadSingle() };
        }

        public static Vector4 Read_Vector4(BinaryReader r)
        {
            return new Vector4 { x = r.ReadSingle(), y = r.ReadSingle(), z = r.ReadSingle(), w = r.ReadSingle() };
        }

        public static Quaternion Read_Quaternion(BinaryReader r)
        {
            return new Quaternion { x = r.ReadSingle(), y = r.ReadSingle(), z = r.ReadSingle(), w = r.ReadSingle() };
        }

        public static byte[] Read_Bytes(BinaryReader r)
        {
            // The length is read first. A negative length makes ReadBytes throw, and a stream that
            // ends early gives a shorter array rather than an exception.
            return r.ReadBytes(r.ReadInt32());
        }
    }
}
