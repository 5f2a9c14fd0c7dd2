/*
 * Drives the BehaviorTree library with a logging Leaf whose enter, execute and exit calls are
 * recorded, so each test can compare the exact order of calls. The tests cover how combined
 * preconditions evaluate and short-circuit, and how the two selectors choose and switch children.
 * They also cover how sequence, loop and parallel nodes step their children on each tick, and that
 * BTDebugger records a trace only while enabled. Every tick goes through Step, which requires
 * Evaluate to pass before it calls Tick.
 */
using System.Collections.Generic;
using BehaviorTree;
using Xunit;

public class BehaviorTreeTests
{
    static readonly Precondition T = new PreconditionTRUE();
    static readonly Precondition F = new PreconditionFALSE();

    class Leaf : NodeTerminal
    {
        private readonly List<string> m_log;
        private readonly int m_runs;
        private int m_left;

        // runs: executions until Finish; 0 keeps it Executing
        public Leaf(string name, List<string> log, int runs = 1, Precondition pred = null) : base(pred, name)
        {
            m_log = log;
            m_runs = runs;
        }

        protected override void DoEnter(object input)
        {
            m_log.Add(name + ".enter");
            // The count is reloaded on every enter, so a leaf that a selector or loop enters again
            // runs its full count again.
            m_left = m_runs;
        }

        protected override RunningStatus DoExecute(object input, object output)
        {
            m_log.Add(name + ".exec");
            // Worked counts: runs 1 gives 0 on the first tick and finishes, and runs 2 gives 1 and
            // then 0. Runs 0 gives -1, -2 and so on, never 0.
            return --m_left == 0 ? RunningStatus.Finish : RunningStatus.Executing;
        }

        protected override void DoExit(object input, RunningStatus exitId) { m_log.Add(name + ".exit:" + exitId); }
    }

