namespace Common
{
    public static class Utils
    {
        /// <summary>
        /// Milliseconds since the system started; the value wraps after about 24.9 days.
        /// </summary>
        public static int GetSystemTicksMS()
        {
            return System.Environment.TickCount;
        }

        public static void MemSet(byte[] buffer, byte value)
        {
            System.Array.Fill(buffer, value);
        }
    }
}
