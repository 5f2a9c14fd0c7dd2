/*
 * Checks that BetterEvent and BetterEvent<int> run handlers in the order they were added and keep
 * going when a handler throws, without Invoke itself throwing. They also let a handler remove
 * itself mid-invoke without the next handler being skipped, and they stay usable after Reset is
 * called from inside an invoke.
 */
using System;
using System.Collections.Generic;
using CalraBex;
using Xunit;

public class BetterEventTests
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so each test starts with these fields at
    /// their default.
    /// </summary>
    private BetterEvent m_event;
    private BetterEvent<int> m_intEvent;

    [Fact]
    public void HandlersRunInOrderPastThrowsAndSelfRemoval()
    {
        List<string> log = new List<string>();
        Action once = null;
        once = () => { log.Add("once"); m_event -= once; };
        m_event += () => log.Add("a");
        m_event += once;
        m_event += () => throw new InvalidOperationException();
        m_event += () => log.Add("b");

        m_event.Invoke();
        m_event.Invoke();
        // The first invoke runs a, then once (which removes itself), then the throwing handler,
        // then b. In the second invoke once is gone, so only a and b run.
        Assert.Equal(new[] { "a", "once", "b", "a", "b" }, log);
    }

    [Fact]
    public void GenericEventPassesItsArgumentWithTheSameRules()
    {
        List<string> log = new List<string>();
        Action<int> once = null;
        once = x => { log.Add("once" + x); m_intEvent -= once; };
        m_intEvent += once;
        m_intEvent += x => throw new InvalidOperationException();
        m_intEvent += x => log.Add("a" + x);

        m_intEvent.Invoke(1);
        m_intEvent.Invoke(2);
        Assert.Equal(new[] { "once1", "a1", "a2" }, log);
    }

    [Fact]
    public void ResetDuringInvokeKeepsLaterSelfRemovalFromSkippingHandlers()
    {
        List<string> log = new List<string>();
        m_event += () => m_event.Reset();
        m_event.Invoke();

        Action once = null;
        once = () => { log.Add("once"); m_event -= once; };
        m_event += once;
        m_event += () => log.Add("b");
        m_event.Invoke();
        m_event.Invoke();
        // After the reset, once removes itself on its first invoke, yet b still runs on that
        // invoke and on the next.
        Assert.Equal(new[] { "once", "b", "b" }, log);
    }
}
