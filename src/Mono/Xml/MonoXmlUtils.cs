using System.IO;
using System.Security;
using System.Xml;

namespace Mono.Xml
{
    public static class MonoXmlUtils
    {
        /// <summary>
        /// A loaded XML document, handed out as SecurityElements.
        /// </summary>
        public class XmlFile
        {
            private SecurityElement m_root;

            internal XmlFile(SecurityElement root)
            {
                m_root = root;
            }

            /// <summary>
            /// The document's root element.
            /// </summary>
            public SecurityElement ToXml()
            {
                return m_root;
            }
        }

        /// <summary>
        /// Null when the file does not exist.
        /// </summary>
        public static XmlFile LoadXml(string path)
        {
            if (!File.Exists(path))
                return null;
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            return new XmlFile(ToSecurityElement(doc.DocumentElement));
        }

        /// <summary>
        /// Copies the element's attributes and child elements; text and comments are left out.
        /// </summary>
        private static SecurityElement ToSecurityElement(XmlElement element)
        {
            SecurityElement se = new SecurityElement(element.Name);
            foreach (XmlAttribute attribute in element.Attributes)
            {
                se.AddAttribute(attribute.Name, SecurityElement.Escape(attribute.Value));
            }
            foreach (XmlNode child in element.ChildNodes)
            {
                XmlElement childElement = child as XmlElement;
                if (childElement != null)
                    se.AddChild(ToSecurityElement(childElement));
            }
            return se;
        }
    }
}
