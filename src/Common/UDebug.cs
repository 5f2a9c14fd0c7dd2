namespace Common
{
    public static class UDebug
    {
        /// <summary>
        /// The current call stack as text, leaving out the innermost skipFrames frames.
        /// </summary>
        public static string GetCallStack(int skipFrames)
        {
            return new System.Diagnostics.StackTrace(skipFrames, true).ToString();
        }
    }
}
