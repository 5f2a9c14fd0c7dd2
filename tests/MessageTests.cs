/*
 * Tests the message layer. Daemons hand out pooled messages through PostMessage, and the caller
 * fills in the payload. Tick, Flush or MessageService.shared later pass each due message to the
 * registered handlers in registration order. BitMsg tests cover typed writes read back in the same
 * order, cloning and clearing. Tests that add daemons to the shared service remove them in finally
 * blocks, because every test uses that one service.
 */
using System.Collections.Generic;
using Common.BitMsger;
using UnityEngine;
using Xunit;

public class MessageTests
{
    /// <summary>
    /// Note resets v in Dispose, so a recycled message that reused a stale payload would show up in
    /// the delivered values.
    /// </summary>
    class Note : BaseMessage
    {
        public int v;

        public override void Dispose() { v = 0; }
    }

    class OtherNote : BaseMessage
    {
    }

    /// <summary>
    /// Builds a daemon with two handlers that log "a" and "b" plus the value; the second discards
    /// every pending message when it sees 8, which FlushEraseAndDiscardChangeWhatIsDelivered relies
    /// on.
    /// </summary>
    static MessageDaemon NoteDaemon(List<string> got)
    {
        MessageDaemon daemon = new MessageDaemon(2, typeof(Note));
        daemon.RegisterCallback(m => { got.Add("a" + ((Note)m).v); return true; });
        daemon.RegisterCallback(m =>
        {
            got.Add("b" + ((Note)m).v);
            if (((Note)m).v == 8)
            {
                daemon.DiscardMsgPool();
            }
            return true;
        });
        return daemon;
    }

    /// <summary>
    /// PostMessage returns the message object to fill, so the payload is set after posting; it is
    /// only read when the message is delivered.
    /// </summary>
    static void Post(MessageDaemon daemon, int v, float delay = 0)
    {
        ((Note)daemon.PostMessage(delay)).v = v;
    }

    [Fact]
    public void ServiceTickDeliversDelayedMessagesOfAutoTickPublishers()
    {
        MessageDaemon daemon = new MessageDaemon(2, typeof(BitMsg));
        List<int> got = new List<int>();
        daemon.RegisterCallback(m => { got.Add(((BitMsg)m).Read<int>()); return true; });
        daemon.EnableAutoTickMsg();
        MessageService.shared.AddPublisher(daemon);
        try
        {
            ((BitMsg)daemon.PostMessage(0.5f)).Write(42);
            // The delay is 0.5: after 0.3 nothing is due, and after the second tick 0.6 has
            // passed, so 42 arrives.
            MessageService.shared.Tick(0.3f);
            Assert.Empty(got);
            MessageService.shared.Tick(0.3f);
            Assert.Equal(new[] { 42 }, got);
        }
        finally
        {
            MessageService.shared.RemovePublisher(daemon);
        }
    }

    [Fact]
    public void EveryRegisteredTypeReadsBackWhatWasWritten()
    {
        BitMsg m = new BitMsg();
        // Write returns the message, so calls chain; the reads below must follow the same order
        // and types.
        m.Write(true).Write('x').Write((byte)200).Write((sbyte)-5).Write((short)-300).Write((ushort)60000)
            .Write(-70000).Write(4000000000u).Write(-5000000000L).Write(ulong.MaxValue).Write(1.5f).Write(2.25).Write("hi");
        Assert.True(m.Read<bool>());
        Assert.Equal('x', m.Read<char>());
        Assert.Equal((byte)200, m.Read<byte>());
        Assert.Equal((sbyte)-5, m.Read<sbyte>());
        Assert.Equal((short)-300, m.Read<short>());
        Assert.Equal((ushort)60000, m.Read<ushort>());
        Assert.Equal(-70000, m.Read<int>());
        Assert.Equal(4000000000u, m.Read<uint>());
        Assert.Equal(-5000000000L, m.Read<long>());
        Assert.Equal(ulong.MaxValue, m.Read<ulong>());
        Assert.Equal(1.5f, m.Read<float>());
        Assert.Equal(2.25, m.Read<double>());
        Assert.Equal("hi", m.Read<string>());

        Vector2 v2 = new Vector2(1, -2);
        Vector3 v3 = new Vector3 { x = 3, y = 4, z = 5 };
        Vector4 v4 = new Vector4 { x = 6, y = 7, z = 8, w = 9 };
        Quaternion q = new Quaternion { x = 0.5f, y = -0.5f, z = 0.25f, w = 1 };
        BitMsg vm = new BitMsg().Write(v2).Write(v3).Write(v4).Write(q);
        Assert.Equal(v2, vm.Read<Vector2>());
        Assert.Equal(v3, vm.Read<Vector3>());
        Assert.Equal(v4, vm.Read<Vector4>());
        Assert.Equal(q, vm.Read<Quaternion>());
    }

