/*
 * Keeps values under keys and frees those left unused for long enough, in generations. Each Item
 * records when it was last touched and how long it has lived; lookups and overwrites touch it, and
 * the generation strategy promotes it so that older items must stay idle longer before they can
 * go. Sweep, called by Get and TryGetValue unless told not to, waits for the sweeping strategy's
 * interval, then walks the dictionary, asks each item and the optional collectable callback
 * whether it may go, passes freed values to the optional release callback and removes their keys
 * after the walk. Immortal counts and the sweep-enable flag hold items or sweeps back.
 */
using System;
using Common.Collections.Generic;

namespace Common
{

    //!
    //! \brief 数据缓存器,自动回收指定时间内未使用的数据
    //!
    public class DataCache<TKey, TValue>
    {
        /// <summary>
        /// Per-key record: the value plus the timing state that Touch updates and Collectable
        /// reads. Add and Set create items, passing the owning cache so Touch can reach its
        /// generation strategy.
        /// </summary>
        public class Item
        {
			internal Item(TValue source, DataCache<TKey, TValue> _owner)
            {
                owner = _owner;
                Assign(source);
            }

            /// <summary>
            /// Milliseconds from GcGenerationStrategy.Now; the generation strategy compares it with
            /// the current time to judge idleness.
            /// </summary>
            internal int lastTouchedTime;      // 最后的访问时间
            /// <summary>
            /// Time from Assign or the last reset up to the most recent touch, built up one gap at
            /// a time in Touch; it does not grow between touches.
            /// </summary>
            internal int livedTime;            // 已存活时间
            internal int generation;           // 代Index

            /// <summary>
            /// Counts above zero keep the item unless the sweep level is NoCare or above;
            /// decrements may take it below zero, which counts as unprotected.
            /// </summary>
            internal int immortalCount;       // 不朽引用计数
            /// <summary>
            /// Set by every Touch and cleared by the next Collectable call, so a touched item
            /// survives exactly one sweep check.
            /// </summary>
            internal bool skipNextGC;          // 最后被插队的

            internal TValue value = default(TValue);
            internal DataCache<TKey, TValue> owner;

            public int Generation
            {
                get { return generation; }
            }
            // business
            internal void Assign(TValue source, int gen = 1, int now = 0)
            {
                // A now of zero or less means read the clock here; the constructor relies on this
                // by passing only the value.
                if (now <= 0) now = GcGenerationStrategy.Now();
                value = source;
                generation = gen;
                lastTouchedTime = now;
                livedTime = 0;
            }
            internal void ResetGeneration()
            {
                generation = 1;
                lastTouchedTime = GcGenerationStrategy.Now();
                livedTime = 0;
            }
            // mark Touch
            internal void Touch()
            {
                int now = GcGenerationStrategy.Now();
                int freezeTime = now - lastTouchedTime;
                lastTouchedTime = now;
                livedTime += freezeTime;
                skipNextGC = true;
                // Promotion uses the accumulated lived time, at most one step per touch: with the
                // shared strategy an item at generation 1 moves to 2 once livedTime exceeds 60000,
                // and to 3 once it exceeds 120000; the generation never goes past the strategy's
                // maximum.
                if (owner._gen.NextGeneration(generation, livedTime))
                {
                    if (generation + 1 <= owner._gen.GetMaxGenerationCount()) ++generation;
                }
            }
            internal bool Collectable(DataCacheSweepLevel level)
            {
                // The flag is read and reset before any early return, so each call uses up one
                // touch mark whatever the outcome.
                bool last = skipNextGC;
                skipNextGC = false;                         // 重置
                if (immortalCount <= 0 || level >= DataCacheSweepLevel.NoCare)
                {
                    if (false == last)               // last 是 touched
                    {
                        // Harsh or higher frees any unmarked, unprotected item regardless of age;
                        // below that the generation strategy decides from generation and last
                        // touch, e.g. generation 2 untouched for over 120000 ms with the shared
                        // strategy.
                        return (level >= DataCacheSweepLevel.Harsh || owner._gen.Collectable(generation, lastTouchedTime));
                    }
                }
                return false;
            }
            internal CacheValueInfo ExtractInfo()
            {
                // key and refCount are left at their defaults; Clear(func) fills in key itself.
                return new CacheValueInfo() { value = value, lastTouchedTime = lastTouchedTime, livedTime = livedTime, generation = generation, immortalCount = immortalCount };
            }
        };

