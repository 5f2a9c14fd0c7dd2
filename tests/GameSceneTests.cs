/*
 * Drives a scene's stack of game states frame by frame through _Update_Internal, with LoggedState
 * recording each lifecycle callback. Push, pop, change and pop-all requests are queued and applied
 * during later updates, so the tests check which callbacks run and in what order. They cover
 * suspend and resume around a pushed state, leave on pop or change, a single enter when two pushes
 * share a frame, pop-all from the top down, and release on exit for both stacked and still-queued
 * states.
 */
using System.Collections.Generic;
using Common.GameManager;
using Xunit;

public class GameSceneTests
{
    /// <summary>
    /// Records each lifecycle callback into the shared log as name.Callback, in the order the scene
    /// calls them.
    /// </summary>
    class LoggedState : IGameState
    {
        private string m_name;
        private List<string> m_log;

        public LoggedState(string name, List<string> log)
        {
            m_name = name;
            m_log = log;
        }

        public override void OnEnter(StateCue cue) { m_log.Add(m_name + ".OnEnter"); }
        public override void OnSuspend(StateCue cue) { m_log.Add(m_name + ".OnSuspend"); }
        public override void OnResume(StateCue cue) { m_log.Add(m_name + ".OnResume"); }
        public override void OnLeave(StateCue cue) { m_log.Add(m_name + ".OnLeave"); }
        public override void OnRelease() { m_log.Add(m_name + ".OnRelease"); }
        public override bool OnTransitionIn(float dt) { m_log.Add(m_name + ".OnTransitionIn"); return true; }
        public override bool OnUpdate(float deltaTime) { m_log.Add(m_name + ".OnUpdate"); return true; }
    }

    class MappedScene : IGameScene
    {
        public readonly Dictionary<uint, IGameState> states = new Dictionary<uint, IGameState>();

        /// <summary>
        /// Resolves the id through the states dictionary to the overload that takes a state object;
        /// an unknown id throws KeyNotFoundException from the dictionary indexer.
        /// </summary>
        protected override bool PushState(uint id, object arg = null, ReservedAction action = ReservedAction.Suspend)
        {
            return PushState(states[id], arg, action);
        }
    }

    [Fact]
    public void TwoStatesPushedInOneFrameLeaveTheLastOnTop()
    {
        List<string> log = new List<string>();
        IGameScene scene = new IGameScene();
        LoggedState a = new LoggedState("a", log);
        LoggedState b = new LoggedState("b", log);

        // Both pushes are applied in one update: only b is entered, and a gets no callback
        // although it sits below b.
        scene.PushState(a);
        scene.PushState(b);
        scene._Update_Internal(0.1f);
        Assert.Same(b, scene.GetCurrentState());
        Assert.Equal(new[] { "b.OnEnter" }, log);

        scene._Update_Internal(0.1f);
        scene.PopState(b);
        log.Clear();
        scene._Update_Internal(0.1f);
        Assert.Same(a, scene.GetCurrentState());
        // Popping b leaves it and enters a, which was stacked but never entered, instead of
        // resuming it.
        Assert.Equal(new[] { "b.OnLeave", "a.OnEnter" }, log);
    }

    [Fact]
    public void PushSuspendsPopResumesAndChangeTerminates()
    {
        List<string> log = new List<string>();
        MappedScene scene = new MappedScene();
        LoggedState a = new LoggedState("a", log);
        LoggedState b = new LoggedState("b", log);
        LoggedState c = new LoggedState("c", log);
        scene.states[1] = a;
        scene.states[2] = b;
        scene.states[3] = c;

        Assert.True(scene.PushState(1));
        // Three updates give a one enter, one transition-in and two plain updates.
        for (int i = 0; i < 3; i++)
        {
            scene._Update_Internal(0.1f);
        }
        Assert.Equal(new[] { "a.OnEnter", "a.OnTransitionIn", "a.OnUpdate", "a.OnUpdate" }, log);

        log.Clear();
        scene.PushState(2);
        // Two updates take b through its enter, its transition-in and one plain update before it
        // is popped.
        scene._Update_Internal(0.1f);
        scene._Update_Internal(0.1f);
        Assert.True(scene.PopState(b));
        scene._Update_Internal(0.1f);
        Assert.Same(a, scene.GetCurrentState());
        // Pushing suspends a before b enters; popping b leaves it and resumes a, which is updated
        // in that same frame.
        Assert.Equal(new[] { "a.OnSuspend", "b.OnEnter", "b.OnTransitionIn", "b.OnUpdate", "b.OnLeave", "a.OnResume", "a.OnUpdate" }, log);

        log.Clear();
        scene.ChangeToState(3);
        scene._Update_Internal(0.1f);
        Assert.Same(c, scene.GetCurrentState());
        // Changing state leaves a instead of suspending it, and c is entered within the same
        // update.
        Assert.Equal(new[] { "a.OnLeave", "c.OnEnter" }, log);
    }

