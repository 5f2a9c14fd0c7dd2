/*
 * Adds to the framework dictionary an iterator walked from Begin to End. Begin builds it from a
 * fresh enumerator already moved to the first entry. End is the default struct, which is never
 * valid. Next advances until MoveNext fails. Equality compares validity first and then keys, so a
 * walk stops once the iterator equals End.
 */
using System.Collections.Generic;

namespace Common.Collections.Generic
{
    /// <summary>
    /// The framework's dictionary with an iterator walked as Begin() ... End().
    /// </summary>
    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue>
    {
        /// <summary>
        /// Points at one entry, or past the last one when it equals End(). The dictionary must
        /// not change while an iterator walks it.
        /// </summary>
        public struct Iterator
        {
            /// <summary>
            /// Enumerator is a struct, so copying an Iterator copies its position; calling Next on
            /// a copy leaves the original where it was.
            /// </summary>
            private Enumerator m_enumerator;
            private bool m_valid;

            internal Iterator(Dictionary<TKey, TValue> dict)
            {
                m_enumerator = dict.GetEnumerator();
                // An empty dictionary yields an iterator that is already invalid, so it equals End
                // at once.
                m_valid = m_enumerator.MoveNext();
            }

            public TKey Key { get { return m_enumerator.Current.Key; } }

            public TValue Value { get { return m_enumerator.Current.Value; } }

            public void Next()
            {
                // Once invalid, the iterator stays invalid however often Next is called.
                m_valid = m_valid && m_enumerator.MoveNext();
            }

            public static implicit operator bool(Iterator it)
            {
                return it.m_valid;
            }

            public static bool operator ==(Iterator lhs, Iterator rhs)
            {
                // Two past-the-end iterators are equal. Valid ones compare by key only, so
                // iterators over two dictionaries that share a key compare equal.
                if (!lhs.m_valid || !rhs.m_valid)
                    return lhs.m_valid == rhs.m_valid;
                return EqualityComparer<TKey>.Default.Equals(lhs.Key, rhs.Key);
            }

            public static bool operator !=(Iterator lhs, Iterator rhs)
            {
                return !(lhs == rhs);
            }

            public override bool Equals(object obj)
            {
                return obj is Iterator && this == (Iterator)obj;
            }

            public override int GetHashCode()
            {
                return m_valid ? EqualityComparer<TKey>.Default.GetHashCode(Key) : 0;
            }
        }

        public Iterator Begin()
        {
            return new Iterator(this);
        }

        public Iterator End()
        {
            return new Iterator();
        }
    }
}