    static RunningStatus Step(Node node)
    {
        // A failed Evaluate stops the test here, so no node is ticked in a step where its
        // conditions did not pass.
        Assert.True(node.Evaluate(null));
        return node.Tick(null, null);
    }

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
        // The delegate gets the object passed to Evaluate, so 2 > 3 fails here. The next line
        // shows that a null delegate counts as passing.
        Assert.False(new TPrecondition(o => (int)o > 3).Evaluate(2));
        Assert.True(new TPrecondition(null).Evaluate(2));
    }

    [Fact]
    public void AndOrSkipTheRightSideWhenTheLeftDecides()
    {
        int calls = 0;
        Precondition counted = new TPrecondition(o => { calls++; return true; });
        Assert.False(new PreconditionAND(F, counted).Evaluate(null));
        Assert.True(new PreconditionOR(T, counted).Evaluate(null));
        // AND with a false left side and OR with a true left side return without calling the
        // counted delegate, so calls stays 0.
        Assert.Equal(0, calls);
        Assert.False(new PreconditionXOR(T, counted).Evaluate(null));
        // XOR cannot be decided from one side, so the delegate runs once, and true XOR true gives
        // false.
        Assert.Equal(1, calls);
    }

    [Fact]
    public void PrioritySelectorSwitchesToTheFirstPassingChild()
    {
        List<string> log = new List<string>();
        bool open = false;
        Leaf a = new Leaf("a", log, 0, new TPrecondition(o => open));
        Leaf b = new Leaf("b", log, 0);
        PrioritySelector sel = new PrioritySelector(null, "sel", a, b);

        // At first a's condition is false, so b, which has no condition, is entered. With runs 0
        // both leaves keep reporting Executing.
        Assert.Equal(RunningStatus.Executing, Step(sel));
        open = true;
        Assert.Equal(RunningStatus.Executing, Step(sel));
        // Once open is true the higher-priority a wins. Within the second step, b is exited with
        // ERROR_Transition before a enters and executes.
        Assert.Equal(new[] { "b.enter", "b.exec", "b.exit:ERROR_Transition", "a.enter", "a.exec" }, log);
        // When no child passes, the selector's own Evaluate fails.
        Assert.False(new PrioritySelector(null, "none", new Leaf("c", log, 1, F)).Evaluate(null));
    }

    [Fact]
    public void NonePrioritySelectorKeepsItsChoiceWhileItHolds()
    {
        List<string> log = new List<string>();
        bool firstOpen = false;
        bool secondOpen = true;
        Leaf first = new Leaf("first", log, 0, new TPrecondition(o => firstOpen));
        Leaf second = new Leaf("second", log, 0, new TPrecondition(o => secondOpen));
        NonePrioritySelector sel = new NonePrioritySelector(null, "sel", first, second);

        Step(sel);
        firstOpen = true;
        Step(sel);
        secondOpen = false;
        Step(sel);
        // On the second step first's condition passes too, yet second keeps running. Only when
        // second's own condition fails on the third step is it exited and first entered.
        Assert.Equal(new[] { "second.enter", "second.exec", "second.exec", "second.exit:ERROR_Transition", "first.enter", "first.exec" }, log);
    }

    [Fact]
    public void SequenceLoopAndParallelRunTheirChildren()
    {
        List<string> log = new List<string>();
        Sequence seq = new Sequence(null, "seq", new Leaf("x", log), new Leaf("y", log));
        Assert.Equal(RunningStatus.Executing, Step(seq));
        // x finishes on the first tick, so the sequence reports Executing with y still to run. y
        // finishes on the second tick, and the whole sequence finishes.
        Assert.Equal(RunningStatus.Finish, Step(seq));
        Assert.Equal(new[] { "x.enter", "x.exec", "x.exit:Finish", "y.enter", "y.exec", "y.exit:Finish" }, log);

        log.Clear();
        NodeLoop loop = new NodeLoop(null, "loop", 2, new Leaf("z", log));
        Assert.Equal(RunningStatus.Executing, Step(loop));
        // With a count of 2 the one-tick leaf runs twice, one pass per tick, and the loop finishes
        // on the second tick.
        Assert.Equal(RunningStatus.Finish, Step(loop));
        Assert.Equal(new[] { "z.enter", "z.exec", "z.exit:Finish", "z.enter", "z.exec", "z.exit:Finish" }, log);

        log.Clear();
        NodeParallel par = new NodeParallel(null, "par", new Leaf("p", log, 0), new Leaf("q", log, 2));
        Assert.Equal(RunningStatus.Executing, Step(par));
        // q, with runs 2, finishes on the second tick, and the parallel node reports Finish
        // although p is still Executing. p is exited only by the Transition call, with
        // ERROR_Transition.
        Assert.Equal(RunningStatus.Finish, Step(par));
        par.Transition(null);
        Assert.Equal(new[] { "p.enter", "p.exec", "q.enter", "q.exec", "p.exec", "q.exec", "q.exit:Finish", "p.exit:ERROR_Transition" }, log);
    }

    [Fact]
    public void DebuggerTracesOnlyWhileEnabled()
    {
        bool wasEnabled = BTDebugger.enabled;
        List<string> log = new List<string>();
        PrioritySelector sel = new PrioritySelector(null, "sel", new Leaf("a", log));
        try
        {
            BTDebugger.enabled = true;
            BTDebugger.BeginSample();
            Step(sel);
            Assert.Equal("PrioritySelector[sel] select a\nNode [a] DoEnter\nNode [a] DoExecute\nNode [a] DoExit Finish\n", BTDebugger.EndSample());
            // EndSample returns the text recorded since BeginSample and empties the record, so a
            // second call gives an empty string.
            Assert.Equal(string.Empty, BTDebugger.EndSample());

            BTDebugger.enabled = false;
            BTDebugger.BeginSample();
            Step(sel);
            Assert.Equal(string.Empty, BTDebugger.EndSample());
            // While disabled nothing is recorded at all, so frameRecord stays empty.
            Assert.Equal(0, BTDebugger.frameRecord.Length);
        }
        finally
        {
            // BTDebugger.enabled is static and shared by every test, so it is restored whatever
            // happens.
            BTDebugger.enabled = wasEnabled;
        }
    }
}