    [Fact]
    public void PoppingTwoStatesPushedInOneFrameResumesTheBottom()
    {
        List<string> log = new List<string>();
        IGameScene scene = new IGameScene();
        LoggedState a = new LoggedState("a", log);
        LoggedState b = new LoggedState("b", log);
        LoggedState c = new LoggedState("c", log);
        scene.PushState(a);
        scene._Update_Internal(0.1f);
        scene._Update_Internal(0.1f);
        // b and c are pushed in one frame, so b sits in the stack without being entered while c is
        // on top.
        scene.PushState(b);
        scene.PushState(c);
        scene._Update_Internal(0.1f);
        scene._Update_Internal(0.1f);

        Assert.True(scene.PopState());
        scene._Update_Internal(0.1f);
        scene._Update_Internal(0.1f);
        // After c is popped and two updates run, b is current; the log is cleared only before the
        // update that applies the second pop.
        Assert.Same(b, scene.GetCurrentState());
        Assert.True(scene.PopState());
        log.Clear();
        scene._Update_Internal(0.1f);

        Assert.Same(a, scene.GetCurrentState());
        // b is left and a is resumed, not entered, because a had been entered before the pair was
        // pushed.
        Assert.Equal(new[] { "b.OnLeave", "a.OnResume", "a.OnUpdate" }, log);
    }

    [Fact]
    public void PopAllLeavesEveryStackedState()
    {
        List<string> log = new List<string>();
        IGameScene scene = new IGameScene();
        LoggedState a = new LoggedState("a", log);
        LoggedState b = new LoggedState("b", log);
        scene.PushState(a);
        scene._Update_Internal(0.1f);
        scene._Update_Internal(0.1f);
        scene.PushState(b);
        scene._Update_Internal(0.1f);
        scene._Update_Internal(0.1f);
        log.Clear();

        Assert.True(scene.PopAll());
        scene._Update_Internal(0.1f);
        scene._Update_Internal(0.1f);

        Assert.Null(scene.GetCurrentState());
        // PopAll leaves the states from the top down, b then a, and leaves the scene with no
        // current state.
        Assert.Equal(new[] { "b.OnLeave", "a.OnLeave" }, log);
    }

    [Fact]
    public void ExitReleasesStackedAndQueuedStates()
    {
        List<string> log = new List<string>();
        IGameScene scene = new IGameScene();
        LoggedState a = new LoggedState("a", log);
        LoggedState b = new LoggedState("b", log);
        LoggedState c = new LoggedState("c", log);
        scene.PushState(a);
        scene._Update_Internal(0.1f);
        scene._Update_Internal(0.1f);
        scene.PushState(b);
        scene._Update_Internal(0.1f);
        scene.PushState(c);
        log.Clear();

        // Exit leaves and releases each stacked state from the bottom up, then releases c, which
        // was pushed but not yet applied, without a leave call.
        scene._Exit_Internal();

        Assert.True(scene.WantExit());
        Assert.Null(scene.GetCurrentState());
        Assert.Equal(new[] { "a.OnLeave", "a.OnRelease", "b.OnLeave", "b.OnRelease", "c.OnRelease" }, log);
    }

    [Fact]
    public void CueSetStateReportsWhetherTheStageWasSet()
    {
        StateCue cue = new StateCue(null, null, ReservedAction.Enter, false);
        Assert.True(cue.SetState(StateType.Entered_Recursive));
        // SetState refuses Running after Entered_Recursive but accepts Exited, and GetState
        // returns the last stage accepted.
        Assert.False(cue.SetState(StateType.Running));
        Assert.True(cue.SetState(StateType.Exited));
        Assert.Equal(StateType.Exited, cue.GetState());
    }
}
