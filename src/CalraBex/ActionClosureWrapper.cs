/*
 * Brings delegates of one to four arguments under the single signature Action<Closure>. Each
 * generic class builds its _default once per set of type arguments. When called, _default casts
 * the closure's _delegate back to the typed Action and reads slots _0 to _3 in order through
 * SValue.Reader. The slots must therefore hold values stored for the same types, in the same
 * order, or a cast throws InvalidCastException.
 */
using System;

namespace CalraBex
{
    /// <summary>
    /// Reads each slot of a Closure back as its argument type and calls the delegate with them.
    /// </summary>
    public static class ActionClosureWrapper<T>
    {
        public static readonly Action<Closure> _default = c =>
            ((Action<T>)c._delegate)(SValue.Reader<T>.invoke(c._0));
    }

    public static class ActionClosureWrapper<T0, T1>
    {
        public static readonly Action<Closure> _default = c =>
            ((Action<T0, T1>)c._delegate)(SValue.Reader<T0>.invoke(c._0), SValue.Reader<T1>.invoke(c._1));
    }

    public static class ActionClosureWrapper<T0, T1, T2>
    {
        public static readonly Action<Closure> _default = c =>
            ((Action<T0, T1, T2>)c._delegate)(SValue.Reader<T0>.invoke(c._0), SValue.Reader<T1>.invoke(c._1), SValue.Reader<T2>.invoke(c._2));
    }

    public static class ActionClosureWrapper<T0, T1, T2, T3>
    {
        public static readonly Action<Closure> _default = c =>
            ((Action<T0, T1, T2, T3>)c._delegate)(SValue.Reader<T0>.invoke(c._0), SValue.Reader<T1>.invoke(c._1), SValue.Reader<T2>.invoke(c._2), SValue.Reader<T3>.invoke(c._3));
    }
}
