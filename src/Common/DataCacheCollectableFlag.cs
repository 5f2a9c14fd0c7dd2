namespace Common
{
    /// <summary>
    /// A DataCache collectable callback's answer: No keeps the entry (Touching also touches it),
    /// BreakCollect ends the sweep after this entry.
    /// </summary>
    [System.Flags]
    public enum DataCacheCollectableFlag
    {
        Unspecific = 0,
        No = 1,
        Touching = 2,
        BreakCollect = 4,
    }
}
