/*
 * Per-type cache of the read delegate that BitMsg.Read<T> calls.
 */
using UnityEngine;
using System;
using System.IO;

namespace Common.BitMsger
{
    public class Reader<T>
    {
        internal static Func<BinaryReader,T> _invoke;
        /// <summary>
        /// 调用这个会把里面变量需要的InitializeOnload执行到
        /// </summary>
        public static Func<BinaryReader, T> invoke
        {
            get
            {
                return _invoke;
            }
        }

        static Reader()
        {
            // Calling the empty DoInit forces ReaderInit's static constructor to run, which fills
            // every entry.
            ReaderInit.DoInit();
        }
    }
}