        /// <summary>
        /// Snapshot of an item's state handed to callers and to the Clear(func) predicate; changing
        /// its fields does not change the item.
        /// </summary>
        public struct CacheValueInfo
        {
            public TKey key;
            public TValue value;
            public int lastTouchedTime;
            public int livedTime;
            public int generation;
            public int immortalCount;
            public int refCount;
        };

        /// <summary>
        /// Decides when a default-level sweep may run; the constructor makes sure it is set.
        /// </summary>
        private IGcSweepingStrategy _sweeper;
        /// <summary>
        /// Supplies promotion and age rules; the shared instance when none is given.
        /// </summary>
        private IGcGenerationStrategy _gen;
        /// <summary>
        /// Optional; receives values that leave the cache through Remove, Set, either Clear or a
        /// sweep.
        /// </summary>
        private Action<TValue> _releaseValueFunc;
        /// <summary>
        /// Optional veto on sweep collection; see _DoSweep for how its flags are read.
        /// </summary>
        private Func<TValue, DataCacheCollectableFlag> _collectableFunc;

        /// <summary>
        /// Created on first write through tank and set back to null by Clear, so reads check it for
        /// null instead of allocating.
        /// </summary>
        private Dictionary<TKey, Item> _tank;
        private Dictionary<TKey, Item> tank
        {
            get
            {
                if (_tank == null)
                {
                    _tank = new Dictionary<TKey, Item>();
                }
                return _tank;
            }
        }
        private bool _sweepEnabled = true;



        /// <summary>
        /// A negative interval, and zero through GcSweepingStrategy's own check, give the default
        /// 8000 ms; the interval is ignored when a sweeper is passed in.
        /// </summary>
        public DataCache(int sweepIntervalMS = -1, IGcSweepingStrategy sweeper = null, IGcGenerationStrategy gen = null, Action<TValue> valueReleaser = null, Func<TValue, DataCacheCollectableFlag> collectableFunc = null)
        {
            _sweeper = sweeper;
            _releaseValueFunc = valueReleaser;
            _collectableFunc = collectableFunc;
            if (_sweeper == null)
            {
                if (sweepIntervalMS < 0)
                {
                    sweepIntervalMS = GcSweepingStrategy.DefaultInterval;
                }
                _sweeper = new GcSweepingStrategy(sweepIntervalMS);
            }
            _gen = gen == null ? GcGenerationStrategy.sharedInstance : gen;
        }

        /// <summary>
        /// Lookup that touches the found item, so the lookup also counts as a use and gives it the
        /// skip mark for the next sweep.
        /// </summary>
        private Item GetItem(TKey key)
        {
            Item item = null;
            if (_tank != null && _tank.TryGetValue(key, out item))
            {
                item.Touch();
                return item;
            }
            return null;
        }

