/*
 * Wraps JSON parsing and one shared StringBuilder that is emptied on every access and before each
 * parse.
 */
using UnityEngine;
using System.Text;

namespace SimpleJSON
{
	public static class JSON
	{
        public static StringBuilder jsonSB
        {
            get
            {
                // Every get empties the single shared builder, so a caller must finish with its
                // contents before anything reads this property or calls Parse again.
                _jsonSB.Length = 0;
                return _jsonSB;
            }
        }

		public static JSONNode Parse(string aJSON)
		{
            _jsonSB.Length = 0;
			return JSONNode.Parse(aJSON);
		}

        /// <summary>
        /// 优化内存分配
        /// </summary>
        public static StringBuilder _jsonSB = new StringBuilder();// 优化内存分配
    }

}
