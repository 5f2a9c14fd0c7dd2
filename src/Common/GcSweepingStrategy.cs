/*
 * Timer that reports a sweep as due once more than the interval, 8000 ms unless given a positive
 * value, has passed since construction or the last MarkSweepStep. The difference is taken as an
 * absolute value, so a clock step backward of that size also counts.
 */
using System;

namespace Common
{
    public class GcSweepingStrategy : IGcSweepingStrategy
    {
        internal const int DefaultInterval = 8000;

        private int _past;
        private int _interval;

        public GcSweepingStrategy(int intervalMS = 0)
        {
            if (intervalMS <= 0)
            {
                intervalMS = DefaultInterval;
            }
            _interval = intervalMS;
            _past = Utils.GetSystemTicksMS();
        }

        public void MarkSweepStep()
        {
            _past = Utils.GetSystemTicksMS();
        }

        public virtual bool Sweepable()
        {
            bool sweep = false;
            int now = Utils.GetSystemTicksMS();
            if (Math.Abs(now - _past) > _interval)
            {
                sweep = true;
            }
            return sweep;
        }
    }
}
