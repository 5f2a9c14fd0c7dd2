using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// A shared pool of T[] blocks of BlockLength elements. It registers itself with
    /// SimplePoolSweeper, which sweeps, measures and ticks it, and with SimplePoolStatistics.
    /// </summary>
    public class BlockPool<T>
    {
        public const int BlockLength = 256;

        public static readonly BlockPool<T> sharedInstance;

        private static readonly int BlockSize = BlockLength * System.Runtime.InteropServices.Marshal.SizeOf(typeof(T));

        private Stack<T[]> m_spares = new Stack<T[]>();
        private long m_totalCreate;
        private long m_totalDestory;
        private float m_dequeueTime;

        /// <summary>
        /// The instance is set before it registers, so that SimplePoolSweeper's own static
        /// constructor, which this may start, finds it.
        /// </summary>
        static BlockPool()
        {
            sharedInstance = new BlockPool<T>();
            SimplePoolSweeper.Register(sharedInstance.Sweep, sharedInstance.GetTotalSize, sharedInstance.Tick);
            SimplePoolStatistics.Register(sharedInstance.GetStatisticsData);
        }

        /// <summary>
        /// A spare block, or a new one when there is none. A reused block keeps its old contents.
        /// </summary>
        public T[] Alloc()
        {
            lock (m_spares)
            {
                if (m_spares.Count > 0)
                    return m_spares.Pop();
                ++m_totalCreate;
            }
            return new T[BlockLength];
        }

        /// <summary>
        /// Gives a block back; one of another length is refused.
        /// </summary>
        public bool Free(T[] block)
        {
            if (block == null || block.Length != BlockLength)
                return false;
            lock (m_spares)
            {
                m_spares.Push(block);
            }
            return true;
        }

        /// <summary>
        /// The bytes held in spare blocks.
        /// </summary>
        public int GetTotalSize()
        {
            lock (m_spares)
            {
                return m_spares.Count * BlockSize;
            }
        }

        private void Drop(int count)
        {
            for (int i = 0; i < count; ++i)
            {
                m_spares.Pop();
                ++m_totalDestory;
            }
        }

        private void Sweep()
        {
            lock (m_spares)
            {
                Drop(m_spares.Count);
            }
        }

        /// <summary>
        /// Every dequeuePeriod seconds, drops dequeuePercent of the spare blocks, but keeps
        /// poolMinCount of them.
        /// </summary>
        private void Tick(float dtTime)
        {
            m_dequeueTime += dtTime;
            if (m_dequeueTime < SimplePoolSetting.dequeuePeriod)
                return;
            m_dequeueTime = 0;
            lock (m_spares)
            {
                int count = (int)(m_spares.Count * SimplePoolSetting.dequeuePercent);
                Drop(System.Math.Min(count, m_spares.Count - SimplePoolSetting.poolMinCount));
            }
        }

        private SimplePoolStatisticsData GetStatisticsData()
        {
            lock (m_spares)
            {
                return new SimplePoolStatisticsData()
                {
                    PoolName = "BlockPool<" + typeof(T).Name + ">",
                    TotalCreate = m_totalCreate,
                    TotalDestory = m_totalDestory,
                    SpareCurrent = m_spares.Count,
                };
            }
        }
    }
}
