/*
 * Typed front for a DataCache that stores values as object, exposing only Add and TryGetValue.
 * TryGetValue casts the cached object back to TValue; if the cast throws, value stays default yet
 * the lookup still returns true.
 */
using System;
using Common.Collections.Generic;

namespace Common
{
    public class DataCacheLit<TKey, TValue>
    {
        public bool Add(TKey key, TValue value)
        {
            return m_cache.Add(key, value);
        }
        public bool TryGetValue(TKey key, out TValue value, bool sweep = true)
        {
            object cached = null;
            value = default(TValue);
            bool ret = m_cache.TryGetValue(key, out cached, sweep);
            if (ret)
            {
                try
                {
                    value = (TValue)cached;
                }
                catch (Exception)
                { }
            }
            return ret;
        }
        private DataCache<TKey, object> m_cache = new DataCache<TKey, object>();
    }
}