        private void _ReleaseValue(TValue value)
        {
            if (null != _releaseValueFunc)
            {
                _releaseValueFunc(value);
                value = default(TValue);
            }
        }
        /// <summary>
        /// Runs one collection pass at the given level and returns how many keys were removed. Keys
        /// are gathered during the walk and removed after it; the first goes into removeKey and
        /// later ones into _removeList, so the list is allocated only when two or more items go in
        /// one pass.
        /// </summary>
        private int _DoSweep(DataCacheSweepLevel level)
        {
            int releaseCount = 0;
            if (_tank != null)
            {
                try
                {
                    Dictionary<TKey, Item>.Iterator itBegin = _tank.Begin();
                    Dictionary<TKey, Item>.Iterator itEnd = _tank.End();
                    bool termFlag = false;
                    TKey removeKey = default(TKey);
                    bool removeValid = false;
                    while (itBegin != itEnd && !termFlag)
                    {
                        try
                        {
                            // The finally below advances the iterator even when continue skips the
                            // rest, so every item is visited once.
                            if (itBegin.Value.Collectable(level))
                            {
                                if (null != _collectableFunc)
                                {
                                    // A result other than Unspecific is read as flags:
                                    // BreakCollect ends the walk after this item, No keeps the
                                    // item, and Touching together with No also touches it so it
                                    // survives the next check too. BreakCollect without No still
                                    // collects this item.
                                    DataCacheCollectableFlag result = _collectableFunc(itBegin.Value.value);
                                    if (result != DataCacheCollectableFlag.Unspecific)
                                    {
                                        if (0 != (result & DataCacheCollectableFlag.BreakCollect))
                                        {
                                            termFlag = true;
                                        }
                                        if (0 != (result & DataCacheCollectableFlag.No))
                                        {
                                            if (0 != (result & DataCacheCollectableFlag.Touching))
                                            {
                                                itBegin.Value.Touch();
                                            }
                                            continue;
                                        }
                                    }
                                }
                                // The value is released now, but its key leaves the dictionary
                                // only after the walk.
                                _ReleaseValue(itBegin.Value.value);
                                if (false == removeValid)
                                {
                                    removeValid = true;
                                    removeKey = itBegin.Key;
                                }
                                else
                                {
                                    if (_removeList == null)
                                    {
                                        _removeList = new System.Collections.Generic.List<TKey>();
                                    }
                                    _removeList.Add(itBegin.Key);
                                }
                            }
                        }
                        finally
                        {
                            itBegin.Next();
                        }
                    }
                    if (removeValid)
                    {
                        if (_tank.Remove(removeKey))
                        {
                            ++releaseCount;
                        }
                    }
                    if (null != _removeList)
                    {
                        for (int i = 0; i < _removeList.Count; ++i)
                        {
                            if (_tank.Remove(_removeList[i]))
                            {
                                ++releaseCount;
                            }
                        }
                    }
                }
                finally
                {
                    // The list is kept for reuse by later sweeps but emptied even if a callback
                    // throws.
                    if (null != _removeList)
                    {
                        _removeList.Clear();
                    }
                }
            }
            return releaseCount;
        }
        private System.Collections.Generic.List<TKey> _removeList;

        /// <summary>
        /// Key at the iterator's first position, or default when the cache is empty or was cleared;
        /// the iterator converts to bool to signal a valid position.
        /// </summary>
        public TKey GetFirst()
        {
            if (_tank == null)
            {
                return default(TKey);
            }
            Dictionary<TKey, Item>.Iterator itBegin = _tank.Begin();
            return (bool)itBegin ? itBegin.Key : default(TKey);
        }

        //! \brief 增加引用计数，有此引用计数时，缓存器不会自动回收数据
        public bool IncreaseImmortalCount(TKey key)
        {
            // Found through GetItem, so raising the count also touches the item.
            Item item = GetItem(key);
            if (item != null)
            {
                ++item.immortalCount;
                return true;
            }
            return false;
        }

        //! \brief 减少引用计数
        public bool DecreaseImmortalCount(TKey key)
        {
            // Also touches the item, so even dropping the last protection keeps it for one more
            // sweep check.
            Item item = GetItem(key);
            if (item != null)
            {
                --item.immortalCount;
                return true;
            }
            return false;
        }

        //! \brief 获取指定ID数据,默认进行情理
        public TValue Get(TKey key, bool sweep = true)
        {
            // The item is touched before the sweep runs, so the value just read carries the skip
            // mark and is not collected by it; a missing key still triggers the sweep.
            Item item = GetItem(key);
            TValue t = (item == null) ? default(TValue) : item.value;
            if (sweep)
            {
                Sweep();
            }
            return t;
        }

        //! \brief 移除指定ID的数据
        public bool Remove(TKey key)
        {
            // The release callback runs before removal, and the result is whatever the
            // dictionary's Remove reports.
            Item item = null;
            if (_tank != null && _tank.TryGetValue(key, out item))
            {
                if (null != _releaseValueFunc)
                {
                    _releaseValueFunc(item.value);
                }
                return _tank.Remove(key);
            }
            return false;
        }

        //! \brief 添加数据，已有数据时不覆盖
        public bool Add(TKey key, TValue value)
        {
            Dictionary<TKey, Item> t = tank;
            Item item = null;
            // An existing key keeps its old value; the call only touches it and returns false.
            if (t.TryGetValue(key, out item))
            {
                item.Touch();
                return false;
            }
            item = new Item(value, this);
            t.Add(key, item);
            return true;
        }

