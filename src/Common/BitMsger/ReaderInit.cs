/*
 * Registers a read delegate for each supported primitive, string and Unity vector type, each
 * forwarding to the BinSerializer method named for that type; a T not listed here keeps a null
 * delegate, and reading it throws.
 */
using UnityEngine;
using System.Linq.Expressions;

namespace Common.BitMsger
{
    static class ReaderInit
    {
        static ReaderInit()
        {
            Reader<bool>._invoke = (s) => BinSerializer.Read_Boolean(s);
            // char travels as a 16-bit integer and is cast back, matching the write side in
            // WriterInit.
            Reader<char>._invoke = (s) => (char)BinSerializer.Read_Int16(s);
            Reader<byte>._invoke = (s) => BinSerializer.Read_Byte(s);
            Reader<sbyte>._invoke = (s) => BinSerializer.Read_SByte(s);
            Reader<short>._invoke = (s) => BinSerializer.Read_Int16(s);
            Reader<ushort>._invoke = (s) => BinSerializer.Read_UInt16(s);
            Reader<int>._invoke = (s) => BinSerializer.Read_Int32(s);
            Reader<uint>._invoke = (s) => BinSerializer.Read_UInt32(s);
            Reader<long>._invoke = (s) => BinSerializer.Read_Int64(s);
            Reader<ulong>._invoke = (s) => BinSerializer.Read_UInt64(s);
            Reader<string>._invoke = (s) => BinSerializer.Read_String(s);
            Reader<float>._invoke = (s) => BinSerializer.Read_Single(s);
            Reader<double>._invoke = (s) => BinSerializer.Read_Double(s);

            Extension();
        }

        /// <summary>
        /// Has no body; its call from Reader&lt;T&gt; serves only to run this class's static
        /// constructor, once.
        /// </summary>
        public static void DoInit() { }

        static void Extension()
        {
            Reader<Quaternion>._invoke = s => BinSerializer.Read_Quaternion(s);
            Reader<Vector4>._invoke = s => BinSerializer.Read_Vector4(s);
            Reader<Vector3>._invoke = s => BinSerializer.Read_Vector3(s);
            Reader<Vector2>._invoke = s => BinSerializer.Read_Vector2(s);

        }
    }
}
