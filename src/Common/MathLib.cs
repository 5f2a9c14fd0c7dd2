namespace Common
{
    public static class MathLib
    {
        /// <summary>
        /// The smallest power of two not below value: 15 gives 16, 16 gives 16. Values below 1
        /// give 1.
        /// </summary>
        public static int CeilPowerOfTwo(int value)
        {
            int result = 1;
            while (result < value)
            {
                result <<= 1;
            }
            return result;
        }
    }
}
