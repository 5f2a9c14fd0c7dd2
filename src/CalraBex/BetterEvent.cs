/*
 * Provides multicast event structs for zero to four arguments, stored as a List of delegates
 * rather than one combined delegate. Handlers are added and removed with + and -, which work on a
 * copy of the struct and return it, so the result has to be assigned back, as += and -= do. Invoke
 * calls each non-null entry in order, discards any exception a handler throws, and counts its own
 * nesting depth. Removing while an Invoke is running only nulls the matching entries and records
 * the lowest nulled position, and the outermost Invoke compacts the list as it returns. The
 * implicit bool conversion reports whether any entry is stored.
 */
using System;
using System.Collections.Generic;

namespace CalraBex
{
    /// <summary>
    /// The List reference is shared between copies of the struct, while m_recurCallDepth and
    /// m_indexFirstNull belong to each copy, so counter changes only last on the copy that is
    /// stored back.
    /// </summary>
    public struct BetterEvent
    {
        //////////////////////////////////////////////////////////////////////////
        private List<Action> m_calleeList;
        /// <summary>
        /// Number of Invoke calls on this value currently in progress, nested ones included.
        /// </summary>
        private int m_recurCallDepth;
        /// <summary>
        /// One more than the lowest index nulled during an Invoke, so 0 means nothing waits to be
        /// compacted; for example nulling index 2 stores 3.
        /// </summary>
        private int m_indexFirstNull;

        //////////////////////////////////////////////////////////////////////////
        public static implicit operator bool(BetterEvent exists)
        {
            // Entries nulled during an Invoke still count until compaction, so this can be true
            // while no live handler remains.
            return exists.m_calleeList != null
                && exists.m_calleeList.Count > 0;
        }
        //////////////////////////////////////////////////////////////////////////
        public static BetterEvent operator +(BetterEvent lhs, Action rhs)
        {
            // lhs is a copy, so the change reaches the caller only through the returned value.
            lhs.slot += rhs;
            return lhs;
        }
        public static BetterEvent operator -(BetterEvent lhs, Action rhs)
        {
            lhs.slot -= rhs;
            return lhs;
        }
        //////////////////////////////////////////////////////////////////////////
        private event Action slot
        {
            add
            {
                // Null handlers are ignored, and the list is created on the first real add.
                if (value != null)
                {
                    if (m_calleeList == null)
                        m_calleeList = new List<Action>(1);
                    // Duplicates are allowed, and a handler added during Invoke runs later in the
                    // same pass because the loop rereads Count.
                    m_calleeList.Add(value);
                }
            }
            remove
            {
                if (value != null)
                {
                    List<Action> calleeList = m_calleeList;
                    if (calleeList != null)
                    {
                        // While an Invoke is iterating, entries are nulled in place instead of
                        // removed, so indexes in the running loop do not shift.
                        if (m_recurCallDepth > 0)
                        {
                            // Every equal entry is nulled here, while the List.Remove path below
                            // removes only the first match.
                            for (int i = 0, count = calleeList.Count; i < count; ++i)
                            {
                                if (calleeList[i] != null && calleeList[i].Equals(value))
                                {
                                    calleeList[i] = null;
                                    // Keeps the lowest nulled index plus one.
                                    if (m_indexFirstNull == 0 || i < m_indexFirstNull)
                                        m_indexFirstNull = i + 1;
                                }
                            }
                        }
                        else
                        {
                            // Outside Invoke the handler is removed at once; List.Remove uses
                            // delegate equality, so an equal delegate created elsewhere also
                            // matches.
                            calleeList.Remove(value);
                        }
                    }
                }
            }
        }

