/*
 * Checks that a lock taken with TimedLock makes another thread's attempt fail with
 * LockTimeoutException after a 50 ms wait, and that disposing the handle releases the lock.
 */
using System;
using System.Threading;
using Xunit;

public class TimedLockTests
{
    static Exception LockOnOtherThread(object gate)
    {
        Exception caught = null;
        // The attempt runs on a separate thread so the lock is not requested by the thread that
        // holds it; Join ensures caught is set before it is returned.
        Thread thread = new Thread(() =>
        {
            try
            {
                TimedLock.Lock(gate, TimeSpan.FromMilliseconds(50)).Dispose();
            }
            catch (Exception e)
            {
                caught = e;
            }
        });
        thread.Start();
        thread.Join();
        return caught;
    }

    [Fact]
    public void HeldLockTimesOutOtherThreadsUntilDisposed()
    {
        object gate = new object();
        using (TimedLock.Lock(gate))
        {
            Assert.IsType<LockTimeoutException>(LockOnOtherThread(gate));
        }
        // Once the handle is disposed, the other thread takes and releases the lock without error.
        Assert.Null(LockOnOtherThread(gate));
    }
}
