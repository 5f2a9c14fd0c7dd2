/*
 * Holds two values in one struct, with a factory that infers both item types from its arguments.
 */
namespace System
{
    /// <summary>
    /// A pair held by value.
    /// </summary>
    public struct STuple<T1, T2>
    {
        public T1 Item1;
        public T2 Item2;
    }

    public static class STuple
    {
        /// <summary>
        /// Lets callers write STuple.Create(1, "a") without naming both type arguments.
        /// </summary>
        public static STuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2)
        {
            return new STuple<T1, T2>() { Item1 = item1, Item2 = item2 };
        }
    }
}
