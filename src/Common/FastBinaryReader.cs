/*
 * A BinaryReader whose fixed-size numeric reads pull the needed bytes into a reusable scratch
 * buffer and reinterpret them through a pointer. Byte order is therefore the machine's native
 * order, which matches the base class's little-endian format only on little-endian hardware. Reads
 * not overridden here, such as bytes, booleans and strings, use the base class.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;

namespace Common
{
    public class FastBinaryReader : System.IO.BinaryReader
    {
        /// <summary>
        /// No read below uses more than the first 8 bytes.
        /// </summary>
        private byte[] m_buffer = new byte[32]; // 32字节，足够存储int64对象

        public FastBinaryReader(Stream input) : base(input) { }
        public FastBinaryReader(Stream input, Encoding encoding) : base(input, encoding) { }

        // Reads until count bytes are in m_buffer; a stream may deliver fewer per call.
        private void FillScratch(int count)
        {
            // For example, with count 8, a stream that hands back 5 bytes and then 3 ends the loop
            // with read at 8; a return of 0 means the stream ended early, and it throws.
            for (int read = 0, n; read < count; read += n)
            {
                n = this.Read(m_buffer, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe override double ReadDouble()
        {
            FillScratch(8);
            fixed (byte* p = m_buffer) // 固定对象指针p，防止GC移动该对象
            {
                return *((double*)p); // 把内存地址强转为对应的指针类型，返回内存地址的值
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe override Int16 ReadInt16()
        {
            FillScratch(2);
            fixed (byte* p = m_buffer)
            {
                return *((Int16*)p);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe override int ReadInt32()
        {
            FillScratch(4);
            fixed (byte* p = m_buffer)
            {
                return *((int*)p);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe override Int64 ReadInt64()
        {
            FillScratch(8);
            fixed (byte* p = m_buffer)
            {
                return *((Int64*)p);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe override Single ReadSingle()
        {
            FillScratch(4);
            fixed (byte* p = m_buffer)
            {
                return *((Single*)p);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe override UInt16 ReadUInt16()
        {
            FillScratch(2);
            fixed (byte* p = m_buffer)
            {
                return *((UInt16*)p);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe override UInt32 ReadUInt32()
        {
            FillScratch(4);
            fixed (byte* p = m_buffer)
            {
                return *((UInt32*)p);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public unsafe override UInt64 ReadUInt64()
        {
            FillScratch(8);
            fixed (byte* p = m_buffer)
            {
                // Reads the 8 bytes as Int64 and converts; in an unchecked context the bit pattern
                // is kept, so values above Int64.MaxValue survive.
                return (UInt64)(*((Int64*)p));
            }
        }
    }
}
