// Plays Unity's part: makes the game's singleton, then calls the game loop for a few frames, as
// Unity would once a frame. One line is printed per event.
using System;
using CalraBex;
using Common;
using Common.BitMsger;
using Common.GameManager;

/// <summary>
/// The game's singleton; its OnInitialize prints one line naming the concrete type, which GetType()
/// reports as GameApp.
/// </summary>
public class GameApp : MonoSingleton<GameApp>
{
    protected override void OnInitialize()
    {
        Console.WriteLine("singleton {0} initialized", GetType().Name);
    }
}

/// <summary>
/// A state that only prints its name from each of the four hooks and ignores the cue it is given.
/// </summary>
public class LoggedState : IGameState
{
    private string m_name;

    public LoggedState(string name)
    {
        m_name = name;
    }

    public override void OnEnter(StateCue cue) { Console.WriteLine("state {0} entered", m_name); }
    public override void OnSuspend(StateCue cue) { Console.WriteLine("state {0} suspended", m_name); }
    public override void OnResume(StateCue cue) { Console.WriteLine("state {0} resumed", m_name); }
    public override void OnLeave(StateCue cue) { Console.WriteLine("state {0} left", m_name); }
}

public enum SceneState
{
    Menu,
    Battle,
}

public class MainScene : IGameScene
{
    /// <summary>
    /// Indexed by SceneState's values, so the order here must follow the enum: Menu is 0 and Battle
    /// is 1.
    /// </summary>
    private LoggedState[] m_states = { new LoggedState("Menu"), new LoggedState("Battle") };

    /// <summary>
    /// Turns a numeric ID into the state at that index; an ID of 2 or more throws
    /// IndexOutOfRangeException.
    /// </summary>
    protected override bool PushState(uint SceneTypeID, object arg = null, ReservedAction InReserved = ReservedAction.Suspend)
    {
        return PushState(m_states[SceneTypeID], arg, InReserved);
    }
}

public static class Program
{
    public static int Main()
    {
        GameApp app = GameApp.sharedInstance;
        Console.WriteLine("singleton {0} hangs under {1}", app.name, app.transform.parent.name);

        MessageDaemon daemon = new MessageDaemon(4, typeof(BitMsg));
        daemon.EnableAutoTickMsg();
        daemon.RegisterCallback(msg =>
        {
            // Reads in the order the sender wrote, int first and then string, so frame 2's message
            // prints as message 7 delivered: 100 gold.
            BitMsg bitMsg = (BitMsg)msg;
            Console.WriteLine("message {0} delivered: {1} {2}", bitMsg.id, bitMsg.Read<int>(), bitMsg.Read<string>());
            return true;
        });
        MessageService.shared.AddPublisher(daemon);

        MainScene scene = new MainScene();
        scene._Enter_Internal();
        scene.PushState(SceneState.Menu);

        const float dt = 0.2f;
        // Eight frames of 0.2 seconds, 1.6 seconds in all: a message is posted at frame 2, Battle
        // is pushed at frame 3 and popped at frame 6.
        for (int frame = 0; frame < 8; ++frame)
        {
            if (frame == 2)
            {
                BitMsg msg = (BitMsg)daemon.PostMessage(0.5f);
                msg.id = 7;
                msg.Write(100).Write("gold");
            }
            if (frame == 3)
                scene.PushState(SceneState.Battle);
            if (frame == 6)
                scene.PopState();

            scene._Update_Internal(dt);
            MessageService.shared.Tick(dt);
        }

        // Tears down in the reverse order of setup: the scene leaves, the publisher is removed,
        // and then the singleton is destroyed.
        scene._Exit_Internal();
        MessageService.shared.RemovePublisher(daemon);
        GameApp.Destroy();
        return 0;
    }
}
