/*
 * Pools List<T> buffers per element type. Get pops the most recently returned buffer or makes a
 * new one, and Dispose clears a buffer and pushes it back onto a static stack that all buffers of
 * that T share, under a lock on that stack. The static constructor gives GlobalBufferHelper
 * delegates to clear this pool and to report its memory, so all pools can be handled together.
 */
namespace Common 
{
    using System.Collections.Generic;
    using System;

    /// <summary>
    /// 链表池
    /// </summary>
    public class GlobalBuffer<T> : List<T>, IDisposable
    {
        /// <summary>
        /// At most 16 idle buffers are kept per T; any buffer disposed beyond that is left to the
        /// garbage collector.
        /// </summary>
        const int MaxStackSize = 16;
        const int MaxCapacity = 256;

        public static readonly int ElementSize;
        static List<GlobalBuffer<T>> _poolOnStack;

        static GlobalBuffer()
        {
            // Bytes per element for memory estimates: the marshaled size for value types, the
            // pointer size for references.
            ElementSize = typeof(T).IsValueType ? System.Runtime.InteropServices.Marshal.SizeOf(typeof(T)) : IntPtr.Size;
            
            _poolOnStack = new List<GlobalBuffer<T>>();

            GlobalBufferHelper._clearItems.Add(() =>
                {
                    ClearAll();
                }
            );

            GlobalBufferHelper._getInfoItems.Add(() =>
                {
                   return STuple.Create(typeof(T), GetTotalMemoryUsed());
                }
            );
        }

        public static int GetTotalMemoryUsed() {
            lock (_poolOnStack) {
                int total = 0;
                for (int i = 0; i < _poolOnStack.Count; ++i) {
                    // Sums Capacity, not Count, over idle buffers only; e.g. two pooled buffers of
                    // capacity 256 with 4-byte elements report 2048.
                    total += _poolOnStack[i].Capacity * ElementSize;
                }
                return total;
            }
        }

        public static void ClearAll() {
            lock (_poolOnStack) {
                _poolOnStack.Clear();

            }
        }

        public static GlobalBuffer<T> Get()
        { 
            lock (_poolOnStack) {
                GlobalBuffer<T> result = null;
                var last = _poolOnStack.Count - 1;
                if (last >= 0)
                {
                    result = _poolOnStack[last];
                    _poolOnStack.RemoveAt(last);
                    result._dispose = false;
                }
                else
                {
                    result = new GlobalBuffer<T>();
                }
                return result;
            }
        }
        public GlobalBuffer() { }

        bool _dispose;

        public void Dispose()
        {
            // Stops the same buffer from being pushed twice, which would let Get hand it to two
            // callers.
            if (_dispose) return;
            _dispose = true;
            try
            {
                Clear();
            }
            finally
            {

                lock (_poolOnStack)
                {
                    // Runs after Clear, so Count is 0; e.g. capacity 1000 returned while another
                    // buffer waits becomes 256, but a buffer entering an empty pool keeps its full
                    // capacity.
                    if (_poolOnStack.Count > 0 && this.Capacity > MaxCapacity)
                    {
                        this.Capacity = MaxCapacity;
                    }
                    // Only store up to max queue size
                    if (_poolOnStack.Count < MaxStackSize)
                        _poolOnStack.Add(this);
                }
            }
        }

        public List<T> ToList()
        {
            int count = this.Count;
            List<T> result = new List<T>(count);
            for (int i = 0; i < count; i++) result.Add(this[i]);
            return result;
        }
  }
}
