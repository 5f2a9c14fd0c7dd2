namespace Common.GameManager
{
    /// <summary>
    /// What a pushed state asks of the states below it. The action sits in the low 16 bits; the
    /// high bits hold StateCue's flags.
    /// </summary>
    public enum ReservedAction : uint
    {
        Enter,
        Suspend,
        OnlyRender,
        OnlyTick,
        TickAndRender,
        Terminate,

        StopRecursive = StateCue.StopRecursiveFlag,
    }
}
