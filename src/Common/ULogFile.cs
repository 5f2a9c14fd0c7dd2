using System;

namespace Common
{
    /// <summary>
    /// The library's log: every message goes out through UnityEngine.Debug.
    /// </summary>
    public class ULogFile
    {
        public static readonly ULogFile sharedInstance = new ULogFile();

        /// <summary>
        /// Without arguments the text is used as it is, so braces in it need no escaping.
        /// </summary>
        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
                return format;
            return string.Format(format, args);
        }

        public void Log(string format, params object[] args)
        {
            UnityEngine.Debug.Log(Format(format, args));
        }

        public void LogWarning(string format, params object[] args)
        {
            UnityEngine.Debug.LogWarning(Format(format, args));
        }

        public void LogError(string format, params object[] args)
        {
            UnityEngine.Debug.LogError(Format(format, args));
        }

        public void LogError<T1, T2, T3>(string format, T1 arg1, T2 arg2, T3 arg3)
        {
            UnityEngine.Debug.LogError(string.Format(format, arg1, arg2, arg3));
        }

        public void LogError(Exception e)
        {
            UnityEngine.Debug.LogError(e);
        }

        public void LogException(Exception e)
        {
            UnityEngine.Debug.LogException(e);
        }
    }
}
