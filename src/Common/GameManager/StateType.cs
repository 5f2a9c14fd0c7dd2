namespace Common.GameManager
{
    /// <summary>
    /// Stages of a state on the scene stack, in order: a StateCue freezes from Entered_Recursive
    /// on, and then still accepts Exited.
    /// </summary>
    public enum StateType
    {
        New,
        TransIn,
        Running,
        Suspend,
        TransOut,
        Entered_Recursive,
        Exited,
    }
}
