using System.Collections.Generic;
using Common.GameManager;
using Xunit;

public class GameSceneTests
{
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

    [Fact]
    public void TwoStatesPushedInOneFrameLeaveTheLastOnTop()
    {
        List<string> log = new List<string>();
        IGameScene scene = new IGameScene();
        LoggedState a = new LoggedState("a", log);
        LoggedState b = new LoggedState("b", log);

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
        Assert.Equal(new[] { "b.OnLeave", "a.OnEnter" }, log);
    }
}
