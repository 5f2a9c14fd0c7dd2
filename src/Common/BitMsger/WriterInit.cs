/*
 * Registers a write delegate for each supported primitive, string and Unity vector type, each
 * forwarding to the BinSerializer method named for that type; writing a T not listed here throws,
 * because its delegate is null.
 */
using UnityEngine;
using System.Linq.Expressions;

namespace Common.BitMsger
{
    static class WriterInit
    {
        static WriterInit()
        {
            Writer<bool>._invoke = (s, v) => BinSerializer.Write_Boolean(s, v);
            // char is narrowed to a 16-bit integer; the Reader side casts it back, so both sides
            // must change together.
            Writer<char>._invoke = (s, v) => BinSerializer.Write_Int16(s, (short)v);
            Writer<byte>._invoke = (s, v) => BinSerializer.Write_Byte(s, v);
            Writer<sbyte>._invoke = (s, v) => BinSerializer.Write_SByte(s, v);
            Writer<short>._invoke = (s, v) => BinSerializer.Write_Int16(s, v);
            Writer<ushort>._invoke = (s, v) => BinSerializer.Write_UInt16(s, v);
            Writer<int>._invoke = (s, v) => BinSerializer.Write_Int32(s, v);
            Writer<uint>._invoke = (s, v) => BinSerializer.Write_UInt32(s, v);
            Writer<long>._invoke = (s, v) => BinSerializer.Write_Int64(s, v);
            Writer<ulong>._invoke = (s, v) => BinSerializer.Write_UInt64(s, v);
            Writer<string>._invoke = (s, v) => BinSerializer.Write_String(s, v);
            Writer<float>._invoke = (s, v) => BinSerializer.Write_Single(s, v);
            Writer<double>._invoke = (s, v) => BinSerializer.Write_Double(s, v);

            Extension();
        }

        /// <summary>
        /// Has no body; its call from Writer&lt;T&gt; serves only to run this class's static
        /// constructor, once.
        /// </summary>
        public static void DoInit() { }

        static void Extension()
        {
            Writer<Quaternion>._invoke = (s, v) => BinSerializer.Write_Quaternion(s, v);
            Writer<Vector4>._invoke = (s, v) => BinSerializer.Write_Vector4(s, v);
            Writer<Vector3>._invoke = (s, v) => BinSerializer.Write_Vector3(s, v);
            Writer<Vector2>._invoke = (s, v) => BinSerializer.Write_Vector2(s, v);
        }
    }
}
