namespace BehaviorTree
{
    /// <summary>
    /// A node's result; the negative values are errors.
    /// </summary>
    public enum RunningStatus
    {
        ERROR_Transition = -1,
        Executing = 0,
        Finish = 1,
    }

    public enum TerminalNodeStatus
    {
        Ready,
        Running,
        Finish,
    }

    public enum ParallelFinishCondition
    {
        Or,
        And,
    }
}
