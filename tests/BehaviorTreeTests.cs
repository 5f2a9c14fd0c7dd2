using BehaviorTree;
using Xunit;

public class BehaviorTreeTests
{
    static readonly Precondition T = new PreconditionTRUE();
    static readonly Precondition F = new PreconditionFALSE();

    [Fact]
    public void CombinedPreconditionsEvaluate()
    {
        Assert.True(new PreconditionAND(T, T).Evaluate(null));
        Assert.False(new PreconditionAND(T, F).Evaluate(null));
        Assert.True(new PreconditionOR(F, T).Evaluate(null));
        Assert.False(new PreconditionOR(F, F).Evaluate(null));
        Assert.True(new PreconditionXOR(T, F).Evaluate(null));
        Assert.False(new PreconditionXOR(T, T).Evaluate(null));
        Assert.False(new PreconditionNOT(T).Evaluate(null));
        Assert.False(new TPrecondition(o => (int)o > 3).Evaluate(2));
        Assert.True(new TPrecondition(null).Evaluate(2));
    }

    [Fact]
    public void NonePrioritySelectorKeepsItsChoiceWhileItHolds()
    {
        bool firstOpen = false;
        Node first = new Node(new TPrecondition(o => firstOpen), "first");
        Node second = new Node(null, "second");
        NonePrioritySelector selector = new NonePrioritySelector(null, "sel", first, second);

        Assert.True(selector.Evaluate(null));
        firstOpen = true;
        BTDebugger.enabled = true;
        BTDebugger.BeginSample();
        try
        {
            Assert.True(selector.Evaluate(null));
            Assert.Equal(string.Empty, BTDebugger.EndSample());
        }
        finally
        {
            BTDebugger.enabled = false;
        }
    }
}
