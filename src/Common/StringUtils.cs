namespace Common
{
    public static class StringUtils
    {
        /// <summary>
        /// A new, empty builder on every read.
        /// </summary>
        public static System.Text.StringBuilder newStringBuilder
        {
            get { return new System.Text.StringBuilder(); }
        }
    }
}
