namespace Common
{
    /// <summary>
    /// Decides when a DataCache may sweep.
    /// </summary>
    public interface IGcSweepingStrategy
    {
        /// <summary>
        /// Records that a sweep starts now.
        /// </summary>
        void MarkSweepStep();

        bool Sweepable();
    }
}
