namespace CalraBex
{
    /// <summary>
    /// A slot that holds one value of any type; Reader&lt;T&gt; reads back what Writer&lt;T&gt;
    /// stored.
    /// </summary>
    public struct SValue
    {
        private object m_value;

        public static class Writer<T>
        {
            public static readonly System.Func<T, SValue> invoke = value => new SValue() { m_value = value };
        }

        public static class Reader<T>
        {
            public static readonly System.Func<SValue, T> invoke = slot => (T)slot.m_value;
        }
    }
}