    [Fact]
    public void CloneKeepsPayloadAndPositionsAndDisposeClears()
    {
        BitMsg src = new BitMsg { id = 3 };
        src.Write(7).Write(8);
        // Reading 7 moves the read position past the first value before cloning.
        Assert.Equal(7, src.Read<int>());

        // The clone copies id, payload and read position: it reads 8 next, and its extra write of
        // 9 does not reach src, which reads 8 and then 0 at its end.
        BitMsg copy = (BitMsg)src.Clone();
        copy.Write(9);
        Assert.Equal(3, copy.id);
        Assert.Equal(8, copy.Read<int>());
        Assert.Equal(9, copy.Read<int>());
        Assert.Equal(8, src.Read<int>());
        Assert.Equal(0, src.Read<int>());

        // Dispose empties the payload and resets both positions, so the next write is the first
        // value read back.
        src.Dispose();
        src.Write(5);
        Assert.Equal(5, src.Read<int>());
        Assert.Equal(0, src.Read<int>());
    }

    [Fact]
    public void DaemonTickDeliversDueMessagesToHandlersInOrder()
    {
        List<string> got = new List<string>();
        MessageDaemon daemon = NoteDaemon(got);
        // Message 1 waits 0.5 while message 2 has no delay, so the first tick delivers 2 and the
        // second, at 0.6 total, delivers 1.
        Post(daemon, 1, 0.5f);
        Post(daemon, 2);

        daemon.Tick(0.3f);
        Assert.Equal(new[] { "a2", "b2" }, got);
        daemon.Tick(0.3f);
        Assert.Equal(new[] { "a2", "b2", "a1", "b1" }, got);
    }

    [Fact]
    public void FlushEraseAndDiscardChangeWhatIsDelivered()
    {
        List<string> got = new List<string>();
        MessageDaemon daemon = NoteDaemon(got);
        Post(daemon, 3, 5);
        Post(daemon, 4, 9);
        // Flush delivers every pending message at once, ignoring the delays of 5 and 9.
        daemon.Flush();
        Assert.Equal(new[] { "a3", "b3", "a4", "b4" }, got);

        got.Clear();
        Post(daemon, 5, 1);
        Post(daemon, 6, 1);
        Post(daemon, 7, 1);
        // The predicate picks what stays: 5 and 7 return true and are delivered, while 6 is
        // dropped.
        daemon.Erase(m => ((Note)m).v != 6);
        daemon.Flush();
        Assert.Equal(new[] { "a5", "b5", "a7", "b7" }, got);

        got.Clear();
        // Handler b discards the pool while handling 8, so 9 never reaches either handler, even on
        // the later tick.
        Post(daemon, 8);
        Post(daemon, 9);
        daemon.Tick(0.1f);
        daemon.Tick(0.1f);
        Assert.Equal(new[] { "a8", "b8" }, got);
    }

    [Fact]
    public void AMessagePostedFromAHandlerKeepsItsPayloadUntilDue()
    {
        List<string> got = new List<string>();
        MessageDaemon daemon = new MessageDaemon(2, typeof(Note));
        daemon.RegisterCallback(m =>
        {
            got.Add("v" + ((Note)m).v);
            if (((Note)m).v == 1)
            {
                // Posted during delivery of 1 with delay 1, it is not due after a further 0.5 but
                // is due after the next 0.5; arriving as 9 shows that recycling message 1 did not
                // overwrite it.
                Post(daemon, 9, 1f);
            }
            return true;
        });
        Post(daemon, 1);
        daemon.Tick(0.1f);
        daemon.Tick(0.5f);
        Assert.Equal(new[] { "v1" }, got);
        daemon.Tick(0.5f);
        Assert.Equal(new[] { "v1", "v9" }, got);
    }

    [Fact]
    public void ServiceFindsPublishersByIdAndTicksOnlyAutoTickOnes()
    {
        List<string> got = new List<string>();
        MessageDaemon auto = NoteDaemon(got);
        MessageDaemon manual = new MessageDaemon(1, typeof(OtherNote));
        manual.RegisterCallback(m => { got.Add("manual"); return true; });
        auto.EnableAutoTickMsg();
        try
        {
            Assert.True(MessageService.shared.AddPublisher(auto));
            Assert.True(MessageService.shared.AddPublisher(manual));
            // Publishers are looked up by the hash code of the message type they were built with.
            Assert.Same(auto, MessageService.shared.GetMessagePublisher(typeof(Note).GetHashCode()));
            Assert.Same(manual, MessageService.shared.GetMessagePublisher(typeof(OtherNote).GetHashCode()));
            Post(auto, 1);
            // manual was never given auto tick, so the service tick skips it and "manual" is not
            // logged.
            manual.PostMessage(0);
            MessageService.shared.Tick(0.1f);
            Assert.Equal(new[] { "a1", "b1" }, got);
        }
        finally
        {
            MessageService.shared.RemovePublisher(auto);
            MessageService.shared.RemovePublisher(manual);
        }
    }

    [Fact]
    public void AHandlerThatUnregistersItselfLetsLaterHandlersRun()
    {
        List<string> got = new List<string>();
        MessageDaemon daemon = new MessageDaemon(2, typeof(Note));
        // once is declared first so the lambda can refer to itself when unregistering.
        MessagePublisher.HandlerType once = null;
        once = m => { got.Add("once"); daemon.UnregisterCallback(once); return true; };
        daemon.RegisterCallback(once);
        daemon.RegisterCallback(m => { got.Add("b" + ((Note)m).v); return true; });
        Post(daemon, 1);
        Post(daemon, 2);
        daemon.Tick(0.1f);
        // Unregistering inside dispatch still lets b run for 1, and once is gone before message 2.
        Assert.Equal(new[] { "once", "b1", "b2" }, got);
    }
}