        //! \brief 设置数据，覆盖既有数据
        public bool Set(TKey key, TValue value)
        {
            // Always returns true, whether it replaces or inserts; a replaced item keeps its
            // generation and timing and is touched.
            Dictionary<TKey, Item> t = tank;
            Item item = null;
            if (t.TryGetValue(key, out item))
            {
                // The old value is passed to the release callback unless it is set again.
                if (!Equals(item.value, value))
                    _ReleaseValue(item.value);
                item.value = value;
                item.Touch();
                return true;
            }
            item = new Item(value, this);
            t.Add(key, item);
            return true;
        }

        //! \brief 获取item内的数据，并返回相关的信息
        public bool TryGetValueInfo(TKey key, out CacheValueInfo value)
        {
            // Reads without touching the item and without sweeping, so collection timing stays as
            // it was.
            if (_tank != null)
            {
                Item item = null;
                if (_tank.TryGetValue(key, out item))
                {
                    value = item.ExtractInfo();
                    return true;
                }
            }
            value = default(CacheValueInfo);
            return false;
        }

        //! \brief 获取item内的数据，默认执行清理
        public bool TryGetValue(TKey key, out TValue value, bool sweep = true)
        {
            if (_tank != null)
            {
                Item item = null;
                if (_tank.TryGetValue(key, out item))
                {
                    // Same order as Get: touch, then sweep, so the returned item survives this
                    // sweep.
                    item.Touch();
                    value = item.value;
                    if (sweep)
                    {
                        Sweep();
                    }
                    return true;
                }
            }
            value = default(TValue);
            return false;
        }

        //! \brief 重置器内的所有数据的生命计数
        public void ResetGeneration()
        {
            // Puts every item back to generation 1 with lived time zero and last touch now; with
            // the shared strategy each then needs more than 60000 ms untouched before it can be
            // collected.
            if (_tank != null)
            {
                Dictionary<TKey, Item>.Iterator itBegin = _tank.Begin();
                Dictionary<TKey, Item>.Iterator itEnd = _tank.End();
                while (itBegin != itEnd)
                {
                    try
                    {
                        itBegin.Value.ResetGeneration();
                    }
                    finally
                    {
                        itBegin.Next();
                    }
                }
            }
        }

        //! \brief 获取年代的时间跨度总值
        public int GetGenerationDelta()
        {
            // Returns the strategy's base lifetime per generation, 60000 ms for the shared one,
            // which its Collectable and NextGeneration multiply by the generation.
            if (_gen != null)
            {
                return _gen.GetGenerationLifeTime();
            }
            return 0;
        }

        //! \brief 清理所有数据
        public void Clear()
        {
            if (_tank != null)
            {
                // Values are released only when a release callback exists; the dictionary is then
                // dropped and recreated on the next Add or Set.
                if (null != _releaseValueFunc)
                {
                    Dictionary<TKey, Item>.Iterator itBegin = _tank.Begin();
                    Dictionary<TKey, Item>.Iterator itEnd = _tank.End();
                    while (itBegin != itEnd)
                    {
                        try
                        {
                            _releaseValueFunc(itBegin.Value.value);
                        }
                        finally
                        {
                            itBegin.Next();
                        }
                    }
                }
                _tank.Clear();
                _tank = null;
            }
            if (null != _removeList)
            {
                _removeList.Clear();
                _removeList = null;
            }
        }


        //! \brief 获取的缓存项的数量
        public int Count
        {
            get { return (_tank == null) ? 0 : _tank.Count; }
        }

        //! \brief 遍历所有对象项
        //! \return 被遍历对象数
        public int ForEachItem(Func<Item, bool> func)
        {
            // Stops at the end or at the first false from func; the count includes only calls that
            // returned true, e.g. false on the third item gives 2.
            int iterNum = 0;
            if (_tank != null)
            {
                for (Dictionary<TKey, Item>.Iterator it = _tank.Begin(); it && func(it.Value); it.Next(), iterNum++) ;
            }
            return iterNum;
        }
        public int ForEachItem<TCtx>(TCtx ctx, Func<TCtx, Item, bool> func)
        {
            int iterNum = 0;
            if (_tank != null)
            {
                for (Dictionary<TKey, Item>.Iterator it = _tank.Begin(); it && func(ctx, it.Value); it.Next(), iterNum++) ;
            }
            return iterNum;
        }

