// Replacement for SimpleJSON's JSONNode: the parsing is handed to System.Text.Json, and a node
// offers what a caller needs to read the result.
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        private JsonElement m_element;

        private JSONNode(JsonElement element)
        {
            m_element = element;
        }

        public static JSONNode Parse(string aJSON)
        {
            using (JsonDocument doc = JsonDocument.Parse(aJSON))
            {
                return new JSONNode(doc.RootElement.Clone());
            }
        }

        /// <summary>
        /// The member of an object, or null when the node is not an object or has no such member.
        /// </summary>
        public JSONNode this[string aKey]
        {
            get
            {
                JsonElement child;
                if (m_element.ValueKind == JsonValueKind.Object && m_element.TryGetProperty(aKey, out child))
                    return new JSONNode(child);
                return null;
            }
        }

        /// <summary>
        /// The element of an array, or null when the node is not an array or the index is out of
        /// range.
        /// </summary>
        public JSONNode this[int aIndex]
        {
            get
            {
                if (m_element.ValueKind == JsonValueKind.Array && aIndex >= 0 && aIndex < m_element.GetArrayLength())
                    return new JSONNode(m_element[aIndex]);
                return null;
            }
        }

        /// <summary>
        /// A string's text, or the JSON text of any other value.
        /// </summary>
        public string Value
        {
            get
            {
                if (m_element.ValueKind == JsonValueKind.String)
                    return m_element.GetString();
                return m_element.GetRawText();
            }
        }

        /// <summary>
        /// The number of elements of an array or members of an object; zero for other values.
        /// </summary>
        public int Count
        {
            get
            {
                if (m_element.ValueKind == JsonValueKind.Array)
                    return m_element.GetArrayLength();
                if (m_element.ValueKind == JsonValueKind.Object)
                {
                    int count = 0;
                    foreach (JsonProperty property in m_element.EnumerateObject())
                        ++count;
                    return count;
                }
                return 0;
            }
        }
    }
}
