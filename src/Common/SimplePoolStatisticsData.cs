namespace Common
{
    /// <summary>
    /// One pool's counts for SimplePoolStatistics: objects created, objects destroyed, and the
    /// spare objects it holds now.
    /// </summary>
    public struct SimplePoolStatisticsData
    {
        public string PoolName;
        public long TotalCreate;
        public long TotalDestory;
        public long SpareCurrent;
    }
}
