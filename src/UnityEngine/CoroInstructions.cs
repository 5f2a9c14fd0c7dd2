/// <summary>
/// 协同操作指令合集
/// </summary>

namespace UnityEngine {
    /// <summary>
    /// Shared, preallocated yield instructions that coroutines can yield repeatedly instead of
    /// creating one per wait. Each WaitForSeconds keeps the delay fixed at construction and, like
    /// any WaitForSeconds, counts scaled time.
    /// </summary>
    public static class CoroInstructions {
        public static WaitForFixedUpdate WaitForFixedUpdate_ = new WaitForFixedUpdate();
        public static WaitForEndOfFrame WaitForEndOfFrame_ = new WaitForEndOfFrame();
        public static WaitForSeconds WaitForSeconds_0 = new WaitForSeconds(0);
        /// <summary>
        /// Suffixes give the delay with the decimal point dropped: _001 is 0.01 s, _005 is 0.05 s
        /// and _05 is 0.5 s, while _5 and above are whole seconds.
        /// </summary>
        public static WaitForSeconds WaitForSeconds_001 = new WaitForSeconds(0.01f);
        public static WaitForSeconds WaitForSeconds_002 = new WaitForSeconds(0.02f);
        public static WaitForSeconds WaitForSeconds_005 = new WaitForSeconds(0.05f);
        public static WaitForSeconds WaitForSeconds_01 = new WaitForSeconds(0.1f);
        public static WaitForSeconds WaitForSeconds_02 = new WaitForSeconds(0.2f);
        public static WaitForSeconds WaitForSeconds_05 = new WaitForSeconds(0.5f);
        public static WaitForSeconds WaitForSeconds_1 = new WaitForSeconds(1f);
        public static WaitForSeconds WaitForSeconds_2 = new WaitForSeconds(2f);
        public static WaitForSeconds WaitForSeconds_5 = new WaitForSeconds(5);
        public static WaitForSeconds WaitForSeconds_10 = new WaitForSeconds(10);
        public static WaitForSeconds WaitForSeconds_20 = new WaitForSeconds(20);
        public static WaitForSeconds WaitForSeconds_50 = new WaitForSeconds(50);
        public static WaitForSeconds WaitForSeconds_100 = new WaitForSeconds(100);
        /// <summary>
        /// Reciprocal suffixes are fractions of a second: recip10 is 0.1 s, the same delay as
        /// WaitForSeconds_01, and recip60 is about 0.0167 s.
        /// </summary>
        public static WaitForSeconds WaitForSeconds_recip10 = new WaitForSeconds(1.0f/10.0f);
        public static WaitForSeconds WaitForSeconds_recip20 = new WaitForSeconds(1.0f/20.0f);
        public static WaitForSeconds WaitForSeconds_recip30 = new WaitForSeconds(1.0f/30.0f);
        public static WaitForSeconds WaitForSeconds_recip60 = new WaitForSeconds(1.0f/60.0f);
    }
}
