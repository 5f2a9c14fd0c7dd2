using System;

namespace CalraBex
{
    /// <summary>
    /// A delegate with up to four captured arguments, each stored in a slot as an SValue.
    /// </summary>
    public struct Closure
    {
        public SValue _0;
        public SValue _1;
        public SValue _2;
        public SValue _3;
        public Delegate _delegate;

        public void Reset()
        {
            this = new Closure();
        }

        /// <summary>
        /// Calls a delegate that takes no arguments.
        /// </summary>
        public void Invoke()
        {
            Action action = _delegate as Action;
            if (action != null)
            {
                action();
            }
        }
    }
}
