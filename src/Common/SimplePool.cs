/*
 * Central registries for pooled memory, where callers register delegates and each query walks the
 * lists and invokes every entry at call time. SimplePoolSweeper drives sweeping, size totals and a
 * once-per-second tick, and SimplePoolStatistics builds counts and text dumps. GlobalBufferHelper
 * keeps its own clear and info delegate lists. SimplePoolSetting holds shared trimming parameters,
 * set from code or a config file, and MemoryHelper holds two counters and forwards size queries to
 * the sweeper.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;


namespace Common
{
    public static class MemoryHelper
    {
        /// <summary>
        /// Plain counters behind public setters; nothing in this class changes them.
        /// </summary>
        private static long _TotalAllocated;
        private static long _TotalSaved;

        public static long TotalAllocated
        {
            get
            {
                return _TotalAllocated;
            }
            set
            {
                _TotalAllocated = value;
            }
        }

        public static long TotalSaved
        {
            get
            {
                return _TotalSaved;
            }
            set
            {
                _TotalSaved = value;
            }
        }

        /// <summary>
        /// 返回内存池占用的内存大小
        /// </summary>
        /// <returns></returns>
        public static int GetTotalSize()
        {
            // Sum of every size delegate registered with SimplePoolSweeper.
            return SimplePoolSweeper.GetTotalSize();
        }
    }

    /// <summary>
    /// 简单内存池管理器
    /// </summary>
    public static class SimplePoolSweeper
    {
        public static void Sweep()
        {
            // Runs each registered sweep delegate in registration order; none are skipped.
            for (int i = 0; i < sweepActionList.Count; i++)
            {
                sweepActionList[i]();
            }
        }
        public static int GetTotalSize()
        {
            int ret = 0;
            for (int i = 0; i < getTotalSizeActionList.Count; i++)
            {
                ret += getTotalSizeActionList[i]();
            }

            return ret;
        }

        // 每秒钟检测一次
        public static void Tick(float dtTime)
        {
            // Counts down by the frame delta. Example: deltas of 0.4 take 1.0 to 0.6, then 0.2,
            // then -0.2, which fires; the -0.2 overshoot is dropped when the interval resets
            // rather than carried into the next second.
            if (m_tickTimeInterval > 0)
            {
                m_tickTimeInterval -= dtTime;
            }

            if (m_tickTimeInterval <= 0)
            {
                // The reset happens before the delegates run, so each tick delegate receives 1.0.
                m_tickTimeInterval = 1.0f;

                for (int i = 0; i < getTotalSizeActionList.Count; i++)
                {
                    tickActionList[i](m_tickTimeInterval);
                }
            }
        }

        /// <summary>
        /// Runs once, before the class is first used: it reads the shared BlockPool instance for
        /// int, Vector2, Vector3, Vector4 and Color32 and calls GetTotalSize, discarding the
        /// results.
        /// </summary>
        static SimplePoolSweeper()
        {
            // 添加自己的 
            BlockPool<int>.sharedInstance.GetTotalSize();
            BlockPool<Vector2>.sharedInstance.GetTotalSize();
            BlockPool<Vector3>.sharedInstance.GetTotalSize();
            BlockPool<Vector4>.sharedInstance.GetTotalSize();
            BlockPool<Color32>.sharedInstance.GetTotalSize();
        }

        /// <summary>
        /// Adds one entry to each of the three lists, keeping them aligned by index; null delegates
        /// are stored as given and would throw when invoked.
        /// </summary>
        public static void Register(System.Action sweepAction, System.Func<int> getTotalSizeAction, System.Action<float> tickAction)
        {
            sweepActionList.Add(sweepAction);
            getTotalSizeActionList.Add(getTotalSizeAction);
            tickActionList.Add(tickAction);
        }

        #region distributed
        static List<System.Action> sweepActionList = new List<System.Action>();
        static List<System.Func<int>> getTotalSizeActionList = new List<System.Func<int>>();
        static List<System.Action<float>> tickActionList = new List<System.Action<float>>();

        static float m_tickTimeInterval = 1.0f;

        #endregion distributed
    }

    public static class SimplePoolSetting
    {
        public static float dequeuePeriod { get { return m_dequeuePeriod; } }
        public static float dequeuePercent { get { return m_dequeuePercent; } }

        public static int poolMinCount { get { return m_poolMinCount; } }
        /// <summary>
        /// The parameter defaults here differ from the field defaults below (a 30 rather than 60
        /// second period).
        /// </summary>
        public static void Setting(float dequeuePeriod = 30.0f, float dequeuePercent = 0.1f, int minLeftCount = 10)
        {
            m_dequeuePeriod = dequeuePeriod;
            m_dequeuePercent = dequeuePercent;
            m_poolMinCount = minLeftCount;
        }

        public static void Setting(ConfigFile cf)
        {
            if (null != cf)
            {
                // If a read throws, values read before it stay overwritten and the later ones keep
                // their old values; the error is logged, not rethrown.
                try
                {
                    cf.PushPath("Root.SimplePool");

                    m_dequeuePeriod = cf.GetFloat("DequeuePeriod", false);
                    m_dequeuePercent = cf.GetFloat("DequeuePercent", false);
                    m_poolMinCount = cf.GetInt("PoolMinCount", false);
                }
                catch (System.Exception exp)
                {
                    ULogFile.sharedInstance.LogError(exp);
                }
                finally
                {
                    // Runs even after a failed read, so the pushed path is always popped and the
                    // config path stack stays balanced.
                    cf.PopPath();
                }
            }
        }

        #region distributed
        static float m_dequeuePeriod = 60.0f;
        static float m_dequeuePercent = 0.1f;
        // 当达到该值时停止清理
        static int m_poolMinCount = 10;
        #endregion distributed
    }

    public static class SimplePoolStatistics
    {
        public static void Register(System.Func<SimplePoolStatisticsData> statisticsAction)
        {
            statisticsActionList.Add(statisticsAction);
        }

        public static void GetPoolStatisticsDataList(List<SimplePoolStatisticsData> list)
        {
            if (null != list)
            {
                list.Clear();
                for (int i = 0; i < statisticsActionList.Count; i++)
                {
                    // Each call invokes every statistics delegate afresh, so the list is a
                    // snapshot taken now.
                    list.Add(statisticsActionList[i]());
                }
            }
        }

        public static long GetTotalCount()
        {
            long totalCount = 0;
            for (int i = 0; i < statisticsActionList.Count; i++)
            {
                SimplePoolStatisticsData data = statisticsActionList[i]();
                // Live objects per pool are creations minus destructions, e.g. 50 created and 20
                // destroyed adds 30.
                totalCount += (data.TotalCreate - data.TotalDestory);
            }
            return totalCount;
        }

        public static long GetTotalSpareCount()
        {
            long totalCount = 0;
            for (int i = 0; i < statisticsActionList.Count; i++)
            {
                SimplePoolStatisticsData data = statisticsActionList[i]();
                totalCount += data.SpareCurrent;
            }
            return totalCount;
        }

        public static string GetPoolsInfo()
        {
            StringBuilder builder = StringUtils.newStringBuilder;
            // If the shared builder helper returns null, the dump is the empty string.
            if (null != builder)
            {
                builder.AppendLine("Dump SimplePool begin:");
                for (int i = 0; i < statisticsActionList.Count; i++)
                {
                    SimplePoolStatisticsData data = statisticsActionList[i]();

                    builder.Append(data.PoolName)
                        .Append(" count = ")
                        .Append(data.TotalCreate - data.TotalDestory).AppendLine();
                }
                builder.AppendLine("Dump SimplePool end.");
                return builder.ToString();
            }

            return string.Empty;
        }
        

        #region distributed
        // 统计函数队列
        static List<System.Func<SimplePoolStatisticsData>> statisticsActionList = new List<System.Func<SimplePoolStatisticsData>>();
        #endregion distributed

    }

    public static class GlobalBufferHelper
    {
        public static void Clear()
        {
            // The count is cached, so delegates added while the loop runs are not called this
            // time.
            for(int i = 0, icnt = _clearItems.Count; i < icnt; ++i)
            {
                _clearItems[i]();
            }
        }

        public static int GetTotalMemoryUsed()
        {
            int totalSize = 0;
            for (int i = 0, icnt = _getInfoItems.Count; i < icnt; ++i)
            {
                // Item2 of each tuple is the size summed here; Item1 is the type collected by
                // GetAllTypes.
                totalSize += _getInfoItems[i]().Item2;
            }
            return totalSize;
        }

        public static void GetAllTypes(List<System.Type> types)
        {
            // A null list throws here; otherwise its previous contents are discarded.
            types.Clear();
            for(int i = 0, icnt = _getInfoItems.Count; i < icnt; ++i)
            {
                types.Add(_getInfoItems[i]().Item1);
            }
        }

        internal static List<System.Func<System.STuple<System.Type, int>>> _getInfoItems = new List<System.Func<System.STuple<System.Type, int>>>();
        internal static List<System.Action> _clearItems = new List<System.Action>();
    }
}
