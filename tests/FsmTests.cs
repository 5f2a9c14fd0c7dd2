/*
 * Drives an int-keyed state machine through LogState, which logs each enter, exit and update and
 * asks for a transition through its next field. The tests check which state is chosen as the
 * default, transitions requested from outside and from a state, a second request completing a
 * pending one, a failed enter, a machine nested as a state, and teardown.
 */
using System.Collections.Generic;
using Common;
using Xunit;

public class FsmTests
{
    /// <summary>
    /// A state returns its own id from OnCheckTrans to stay where it is, and any other id as a
    /// request to move.
    /// </summary>
    class LogState : FSMState<int>
    {
        private readonly List<string> m_log;
        public int next = -1;
        public bool enterResult = true;

        public LogState(int id, List<string> log) : base(id)
        {
            m_log = log;
        }

        protected override bool OnEnter()
        {
            // String concatenation turns a null enter parameter into empty text, which gives
            // entries such as "enter1:".
            m_log.Add("enter" + m_id + ":" + m_parent.GetEnterParam());
            return enterResult;
        }

        protected override void OnExit() { m_log.Add("exit" + m_id); }

        protected override bool OnUpdate(float dt)
        {
            m_log.Add("update" + m_id);
            return true;
        }

        protected override int OnCheckTrans(float dt) { return next < 0 ? m_id : next; }
    }

    static FSM<int> Build(List<string> log, out LogState s1, out LogState s2, out LogState s3)
    {
        // The states are added as 3, 1, 2, yet the default is still s1, the lowest id.
        FSM<int> fsm = new FSM<int>(0);
        s3 = new LogState(3, log);
        s1 = new LogState(1, log);
        s2 = new LogState(2, log);
        fsm.AddState(s3);
        fsm.AddState(s1);
        fsm.AddState(s2);
        Assert.True(fsm.Init(null));
        return fsm;
    }

    [Fact]
    public void EntersLowestIdThenFollowsRequestedTransitions()
    {
        List<string> log = new List<string>();
        FSM<int> fsm = Build(log, out LogState s1, out LogState s2, out LogState s3);
        Assert.Same(s1, fsm.GetDefaultState());

        // The first update enters the default state with no parameter and then updates it.
        fsm.Update(0.1f);
        Assert.Same(s1, fsm.GetCurrentState());
        // An unknown id is refused and leaves no goal state.
        Assert.False(fsm.TransTo(9));
        Assert.Null(fsm.GetGoalState());
        Assert.True(fsm.TransTo(2, "go"));

        s2.next = 3;
        // This update exits 1, enters 2 with "go" and updates it; s2 then asks for 3, which stays
        // the goal until the next update performs the move.
        fsm.Update(0.1f);
        Assert.Same(s3, fsm.GetGoalState());
        fsm.Update(0.1f);

        Assert.Same(s3, fsm.GetCurrentState());
        Assert.Same(s2, fsm.GetLastState());
        // The parameter given to TransTo is not carried over to the state entered afterwards.
        Assert.Null(fsm.GetEnterParam());
        Assert.Equal(new[] { "enter1:", "update1", "exit1", "enter2:go", "update2", "exit2", "enter3:", "update3" }, log);
    }

    [Fact]
    public void SecondTransToFlushesThePendingOneAndFailedEnterSkipsUpdate()
    {
        List<string> log = new List<string>();
        FSM<int> fsm = Build(log, out LogState s1, out LogState s2, out LogState s3);
        fsm.Update(0.1f);
        log.Clear();

        s2.enterResult = false;
        fsm.TransTo(2, "a");
        fsm.TransTo(3);
        // With no update in between, the second request completes the first, so 2 is current after
        // its enter with "a" has failed.
        Assert.Same(s2, fsm.GetCurrentState());
        fsm.FinishTransition();

        Assert.Same(s3, fsm.GetCurrentState());
        // FinishTransition ends on 3 and updates it, while 2, whose enter failed, is never
        // updated.
        Assert.Equal(new[] { "exit1", "enter2:a", "exit2", "enter3:", "update3" }, log);
    }

    [Fact]
    public void AnFsmAsAStateRunsItsOwnStates()
    {
        List<string> log = new List<string>();
        FSM<int> inner = new FSM<int>(1);
        inner.AddState(new LogState(11, log));
        inner.AddState(new LogState(12, log));
        FSM<int> parent = new FSM<int>(0);
        // The nested machine has id 1, so it becomes the parent's default, and on entry it enters
        // its own lowest state, 11.
        parent.AddState(inner);
        parent.AddState(new LogState(2, log));
        Assert.True(parent.Init(null));

        parent.Update(0.1f);
        parent.Update(0.1f);

        Assert.Same(inner, parent.GetCurrentState());
        Assert.Equal(11, inner.GetCurrentState().GetId());
        // Two parent updates give one enter and two updates of 11; the nested machine logs nothing
        // of its own.
        Assert.Equal(new[] { "enter11:", "update11", "update11" }, log);
    }

    [Fact]
    public void ADestroyedFsmFinishesItsTransitionAndDisposes()
    {
        List<string> log = new List<string>();
        FSM<int> fsm = Build(log, out _, out _, out _);
        fsm.Update(0.1f);
        Assert.True(fsm.TransTo(2));
        // Destroying the machine with a transition pending, then finishing it and disposing twice,
        // is expected not to throw and to leave no current state.
        fsm.Destroy();

        fsm.FinishTransition();
        fsm.Dispose();
        fsm.Dispose();
        Assert.Null(fsm.GetCurrentState());
    }
}
