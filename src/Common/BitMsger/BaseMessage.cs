/*
 * Defines the message base with overridable hooks, and BitMsg, a pooled message with sender and
 * receiver ids and a 64-byte payload shared by one writer and one reader. Values go in through
 * Write<T> and come out through Read<T>. Dispose rewinds both streams and passes the buffer to
 * Utils.MemSet with 0, so the object can be reused. Clone copies the payload and the stream
 * positions.
 */
using System;
using System.IO;

namespace Common.BitMsger
{
	public class BaseMessage : IDisposable, ICloneable
	{
		public virtual void Dispose()
		{
        }

        public virtual object Clone()
        {
            return null;
        }

        /// <summary>
        /// 消息发送之前调用
        /// </summary>
        public virtual void PreCall()
        {
        }

        /// <summary>
        ///消息发送后调用
        /// </summary>
        public virtual void PostCall()
        {
        }
    }

	public class BitMsg : BaseMessage
	{
		private const int BUFFER_SIZE = 64;
		public int id;
        public ulong fromId;
        public ulong toId;

        public BinaryWriter writer { get { return _writer; } }

        public BinaryReader reader { get { return _reader; } }

		private BinaryWriter _writer;
		private BinaryReader _reader;

		/// <summary>
		/// Both streams wrap this same array, so bytes written are visible to the reader; a
		/// MemoryStream over a supplied array cannot grow, so writes past 64 bytes fail.
		/// </summary>
		private byte[] binary = new byte[BUFFER_SIZE];

		public BitMsg()
		{
			_writer = new FastBinaryWriter(new MemoryStream(binary));
			_reader = new FastBinaryReader(new MemoryStream(binary));
		}

        /// <summary>
        /// Goes through the per-type delegate; for a type with no registered entry that delegate is
        /// null and the call throws.
        /// </summary>
        public T Read<T>()
        {
            return Reader<T>.invoke(_reader);
        }

        public BitMsg Write<T>(T value)
        {
            Writer<T>.invoke(_writer, value);
            return this;
        }

        public BinaryWriter ResetWriter()
        {
            _writer.BaseStream.Position = 0;
            return _writer;
        }

        public BinaryReader ResetReader()
        {
            _reader.BaseStream.Position = 0;
            return _reader;
        }

        public override void Dispose()
		{
			_writer.Seek(0, SeekOrigin.Begin);
			_reader.BaseStream.Seek(0, SeekOrigin.Begin);
			Utils.MemSet(binary, 0);
        }

        public override object Clone()
        {
            BitMsg msg = new BitMsg();
            msg.id = id;
            msg.fromId = fromId;
            msg.toId = toId;
            Array.Copy(binary,msg.binary,binary.Length);
            // Positions are carried over so the copy resumes where the original stood; for
            // example, after an int and a float were written, both copies write next at offset 8.
            int writerPos = (int)_writer.Seek(0, SeekOrigin.Current);
            int readerPos = (int)_reader.BaseStream.Seek(0, SeekOrigin.Current);
            msg._writer.Seek(writerPos, SeekOrigin.Begin);
            msg._reader.BaseStream.Seek(readerPos, SeekOrigin.Begin);
            return msg;
        }

        /// <summary>
        ///消息发送之前调用
        /// </summary>
        public override void PreCall()
        {
            // Call runs PreCall before each handler, so every handler starts reading at offset 0,
            // however far the previous one read.
            _reader.BaseStream.Position = 0;
        }
    }
}
