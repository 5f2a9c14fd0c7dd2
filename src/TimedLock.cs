/*
 * Takes a Monitor lock with a time limit and reports where the waiting code was. The lock is
 * released when the returned struct is disposed, usually through a using block. If the lock is not
 * acquired in time, the exception thrown logs the caller's member, file and line, which the
 * compiler supplies through the caller-info attributes declared here.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

using Common;

////--------------------------------------------------------------------------------------------------
namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared in the compiler's own namespace and name, so the compiler fills in the default
    /// parameters below at each call site.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    public sealed class CallerMemberNameAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    public sealed class CallerFilePathAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Parameter, Inherited = false)]
    public sealed class CallerLineNumberAttribute : Attribute
    {
    }
}

////////////////////////////////////////////////////////////////////////////
public struct TimedLock : IDisposable
{
    private object target;
    internal string _memberName;
    internal string _sourceFilePath;
    internal int _sourceLineNumber;

    /// <summary>
    /// Waits at most 10 seconds. On timeout it throws, so the caller never gets a TimedLock it does
    /// not hold.
    /// </summary>
    public static TimedLock Lock(object o, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        TimedLock tl = new TimedLock(o, memberName, sourceFilePath, sourceLineNumber);
        if (!System.Threading.Monitor.TryEnter(o, TimeSpan.FromSeconds(10)))
        {
            throw new LockTimeoutException(ref tl);
        }
        return tl;
    }

    /// <summary>
    /// Same as the first overload, but the caller picks the wait limit.
    /// </summary>
    public static TimedLock Lock(object o, TimeSpan timeout, [CallerMemberName] string memberName = "", [CallerFilePath] string sourceFilePath = "", [CallerLineNumber] int sourceLineNumber = 0)
    {
        TimedLock tl = new TimedLock(o, memberName, sourceFilePath, sourceLineNumber);
        if (!System.Threading.Monitor.TryEnter(o, timeout))
        {
            throw new LockTimeoutException(ref tl);
        }
        return tl;
    }

    private TimedLock(object o, string memberName, string sourceFilePath, int sourceLineNumber)
    {
        target = o;
        _memberName = memberName;
        _sourceFilePath = sourceFilePath;
        _sourceLineNumber = sourceLineNumber;
    }

    /// <summary>
    /// Call once for each successful Lock, from the thread that took the lock, because Monitor.Exit
    /// requires the calling thread to own the lock.
    /// </summary>
    public void Dispose()
    {
        System.Threading.Monitor.Exit(target);
    }
}
//////////////////////////////////////////////////////////////////////////
public class LockTimeoutException : ApplicationException
{
    /// <summary>
    /// Writes the error to the log as soon as it is constructed, before it is thrown.
    /// </summary>
    public LockTimeoutException(ref TimedLock tl)
        : base("Timeout waiting for lock")
    {
        ULogFile.sharedInstance.LogError<string, string, int>("throw LockTimeoutException!\nName = {0}, File = {1}, Line = {2}", tl._memberName, tl._sourceFilePath, tl._sourceLineNumber);
    }
}
////--------------------------------------------------------------------------------------------------
