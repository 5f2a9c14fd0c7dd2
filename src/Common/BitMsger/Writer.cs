/*
 * Per-type cache of the write delegate that BitMsg.Write<T> calls.
 */
using UnityEngine;
using System;
using System.IO;

namespace Common.BitMsger
{
    public class Writer<T>
    {
        internal static Action<BinaryWriter, T> _invoke;
        /// <summary>
        /// 调用这个会把里面变量需要的InitializeOnload执行到
        /// </summary>
        public static Action<BinaryWriter,T> invoke
        {
            get
            {
                return _invoke;
            }
        }

        static Writer()
        {
            // Calling the empty DoInit forces WriterInit's static constructor to run, which fills
            // every entry.
            WriterInit.DoInit();
        }
    }
}
