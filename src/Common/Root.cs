using UnityEngine;

namespace Common
{
    public static class Root
    {
        private static GameObject m_node;

        /// <summary>
        /// The GameObject that singletons hang under, made on first use and again if destroyed.
        /// </summary>
        public static GameObject node
        {
            get
            {
                if (m_node == null)
                {
                    m_node = new GameObject("[Root]");
                }
                return m_node;
            }
        }
    }
}
