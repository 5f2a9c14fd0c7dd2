namespace Common
{
    /// <summary>
    /// Ordered: above Default skips the sweep interval, Harsh and above ignore age, NoCare and
    /// above ignore pins.
    /// </summary>
    public enum DataCacheSweepLevel
    {
        Default,
        Harsh,
        NoCare,
    }
}