        public void Invoke()
        {
            // Held locally so a Reset from inside a handler does not change the list being looped
            // over.
            List<Action> calleeList = m_calleeList;
            if (calleeList != null)
            {
                try
                {
                    // The matching decrement sits in the finally block, so the depth is restored
                    // however the loop ends.
                    ++m_recurCallDepth;
                    for (int i = 0; i < calleeList.Count; ++i)
                    {
                        if (calleeList[i] != null)
                        {
                            // A handler that throws is caught and ignored, and the remaining
                            // handlers still run.
                            try
                            {
                                calleeList[i].Invoke();
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                finally
                {
                    --m_recurCallDepth;
                    // Only the outermost Invoke compacts, so nested calls never see the list
                    // shrink under their own loops.
                    if (m_indexFirstNull > 0 && m_recurCallDepth == 0 && calleeList.Count > 0)
                    {
                        int countNullElements = 0;

                        // Scanning starts at the recorded lowest nulled index rather than at 0.
                        int iFirstNull = m_indexFirstNull - 1;
                        for (int count = calleeList.Count; iFirstNull < count; ++iFirstNull)
                        {
                            if (calleeList[iFirstNull] == null)
                            {
                                // iNotNull is the write position and iFirstNull the read position;
                                // live entries are moved down over the nulls, keeping their order.
                                int iNotNull = iFirstNull++;
                                for (; iFirstNull < count; ++iFirstNull)
                                {
                                    if (calleeList[iFirstNull] != null)
                                        calleeList[iNotNull++] = calleeList[iFirstNull];
                                }

                                // Example: entries A, null, B, null, C with the lowest null at 1;
                                // B moves to 1, C to 2, iNotNull ends at 3, and RemoveRange(3, 2)
                                // leaves A, B, C.
                                countNullElements = count - iNotNull;
                                calleeList.RemoveRange(iNotNull, countNullElements);
                                break;
                            }
                        }
                        // Cleared after compaction so the next Invoke scans nothing unless more
                        // removals happen.
                        m_indexFirstNull = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Drops all handlers; the depth is kept, so a call from inside Invoke still returns it to zero.
        /// </summary>
        public void Reset()
        {
            m_calleeList = null;
            m_indexFirstNull = 0;
        }
    }

    /// <summary>
    /// Same scheme for one argument: handlers live in m_calleeList, and removals made during Invoke
    /// are deferred by nulling.
    /// </summary>
    public struct BetterEvent<T>
    {
        //////////////////////////////////////////////////////////////////////////
        private List<Action<T>> m_calleeList;
        private int m_recurCallDepth;
        private int m_indexFirstNull;
        //////////////////////////////////////////////////////////////////////////
        public static BetterEvent<T> operator +(BetterEvent<T> lhs, Action<T> rhs)
        {
            lhs.slot += rhs;
            return lhs;
        }

        public static BetterEvent<T> operator -(BetterEvent<T> lhs, Action<T> rhs)
        {
            lhs.slot -= rhs;
            return lhs;
        }

        public static implicit operator bool(BetterEvent<T> exists)
        {
            return exists.m_calleeList != null
                && exists.m_calleeList.Count > 0;
        }

        private event Action<T> slot
        {
            add
            {
                // A null Action<T> is ignored, and the list is created lazily on the first add.
                if (value != null)
                {
                    if (m_calleeList == null)
                        m_calleeList = new List<Action<T>>(1);
                    m_calleeList.Add(value);
                }
            }
            remove
            {
                if (value != null)
                {
                    List<Action<T>> calleeList = m_calleeList;
                    if (calleeList != null)
                    {
                        // A depth above zero means a loop is iterating the list, so removal only
                        // nulls entries.
                        if (m_recurCallDepth > 0)
                        {
                            for (int i = 0, count = calleeList.Count; i < count; ++i)
                            {
                                if (calleeList[i] != null && calleeList[i].Equals(value))
                                {
                                    calleeList[i] = null;
                                    if (m_indexFirstNull == 0 || i < m_indexFirstNull)
                                        m_indexFirstNull = i + 1;
                                }
                            }
                        }
                        else
                        {
                            // No Invoke is running, so the first equal handler is removed
                            // immediately.
                            calleeList.Remove(value);
                        }
                    }
                }
            }
        }

        public void Invoke(T arg)
        {
            List<Action<T>> calleeList = m_calleeList;
            if (calleeList != null)
            {
                try
                {
                    ++m_recurCallDepth;
                    for (int i = 0; i < calleeList.Count; ++i)
                    {
                        if (calleeList[i] != null)
                        {
                            try
                            {
                                // Each handler receives the same arg; an exception from one is
                                // swallowed and the loop continues.
                                calleeList[i](arg);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                finally
                {
                    --m_recurCallDepth;
                    // Compaction waits until the outermost call returns and the depth is back to
                    // zero.
                    if (m_indexFirstNull > 0 && m_recurCallDepth == 0 && calleeList.Count > 0)
                    {
                        int countNullElements = 0;

                        int iFirstNull = m_indexFirstNull - 1;
                        for (int count = calleeList.Count; iFirstNull < count; ++iFirstNull)
                        {
                            if (calleeList[iFirstNull] == null)
                            {
                                int iNotNull = iFirstNull++;
                                for (; iFirstNull < count; ++iFirstNull)
                                {
                                    if (calleeList[iFirstNull] != null)
                                        calleeList[iNotNull++] = calleeList[iFirstNull];
                                }

                                countNullElements = count - iNotNull;
                                // Trims the tail left over after live entries were moved forward.
                                calleeList.RemoveRange(iNotNull, countNullElements);
                                break;
                            }
                        }
                        m_indexFirstNull = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Drops all handlers and any pending compaction; m_recurCallDepth is kept, as in
        /// BetterEvent.
        /// </summary>
        public void Reset()
        {
            m_calleeList = null;
            m_indexFirstNull = 0;
        }
    }

    /// <summary>
    /// Two-argument variant with the same add, deferred remove and compaction rules.
    /// </summary>
    public struct BetterEvent<T1, T2>
    {
        //////////////////////////////////////////////////////////////////////////
        private List<Action<T1, T2>> m_calleeList;
        private int m_recurCallDepth;
        private int m_indexFirstNull;
        //////////////////////////////////////////////////////////////////////////
        public static BetterEvent<T1, T2> operator +(BetterEvent<T1, T2> lhs, Action<T1, T2> rhs)
        {
            // Returns the modified copy; with += the compiler writes it back to the field or
            // variable.
            lhs.slot += rhs;
            return lhs;
        }

        public static BetterEvent<T1, T2> operator -(BetterEvent<T1, T2> lhs, Action<T1, T2> rhs)
        {
            lhs.slot -= rhs;
            return lhs;
        }

        public static implicit operator bool(BetterEvent<T1, T2> exists)
        {
            // True when at least one entry, live or nulled, is stored.
            return exists.m_calleeList != null
                && exists.m_calleeList.Count > 0;
        }

        private event Action<T1, T2> slot
        {
            add
            {
                if (value != null)
                {
                    if (m_calleeList == null)
                        m_calleeList = new List<Action<T1, T2>>(1);
                    m_calleeList.Add(value);
                }
            }
            remove
            {
                if (value != null)
                {
                    List<Action<T1, T2>> calleeList = m_calleeList;
                    if (calleeList != null)
                    {
                        if (m_recurCallDepth > 0)
                        {
                            for (int i = 0, count = calleeList.Count; i < count; ++i)
                            {
                                if (calleeList[i] != null && calleeList[i].Equals(value))
                                {
                                    calleeList[i] = null;
                                    // Only lowers the marker, so a later removal at a higher index
                                    // keeps the earlier start point; nulling index 4 then index 1
                                    // leaves 2.
                                    if (m_indexFirstNull == 0 || i < m_indexFirstNull)
                                        m_indexFirstNull = i + 1;
                                }
                            }
                        }
                        else
                        {
                            calleeList.Remove(value);
                        }
                    }
                }
            }
        }

        public void Invoke(T1 arg1, T2 arg2)
        {
            List<Action<T1, T2>> calleeList = m_calleeList;
            if (calleeList != null)
            {
                try
                {
                    ++m_recurCallDepth;
                    for (int i = 0; i < calleeList.Count; ++i)
                    {
                        if (calleeList[i] != null)
                        {
                            try
                            {
                                // Both arguments are passed unchanged to every live handler.
                                calleeList[i](arg1, arg2);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                finally
                {
                    --m_recurCallDepth;
                    if (m_indexFirstNull > 0 && m_recurCallDepth == 0 && calleeList.Count > 0)
                    {
                        int countNullElements = 0;

                        int iFirstNull = m_indexFirstNull - 1;
                        for (int count = calleeList.Count; iFirstNull < count; ++iFirstNull)
                        {
                            if (calleeList[iFirstNull] == null)
                            {
                                // Each later live entry is copied down to the first free slot.
                                int iNotNull = iFirstNull++;
                                for (; iFirstNull < count; ++iFirstNull)
                                {
                                    if (calleeList[iFirstNull] != null)
                                        calleeList[iNotNull++] = calleeList[iFirstNull];
                                }

                                countNullElements = count - iNotNull;
                                calleeList.RemoveRange(iNotNull, countNullElements);
                                break;
                            }
                        }
                        m_indexFirstNull = 0;
                    }
                }
            }
        }

        /// <summary>
        /// As in the other variants, Reset leaves the depth counter untouched.
        /// </summary>
        public void Reset()
        {
            m_calleeList = null;
            m_indexFirstNull = 0;
        }
    }

    /// <summary>
    /// Three-argument variant whose storage and invocation match the other BetterEvent structs.
    /// </summary>
    public struct BetterEvent<T1, T2, T3>
    {
        //////////////////////////////////////////////////////////////////////////
        private List<Action<T1, T2, T3>> m_calleeList;
        private int m_recurCallDepth;
        private int m_indexFirstNull;
        //////////////////////////////////////////////////////////////////////////
        public static BetterEvent<T1, T2, T3> operator +(BetterEvent<T1, T2, T3> lhs, Action<T1, T2, T3> rhs)
        {
            lhs.slot += rhs;
            return lhs;
        }

        public static BetterEvent<T1, T2, T3> operator -(BetterEvent<T1, T2, T3> lhs, Action<T1, T2, T3> rhs)
        {
            lhs.slot -= rhs;
            return lhs;
        }

        public static implicit operator bool(BetterEvent<T1, T2, T3> exists)
        {
            return exists.m_calleeList != null
                && exists.m_calleeList.Count > 0;
        }

        private event Action<T1, T2, T3> slot
        {
            add
            {
                if (value != null)
                {
                    if (m_calleeList == null)
                        m_calleeList = new List<Action<T1, T2, T3>>(1);
                    m_calleeList.Add(value);
                }
            }
            remove
            {
                if (value != null)
                {
                    List<Action<T1, T2, T3>> calleeList = m_calleeList;
                    if (calleeList != null)
                    {
                        // Deferred path: entries are nulled so Invoke's index i keeps pointing at
                        // the right handler.
                        if (m_recurCallDepth > 0)
                        {
                            for (int i = 0, count = calleeList.Count; i < count; ++i)
                            {
                                if (calleeList[i] != null && calleeList[i].Equals(value))
                                {
                                    calleeList[i] = null;
                                    if (m_indexFirstNull == 0 || i < m_indexFirstNull)
                                        m_indexFirstNull = i + 1;
                                }
                            }
                        }
                        else
                        {
                            calleeList.Remove(value);
                        }
                    }
                }
            }
        }

        public void Invoke(T1 arg1, T2 arg2, T3 arg3)
        {
            List<Action<T1, T2, T3>> calleeList = m_calleeList;
            if (calleeList != null)
            {
                try
                {
                    ++m_recurCallDepth;
                    // Count is read on every iteration, so handlers appended during the call are
                    // reached in this pass.
                    for (int i = 0; i < calleeList.Count; ++i)
                    {
                        if (calleeList[i] != null)
                        {
                            try
                            {
                                calleeList[i](arg1, arg2, arg3);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                finally
                {
                    --m_recurCallDepth;
                    // No compaction when nothing was nulled, while an outer Invoke is still
                    // running, or when the list is empty.
                    if (m_indexFirstNull > 0 && m_recurCallDepth == 0 && calleeList.Count > 0)
                    {
                        int countNullElements = 0;

                        int iFirstNull = m_indexFirstNull - 1;
                        for (int count = calleeList.Count; iFirstNull < count; ++iFirstNull)
                        {
                            if (calleeList[iFirstNull] == null)
                            {
                                int iNotNull = iFirstNull++;
                                for (; iFirstNull < count; ++iFirstNull)
                                {
                                    if (calleeList[iFirstNull] != null)
                                        calleeList[iNotNull++] = calleeList[iFirstNull];
                                }

                                countNullElements = count - iNotNull;
                                // Removes the slots left at the end once the live entries have
                                // been shifted down.
                                calleeList.RemoveRange(iNotNull, countNullElements);
                                break;
                            }
                        }
                        m_indexFirstNull = 0;
                    }
                }
            }
        }

        public void Reset()
        {
            // Clears handlers and the compaction marker but not the depth.
            m_calleeList = null;
            m_indexFirstNull = 0;
        }
    }

    /// <summary>
    /// Four-argument variant with identical storage and invocation rules.
    /// </summary>
    public struct BetterEvent<T1, T2, T3, T4>
    {
        //////////////////////////////////////////////////////////////////////////
        private List<Action<T1, T2, T3, T4>> m_calleeList;
        private int m_recurCallDepth;
        private int m_indexFirstNull;
        //////////////////////////////////////////////////////////////////////////
        public static BetterEvent<T1, T2, T3, T4> operator +(BetterEvent<T1, T2, T3, T4> lhs, Action<T1, T2, T3, T4> rhs)
        {
            lhs.slot += rhs;
            return lhs;
        }

        public static BetterEvent<T1, T2, T3, T4> operator -(BetterEvent<T1, T2, T3, T4> lhs, Action<T1, T2, T3, T4> rhs)
        {
            lhs.slot -= rhs;
            return lhs;
        }

        public static implicit operator bool(BetterEvent<T1, T2, T3, T4> exists)
        {
            return exists.m_calleeList != null
                && exists.m_calleeList.Count > 0;
        }

        private event Action<T1, T2, T3, T4> slot
        {
            add
            {
                if (value != null)
                {
                    if (m_calleeList == null)
                        m_calleeList = new List<Action<T1, T2, T3, T4>>(1);
                    m_calleeList.Add(value);
                }
            }
            remove
            {
                if (value != null)
                {
                    List<Action<T1, T2, T3, T4>> calleeList = m_calleeList;
                    if (calleeList != null)
                    {
                        // A removal during Invoke, including one made by the handler being run,
                        // only nulls entries.
                        if (m_recurCallDepth > 0)
                        {
                            for (int i = 0, count = calleeList.Count; i < count; ++i)
                            {
                                if (calleeList[i] != null && calleeList[i].Equals(value))
                                {
                                    calleeList[i] = null;
                                    if (m_indexFirstNull == 0 || i < m_indexFirstNull)
                                        m_indexFirstNull = i + 1;
                                }
                            }
                        }
                        else
                        {
                            calleeList.Remove(value);
                        }
                    }
                }
            }
        }

        public void Invoke(T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            List<Action<T1, T2, T3, T4>> calleeList = m_calleeList;
            if (calleeList != null)
            {
                try
                {
                    ++m_recurCallDepth;
                    for (int i = 0; i < calleeList.Count; ++i)
                    {
                        if (calleeList[i] != null)
                        {
                            try
                            {
                                // An exception from one handler does not stop the rest from
                                // running.
                                calleeList[i](arg1, arg2, arg3, arg4);
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
                finally
                {
                    --m_recurCallDepth;
                    // Runs only once the outermost Invoke ends and at least one entry was nulled.
                    if (m_indexFirstNull > 0 && m_recurCallDepth == 0 && calleeList.Count > 0)
                    {
                        int countNullElements = 0;

                        int iFirstNull = m_indexFirstNull - 1;
                        for (int count = calleeList.Count; iFirstNull < count; ++iFirstNull)
                        {
                            if (calleeList[iFirstNull] == null)
                            {
                                int iNotNull = iFirstNull++;
                                for (; iFirstNull < count; ++iFirstNull)
                                {
                                    if (calleeList[iFirstNull] != null)
                                        calleeList[iNotNull++] = calleeList[iFirstNull];
                                }

                                countNullElements = count - iNotNull;
                                // Removes the count minus iNotNull slots left after the live
                                // entries were shifted down.
                                calleeList.RemoveRange(iNotNull, countNullElements);
                                break;
                            }
                        }
                        m_indexFirstNull = 0;
                    }
                }
            }
        }

        public void Reset()
        {
            // Clears handlers and the compaction marker, leaving the depth counter as is.
            m_calleeList = null;
            m_indexFirstNull = 0;
        }
    }
}