        //! \brief 遍历缓存对象，回调返回false时停止
        //! \return 被遍历对象数
        public int ForEachValue(Func<TValue, bool> func)
        {
            int iterNum = 0;
            if (_tank != null)
            {
                for (Dictionary<TKey, Item>.Iterator it = _tank.Begin(); it && func(it.Value.value); it.Next(), iterNum++) ;
            }
            return iterNum;
        }

        //! \brief 同ForEachValue
        public int ForEachValue<TCtx>(TCtx ctx, Func<TCtx, TValue, bool> func)
        {
            int iterNum = 0;
            if (_tank != null)
            {
                for (Dictionary<TKey, Item>.Iterator it = _tank.Begin(); it && func(ctx, it.Value.value); it.Next(), iterNum++) ;
            }
            return iterNum;
        }


        //! \brief 同ForEachValue
        public int ForEach(Func<TKey, TValue, bool> func)
        {
            int iterNum = 0;
            if (_tank != null)
            {
                for (Dictionary<TKey, Item>.Iterator it = _tank.Begin(); it && func(it.Key, it.Value.value); it.Next(), iterNum++) ;
            }
            return iterNum;
        }

        //! \brief 同ForEachValue
        public int ForEach<TCtx>(TCtx ctx, Func<TCtx, TKey, TValue, bool> func)
        {
            int iterNum = 0;
            if (_tank != null)
            {
                for (Dictionary<TKey, Item>.Iterator it = _tank.Begin(); it && func(ctx, it.Key, it.Value.value); it.Next(), iterNum++) ;
            }
            return iterNum;
        }

        //! \brief 按条件清理缓存信息,func为判断回调函数
        //! \return 清理数
        public int Clear(Func<CacheValueInfo, bool> func)
        {
            // Removes items for which func returns false and keeps those for which it returns
            // true, returning the removed count. Values are released during the walk and keys
            // removed after it; the predicate sees a snapshot with key filled in.
            int releaseCount = 0;
            if (_tank != null)
            {
                System.Collections.Generic.List<TKey> removeKeys = null;
                Dictionary<TKey, Item>.Iterator itBegin = _tank.Begin();
                Dictionary<TKey, Item>.Iterator itEnd = _tank.End();
                while (itBegin != itEnd)
                {
                    try
                    {
                        CacheValueInfo info = itBegin.Value.ExtractInfo();
                        info.key = itBegin.Key;
                        bool pass = func(info);
                        if (!pass)
                        {
                            // 延至循环退出后销毁
                            if (removeKeys == null)
                            {
                                removeKeys = new System.Collections.Generic.List<TKey>();
                            }
                            _ReleaseValue(itBegin.Value.value);
                            removeKeys.Add(itBegin.Key);
                        }
                    }
                    finally
                    {
                        itBegin.Next();
                    }
                }
                if (removeKeys != null)
                {
                    for (int i = 0; i < removeKeys.Count; ++i)
                    {
                        if (_tank.Remove(removeKeys[i]))
                            ++releaseCount;
                    }
                }
            }
            return releaseCount;
        }

    #region Sweeper

        //! \brief 是否允许进行清理
        public bool IsSweepable()
        {
            // Only reports; a default Sweep performs the same interval check itself. A null
            // sweeper counts as ready.
            if (_sweepEnabled)
            {
                return (_sweeper == null) ? true : _sweeper.Sweepable();
            }
            return false;
        }

        //! \brief 是否已允许清理
        public bool IsSweepEnabled()
        {
            return _sweepEnabled;
        }

        //! \brief 允许清理（清理器的清理阈值依然无变化，只是标志位是否可以清理）
        public bool EnableSweep(bool enable)
        {
            // Disabling also stops Sweep at every level, including Harsh; the sweeper's timer is
            // left as it was.
            bool last = _sweepEnabled;
            _sweepEnabled = enable;
            return last;
        }

		/// <summary>
		/// Levels above Default skip the interval check; any sweep that runs restarts the sweeper's
		/// timer, so the next default sweep waits a full interval again. Returns 0 when disabled or
		/// not yet due.
		/// </summary>
		public int Sweep(DataCacheSweepLevel level=DataCacheSweepLevel.Default)
        {
            int num = 0;
            if (_sweepEnabled)
            {
                if (level > DataCacheSweepLevel.Default || _sweeper.Sweepable())
                {
                    _sweeper.MarkSweepStep();
                    num = _DoSweep(level);
                }
            }
            return num;
        }
        #endregion
    }
}
