/*
 * Loads a hierarchical configuration and answers typed lookups by dotted path. Load picks the XML
 * or binary reader by extension, and both build one tree of TreeNode records linked by first-child
 * and next-sibling pointers. Each node carries typed DataNode properties, and top-level nodes are
 * chained from m_root. A lookup splits the path into a top-level name, any child names and a
 * property name; a dotless path is first prefixed with the current path that PushPath,
 * SetCurrentPath and PopPath keep on a stack. A missing property may be redirected through an
 * "[inherit]" property. Get methods log and convert some types, while TryGet methods need an exact
 * type and log nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using System.Globalization;
using System.IO;
using System.Security;
using System.Xml;
using System.Security.Permissions;

using UnityEngine;

namespace Common {
    public class ConfigFile {
        /// <summary>
        /// Name of the property that redirects a missing lookup to another node path; see the
        /// fallback at the end of FindPropertyNodeFrom.
        /// </summary>
        const string INHERIT_FROM = "[inherit]";
        /// <summary>
        /// Each value's ordinal is both the type code stored in the binary format and the index of
        /// its name in DataTypeName, so values cannot be reordered or inserted without changing
        /// both.
        /// </summary>
        private enum DataType {
            UnDefine,
            INT,
            STRING,
            FLOAT,
            Bool,
            UINT,
            VECTOR2,
            VECTOR3,
            VECTOR4
        }
    
        /// <summary>
        /// One typed property where only the field matching type is meaningful. INT and UINT share
        /// intValue, with an unsigned value kept as its bit pattern; FLOAT uses the double
        /// floatValue, STRING uses stringValue, and vectors are boxed in objValue.
        /// </summary>
        private class DataNode {
            public void Clear() {
                boolValue = false;
                intValue  = 0;
                floatValue = 0;
                objValue = null;
                type = DataType.UnDefine;
                nodeName = string.Empty;
            }
            public bool boolValue = false;
            public int intValue = 0;
            public double floatValue = 0.0;
            public object objValue = null;
            public DataType type = DataType.UnDefine;
            public string stringValue = string.Empty;
            public string nodeName = string.Empty;
        }
        
        /// <summary>
        /// One config node in a first-child/next-sibling tree: children are reached from firstChild
        /// through nextSibling, and parent points back up. The loaders set childCount, from the
        /// stored count in binary or by counting child elements in XML, and it is not recomputed
        /// when a chain changes.
        /// </summary>
        private class TreeNode {
            public string name = string.Empty;
            public List<DataNode> properties = null;
            public TreeNode parent = null;
            public TreeNode firstChild = null;
            public TreeNode nextSibling = null;
            public int childCount = 0;
            /// <summary>
            /// Creates the list on first access, so reading props gives a node an empty list;
            /// lookups check properties for null instead.
            /// </summary>
            public List<DataNode> props {
                get {
                    if(properties == null) {
                        properties = new List<DataNode>();
                    }
                    return properties;
                }
            }
            
            public TreeNode() {
            }
            
            public TreeNode(string nodeName) {
                name = nodeName;
            }
            
            /// <summary>
            /// Resets only the name and the property list; parent, child and sibling links are
            /// kept.
            /// </summary>
            public void Clear() {
                properties = null;
                name = string.Empty;
            }
        };
        
        /// <summary>
        /// Separator for path segments; because empty entries are removed when splitting, "A..b"
        /// resolves the same as "A.b".
        /// </summary>
        static char[] PATH_SEPS = new char[] {'.'};
        /// <summary>
        /// Type names accepted in the XML type attribute, indexed by DataType ordinal; "unsigned
        /// int" at index 5 maps to UINT.
        /// </summary>
        static string[] DataTypeName = new string[] {"", "int", "string", "float", "bool", "unsigned int", "vector2", "vector3", "vector4"};
        /// <summary>
        /// A stack: the path pushed last is the current one.
        /// </summary>
        private Stack<string> m_pathStack = new Stack<string>();
        /// <summary>
        /// Head of the top-level node chain; the other top-level nodes follow it through
        /// nextSibling, and the first segment of every lookup path is matched against this chain.
        /// </summary>
        private TreeNode m_root;
        
        /// <summary>
        /// Walks from firstChild to the end of the sibling chain and returns the last child, or
        /// null when there is none; each call is linear in the number of children and runs on every
        /// append after the first.
        /// </summary>
        private TreeNode GetTheLastChildItem(TreeNode node) {
            if(node.firstChild == null) return null;
            TreeNode t = node.firstChild;
            for(; t.nextSibling != null; t = t.nextSibling) {
            }
            return t;
        }
        
        //路径配置相关
        public string currentPath {
            // An empty stack gives an empty prefix, so a dotless path becomes ".name". Splitting
            // then drops the empty part, leaving a single segment, and the lookup finds nothing.
            get {
                if(m_pathStack.Count > 0) return m_pathStack.Peek();
                return string.Empty;
            }
            
            set {SetCurrentPath(value);}
        }
    
        /// <summary>
        /// Pushes a new current path for dotless lookups; pair it with PopPath to restore the
        /// previous one. Past ten entries it only warns and still pushes.
        /// </summary>
        public void PushPath(string currentPath){
            m_pathStack.Push(currentPath);
            if(m_pathStack.Count > 10) {
                ULogFile.sharedInstance.LogWarning("Config path stack overflow!");
            }
        }
        
        /// <summary>
        /// Replaces the current path. On an empty stack it just pushes.
        /// </summary>
        public void SetCurrentPath(string currentPath){
            if(m_pathStack.Count > 0)
                m_pathStack.Pop();
            m_pathStack.Push(currentPath);
        }    
        
        /// <summary>
        /// Does nothing on an empty stack, so an extra pop does not throw and currentPath then
        /// reads as empty.
        /// </summary>
        public void PopPath(){
            if(m_pathStack.Count > 0)
                m_pathStack.Pop();
        }

        public string GetCurrentPath(){
            return currentPath;
        }
    
        //读取相关
        private static DataType GetTypeFromName(string name) {
            // A name's position in DataTypeName is cast straight to DataType, so "float" at index
            // 3 gives FLOAT; a name not in the table, or null, gives UnDefine.
            int index = System.Array.FindIndex<string>(DataTypeName, s=>s==name);
            if(index != -1)
                return (DataType)index;
            return DataType.UnDefine;
        }
        
        /// <summary>
        /// Reads one node record and, recursively, its children from the current stream position.
        /// Layout: Int32 name length, ASCII name, Int32 child count, Int32 property count, then per
        /// property an Int32 name length, ASCII name, Int32 DataType code and its value, then the
        /// child records. Returns false at end of stream, on a zero name length or when a child
        /// fails; a fixed-size read past the end throws EndOfStreamException.
        /// </summary>
        private bool LoadItemFromBinary(TreeNode toLoadItem, BinaryReader reader) {
            //读节点名称
            long pos = reader.BaseStream.Position;
            // Seek to the end returns the stream length, so this tests for end of data; the next
            // line seeks back because the probe moved the position to the end.
            if(pos >= reader.BaseStream.Seek(0, SeekOrigin.End)) return false;
            reader.BaseStream.Seek(pos, SeekOrigin.Begin);
            
            int nodeNameLen = reader.ReadInt32();
            // A zero name length ends reading just as end of stream does, so a single zero Int32
            // acts as an end marker.
            if(nodeNameLen == 0)
                return false;
            byte[] nodeNameBuffer = reader.ReadBytes(nodeNameLen);
            toLoadItem.name = Encoding.ASCII.GetString(nodeNameBuffer);
            // Child records follow all the properties; the count read here decides how many are
            // read at the end of this method.
            int childCount = reader.ReadInt32();
            toLoadItem.childCount = childCount;
            int propCount = reader.ReadInt32();
            
            //读属性
            for(int i = 0; i < propCount; i++) {
                DataNode node = new DataNode();
                int propNameLen = reader.ReadInt32();
                byte[] propNameBuffer = reader.ReadBytes(propNameLen);
                node.nodeName = Encoding.ASCII.GetString(propNameBuffer);
                bool isQuickType = true;
                // The code is cast to DataType as read; a code not handled below reads no value
                // bytes, and the property is still added with default fields.
                node.type = (DataType)reader.ReadInt32();
                switch(node.type) {
                case DataType.Bool:
                    // Any non-zero byte reads as true.
                    node.boolValue = !(reader.ReadByte() == 0);
                    break;
                case DataType.INT:
                case DataType.UINT:
                    node.intValue = reader.ReadInt32();
                    break;
                case DataType.FLOAT:
                    node.floatValue = reader.ReadDouble();
                    break;
                case DataType.STRING:
                {                    
                    // String lengths are signed 16-bit, so at most 32767 bytes of UTF-8 text,
                    // while names use 32-bit lengths and ASCII.
                    int strLen = reader.ReadInt16();
                    byte[] strBuffer = reader.ReadBytes(strLen);
                    node.stringValue = Encoding.UTF8.GetString(strBuffer);
                    break;
                }
                default:
                    isQuickType = false;
                    break; 
                }
                // Vectors are stored as one double per component and narrowed to float, so a
                // Vector2 takes 16 bytes, a Vector3 24 and a Vector4 32.
                if(!isQuickType) {
                    if(node.type == DataType.VECTOR2) {
                        Vector2 v = Vector2.zero;
                        v.x = (float)reader.ReadDouble();
                        v.y = (float)reader.ReadDouble();
                        node.objValue = v;
                    }
                    else if(node.type == DataType.VECTOR3) {
                        Vector3 v = Vector3.zero;
                        v.x = (float)reader.ReadDouble();
                        v.y = (float)reader.ReadDouble();
                        v.z = (float)reader.ReadDouble();
                        node.objValue = v;
                    }
                    else if(node.type == DataType.VECTOR4){
                        Vector4 v = Vector4.zero;
                        v.x = (float)reader.ReadDouble();
                        v.y = (float)reader.ReadDouble();
                        v.z = (float)reader.ReadDouble();
                        v.w = (float)reader.ReadDouble();
                        node.objValue = v;                      
                    }
                }
                toLoadItem.props.Add(node);
            }
            
            // Children are read depth first right after this node's properties, each appended at
            // the end of the child chain so file order is kept.
            for(int i = 0; i < childCount; ++i) {
                TreeNode childItem = new TreeNode();
                // A failed child makes this node fail too, and the false travels up to
                // LoadFromBin, which then stops reading records.
                if(!LoadItemFromBinary(childItem, reader))
                    return false;
                if(childItem != null) {
                    childItem.parent = toLoadItem;
                    if(toLoadItem.firstChild == null) {
                        toLoadItem.firstChild = childItem;
                    }
                    else
                        GetTheLastChildItem(toLoadItem).nextSibling = childItem;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Fills a node from an element that needs nodeType="childNode" and at least one child
        /// element; its name comes from the name attribute. Children with nodeType="nodeProperty"
        /// hold property elements (name, type and value, or v0 upward for vectors), nested
        /// childNode elements become child nodes, and others are skipped. Any failure returns false
        /// at once, leaving the node partly filled.
        /// </summary>
        private bool LoadItemFromXmlFile(TreeNode toLoadItem, SecurityElement se) {
            // SecurityElement.Children is null for an element without child elements, so an empty
            // node element is rejected and its parent's load fails with it.
            if(toLoadItem == null || se == null || se.Children == null)
                return false;
            toLoadItem.name = se.Attribute("name");
            string nodeType = se.Attribute("nodeType");
            if(false == "childNode".Equals(nodeType)) {
                return false;
            }
            
            int itemNum = se.Children.Count;
            for(int i = 0; i < itemNum; ++i) {
                SecurityElement nodeElement = se.Children[i] as SecurityElement;
                if(nodeElement == null) {
                    continue;
                }
                // A property group without child elements is skipped rather than rejected.
                if("nodeProperty".Equals(nodeElement.Attribute("nodeType")) && nodeElement.Children != null) {
                    int numProp = nodeElement.Children.Count;
                    for(int j = 0; j < numProp; ++j) {
                        SecurityElement propElement = nodeElement.Children[j] as SecurityElement;
                        if(propElement != null) {
                            DataNode dataNode = new DataNode();
                            dataNode.nodeName = propElement.Attribute("name");
                            // The type attribute must equal a DataTypeName entry exactly, case
                            // included, so "Int" is not recognised and ends the load through the
                            // default case.
                            dataNode.type = GetTypeFromName(propElement.Attribute("type"));
                            switch(dataNode.type) {
                            case DataType.Bool:
                                // Compared case-insensitively, so "True" and "FALSE" both work;
                                // any other text logs an error and stores false.
                                string boolVal = propElement.Attribute("value").ToLower();
                                if(boolVal.Equals("true"))
                                    dataNode.boolValue = true;
                                else if(boolVal.Equals("false"))
                                    dataNode.boolValue = false;
                                else {
                                    dataNode.boolValue = false;
                                    ULogFile.sharedInstance.LogError("Invalid boolean data in XML file!");
                                }
                                break;
                            case DataType.STRING:
                                dataNode.stringValue = propElement.Attribute("value");
                                break;
                            case DataType.INT:
                                string intVal = propElement.Attribute("value");
                                if(!int.TryParse(intVal, out dataNode.intValue)) {
                                    dataNode.intValue = 0;
                                    ULogFile.sharedInstance.LogError("Invalid integer in XML file!");
                                }
                                break;
                            case DataType.UINT:
                                string uintBuf = propElement.Attribute("value");
                                uint uintVal = 0;
                                // Parsed as uint and kept as its bit pattern in intValue:
                                // 4294967295 is stored as -1, and GetUInt casts it back to
                                // 4294967295.
                                if(!uint.TryParse(uintBuf, out uintVal)) {
                                    dataNode.intValue = 0;
                                    ULogFile.sharedInstance.LogError("Invalid unsigned integer in XML file!");
                                }
                                else {
                                    dataNode.intValue = (int)uintVal;
                                }
                                break;
                            case DataType.FLOAT:
                                string floatVal = propElement.Attribute("value");
                                // Parsed with the invariant culture, so '.' is always the decimal
                                // point and ',' a thousands separator: "1,234.5" gives 1234.5 on
                                // any machine locale.
                                if(!double.TryParse(floatVal, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out dataNode.floatValue)) {
                                    dataNode.floatValue = 0;
                                    ULogFile.sharedInstance.LogError("Invalid float in XML file!");
                                }
                                break;
                            case DataType.VECTOR2:
                                Vector2 vec2 = Vector2.zero;
                                // Components come from attributes v0 and v1; a missing or bad one
                                // logs an error and leaves that component 0, since a failed
                                // TryParse sets res to 0, and loading continues.
                                for(int k = 0; k < 2; ++k) {
                                    string element = propElement.Attribute(string.Format("v{0}", k));
                                    float res = 0;
                                    if(!float.TryParse(element, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out res)) {
                                        ULogFile.sharedInstance.LogError("Invalid vector2 in XML file!");
                                    }
                                    vec2[k] = res;
                                }
                                dataNode.objValue = vec2;
                                break;
                            case DataType.VECTOR3:
                            {
                                Vector3 vec = Vector3.zero;
                                for(int k = 0; k < 3; ++k) {
                                    string element = propElement.Attribute(string.Format("v{0}", k));
                                    float res = 0;
                                    if(!float.TryParse(element, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out res)) {
                                        ULogFile.sharedInstance.LogError("Invalid vector3 in XML file!");
                                    }
                                    vec[k] = res;
                                }
                                dataNode.objValue = vec;
                                break;
                            }
                            case DataType.VECTOR4:
                            {
                                Vector4 vec = Vector4.zero;
                                for(int k = 0; k < 4; ++k) {
                                    string element = propElement.Attribute(string.Format("v{0}", k));
                                    float res = 0;
                                    if(!float.TryParse(element, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out res)) {
                                        ULogFile.sharedInstance.LogError("Invalid vector4 in XML file!");
                                    }
                                    vec[k] = res;
                                }
                                dataNode.objValue = vec;
                                break;
                            }
                            default:
                                ULogFile.sharedInstance.LogError("Invalid property type.");
                                // An unknown or missing type name fails the whole load, not just
                                // this property.
                                return false;
                            }
                            toLoadItem.props.Add(dataNode);
                        }
                    }
                }
                else if("childNode".Equals(nodeElement.Attribute("nodeType"))) {
                    // Nested node elements are counted, loaded recursively and appended at the end
                    // of the child chain, keeping document order; the count is raised before the
                    // load, which returns false for everything if it fails.
                    TreeNode item = new TreeNode();
                    ++toLoadItem.childCount;
                    if(!LoadItemFromXmlFile(item, nodeElement))
                        return false;
                    item.parent = toLoadItem;
                    if(toLoadItem.firstChild == null) {
                        toLoadItem.firstChild = item;
                    }
                    else {
                        TreeNode lastItem = GetTheLastChildItem(toLoadItem);
                        lastItem.nextSibling = item;
                    }
                }
            }
            return true;
        }
    
        /// <summary>
        /// Removes every top-level node in turn, starting at m_root and following the sibling
        /// chain; each node's successor is read before it is removed.
        /// </summary>
        private void Unload() {
            if(m_root != null) {
                TreeNode tmp = m_root;
                while(tmp != null) {
                    TreeNode t2Remove = tmp.nextSibling;
                    Remove(tmp);
                    tmp = t2Remove;
                }
                m_root = null;
            }
        }
        
        //遍历删除整个PROPERTY结构
        private void DeleteItem(TreeNode deleteNode) {
            TreeNode tmp = deleteNode.firstChild;
            while(tmp != null) {
                TreeNode t2Remove = tmp.nextSibling;
                DeleteItem(tmp);
                tmp = t2Remove;
            }
            deleteNode.Clear();
        }
        
        //从树上删除节点
        private bool Remove(TreeNode deleteNode) {
            TreeNode parent = null;
            if(deleteNode.parent == null)
                parent = m_root;
            else
                parent = deleteNode.parent.firstChild;
            if(parent == deleteNode) {
                if(deleteNode.parent != null)
                    deleteNode.parent.firstChild = deleteNode.nextSibling;
                
                if(m_root == parent)
                    m_root = parent.nextSibling;
            }
            else {
                while(parent != null) {
                    if(parent.nextSibling == deleteNode)
                        break;
                    parent = parent.nextSibling;
                }
                parent.nextSibling = deleteNode.nextSibling;
            }
            DeleteItem(deleteNode);
            return true;
        }

        /// <summary>
        /// Chooses the reader by extension, case-insensitively: ".xml" and ".par" go straight to
        /// their reader and return its result without logging. Any other path is tried with ".xml"
        /// and then ".par" appended, so Load("settings") reads settings.xml if that loads and
        /// settings.par otherwise; an error is logged only when both fail.
        /// </summary>
        public bool Load(string filePath) {
            if(filePath.EndsWith(".xml", System.StringComparison.OrdinalIgnoreCase)) {
                return LoadFromXml(filePath);
            }
            else if(filePath.EndsWith(".par", System.StringComparison.OrdinalIgnoreCase)) {
                return LoadFromBin(filePath);
            }
            else
            {
                string pathName_temp = filePath + ".xml";
                if (false == LoadFromXml(pathName_temp)) 
                {
                    pathName_temp = filePath + ".par";
                    if (LoadFromBin(pathName_temp))
                        return true;
                }
                else 
                    return true;
            }
            
            ULogFile.sharedInstance.LogError("Load {0} failed!", filePath);
            return false;
        }
        
        /// <summary>
        /// The file is a run of top-level records; the first becomes m_root and the rest are
        /// chained as its siblings. Returns true once the file opens, even if it holds no records,
        /// and false when the file is missing. It is opened for reading only, shared with other readers.
        /// </summary>
        public bool LoadFromBin(string filePath) {
            if(!File.Exists(filePath))
                return false;
            using(BinaryReader reader = new BinaryReader(File.OpenRead(filePath))) {
                TreeNode last = new TreeNode();
                // If the first record cannot be read, m_root keeps whatever tree it held before.
                bool ret = LoadItemFromBinary(last, reader);
                if(ret)
                    m_root = last;
                // Each further record is linked after the previous one; the first failed read,
                // including a normal end of stream, stops the loop.
                while(ret) {
                    TreeNode cur = new TreeNode();
                    ret = LoadItemFromBinary(cur, reader);
                    if(!ret) break;
                    last.nextSibling = cur;
                    last = cur;
                }
            }
            return true;
        }

        /// <summary>
        /// Reads the file through Mono.Xml and treats each child of the document element as a
        /// top-level node, chaining them in order from m_root. Returns false if the document or its
        /// children cannot be obtained or any node fails to load.
        /// </summary>
        public bool LoadFromXml(string filePath) {
            var p = Mono.Xml.MonoXmlUtils.LoadXml(filePath);
            try {
                // ToXml runs inside the try, so an exception while converting is logged and
                // reported as false; a document element with no children also gives false.
                if(p == null || p.ToXml() == null || p.ToXml().Children == null)
                    return false;
            }
            catch(System.Exception e) {
                ULogFile.sharedInstance.Log("LoadFromXml Failed: " + e.ToString());
                return false;
            }
            
            SecurityElement doc = p.ToXml();
            int rootNodeNum = doc.Children.Count;
            TreeNode current = null;
            for(int i = 0; i < rootNodeNum; ++i) {
                SecurityElement item = doc.Children[i] as SecurityElement;
                if(item == null)
                    continue;
                TreeNode tritem = new TreeNode();
                // A child that is not an element is skipped; the element at index 0 becomes m_root
                // and later ones are appended after current.
                if(LoadItemFromXmlFile(tritem, item)) {
                    if(i == 0) {
                        m_root = tritem;
                        current = tritem;
                    }
                    else {
                        current.nextSibling = tritem;
                        current = tritem;
                    }
                }
                else {
                    tritem = null;
                    // One failing node ends the load with false, and nodes already chained stay
                    // attached to m_root.
                    return false;
                }
            }
            return true;
        }
        
        //x. 分别包含了寻找节点，保存一份List<int> indexPath的例子 {4, 2, 1, 3}
        //x. x是子节点，/是兄弟节点，txt为属性节点，->为回溯
        // A
        //x B x
        // (c , d , e) / (f, g) / (h)
        // txt1 txt2  txt3
        // B->A
        private DataNode FindPropertyNodeFrom(List<int> indexPath) {
            // Walks by position instead of by name. Each entry but the last gives a number of
            // sibling hops followed by one step to the first child; the walk then steps back to
            // the parent, and the last entry indexes that node's properties. So {4, 2, 1, 3} takes
            // the fifth top-level node, its third child, that node's second child, and returns its
            // fourth property. Null comes back if a hop runs off a chain, a needed child is
            // missing or the property index is too large.
            TreeNode current = m_root;
            for(int i = 0; i < indexPath.Count - 1; ++i) {
                for(int j = 0; j < indexPath[i]; ++j) {
                    current = current.nextSibling;
                    if(current == null) {return null;}
                }
                current = current.firstChild;
                if(current == null) {return null;} 
            }
            //到达属性列表
            current = current.parent;
            int totalPropNum = current.properties.Count;
            if(totalPropNum <= indexPath[indexPath.Count - 1]) {return null;}
            return current.properties[indexPath[indexPath.Count - 1]];
        }
    
        /// <summary>
        /// Resolves a property by name. The out treeNode is the top-level node matched by the first
        /// segment, not the node holding the property, and it is set even when the property is
        /// missing; an inherited lookup replaces it with the redirected path's top-level node.
        /// ignoreCase affects only the property name, since node names always compare ordinally and
        /// case-sensitively.
        /// </summary>
        private DataNode FindPropertyNodeFrom(string propertyPath, out TreeNode treeNode, bool ignoreCase = false) {
            // Only a dotless name is made relative: "speed" with current path "Game.Player"
            // becomes "Game.Player.speed", while "Player.speed" is taken as absolute and must
            // start with a top-level node name.
            bool addRootPath = propertyPath.IndexOf('.') == -1;
            treeNode = null;
            
            string tmpPath;
            if(addRootPath) {
                tmpPath = currentPath + '.' + propertyPath;
            }
            else {
                tmpPath = propertyPath;
            }
            
            //首先查找是否为子节点,分解后至少以.w
            string[] nodeNames = tmpPath.Split(PATH_SEPS, StringSplitOptions.RemoveEmptyEntries);
            int nodePathLen = nodeNames.Length;
            // A node name and a property name are both needed; a single segment returns null with
            // treeNode still null.
            if(nodePathLen <= 1) return null;
            
            // The first segment is searched only in the top-level chain, and the first match wins
            // when names repeat.
            TreeNode currentItem = m_root;
            while(currentItem != null) {
                if(currentItem.name.Equals(nodeNames.First()))
                    break;
                currentItem = currentItem.nextSibling;
            }
            treeNode = currentItem;
            if(currentItem == null) {
                return null;
            }

            int i = 1;
            // Middle segments descend one level each, taking the first child with that name; for
            // "Game.Player.speed" this runs once, moving from Game to its child Player, while a
            // two-segment path stays on the top-level node.
            for(; currentItem != null && i < nodePathLen - 1; ++i) {
                currentItem = currentItem.firstChild;
                while(currentItem != null) {
                    if(currentItem.name.Equals(nodeNames[i]))
                        break;
                    currentItem = currentItem.nextSibling;
                }
            }
            
            if(currentItem == null) {
                return null;
            }
            
            DataNode res = null;
            TreeNode node = currentItem;
            bool found = false;
            int index = -1;
            
            // A node with no property list returns null here, so it cannot use "[inherit]" either.
            if(null == currentItem.properties) {
                return null;
            }
            // The first property with a matching name wins when names repeat.
            index = currentItem.properties.FindIndex(n=>n.nodeName.Equals(nodeNames[nodePathLen - 1], ignoreCase?StringComparison.OrdinalIgnoreCase:StringComparison.Ordinal));
            if(index != -1) {
                found = true;
                res = currentItem.properties[index];
            }

            if(res == null || !found) {
                for(int k = 0; k < node.properties.Count; ++k) {
                    var tmp = node.properties[k];
                    // Fallback: the first "[inherit]" property, matched case-sensitively, names
                    // another node path. Its value plus "." plus the property name is resolved
                    // from scratch, so with [inherit] = "Base.Unit" a missing "Enemy.hp" becomes
                    // "Base.Unit.hp", and that node may inherit further in turn.
                    if(tmp.nodeName.Equals(INHERIT_FROM)) {
                        // A non-string "[inherit]" ends the search with null instead of looking
                        // for another.
                        if(DataType.STRING != tmp.type) break;
                        string newPathPrefix = tmp.stringValue;
                        string newPath = newPathPrefix;
                        newPath += "."; newPath += nodeNames[nodePathLen - 1];
                        return FindPropertyNodeFrom(newPath, out treeNode, ignoreCase); 
                    }
                }
                return null;
            }
            return res;
        }

        /// <summary>
        /// Returns the childCount of the treeNode the lookup reports, the top-level node named by
        /// the first segment, whether or not the property exists. With a top-level node Game and no
        /// inheritance, "Game.anything" gives Game's child count, while a dotless path with an
        /// empty current path gives 0.
        /// </summary>
        public int GetChildCount(string path) {
            TreeNode treeNode = null;
            FindPropertyNodeFrom(path, out treeNode);
            if(treeNode != null)
                return treeNode.childCount;
            return 0;
        }
        
        /// <summary>
        /// An exact Bool is returned as stored; other types are converted after a warning, and a
        /// missing property logs an error and gives false.
        /// </summary>
        public bool GetBool(string propertyPath, bool ignoreCase = false) {
            TreeNode treeNode = null;
            var props = FindPropertyNodeFrom(propertyPath, out treeNode, ignoreCase);
            if(props == null) {
                ULogFile.sharedInstance.LogError("Property{0} not found", propertyPath);
                return false;
            }
            
            if(props.type == DataType.Bool) {
                return props.boolValue;
            }
            ULogFile.sharedInstance.LogWarning(string.Format("Convert {0} to bool...", propertyPath));
            
            switch(props.type) {
            case DataType.INT:
            case DataType.UINT:
                // Integers convert by a non-zero test, so 0 gives false while 5 or -1 gives true.
                // Strings accept "true" or "false" in any case; floats, vectors and other strings
                // log an error and give false.
                return !(props.intValue == 0);
            case DataType.STRING:
                string tmp = props.stringValue.ToLower();
                if(tmp.Equals("true"))
                    return true;
                if(tmp.Equals("false"))
                    return false;
                break;
            }
            ULogFile.sharedInstance.LogError("Can't convert {0} to bool type!", propertyPath);
            return false;
        }
        
        /// <summary>
        /// Same pattern as GetBool: an exact INT as stored, the listed types converted after a
        /// warning, anything else 0 with an error.
        /// </summary>
        public int GetInt(string propertyPath, bool ignoreCase = false) {
            TreeNode treeNode = null;
            var props = FindPropertyNodeFrom(propertyPath, out treeNode, ignoreCase);
            if(props == null) {
                ULogFile.sharedInstance.LogError("Property{0} not found", propertyPath);
                return 0;
            }
            
            if(props.type == DataType.INT) {
                return props.intValue;
            }
            ULogFile.sharedInstance.LogWarning("Convert {0} to int...", propertyPath);
            
            switch(props.type) {
            case DataType.Bool:
                return props.boolValue?1:0;
            case DataType.UINT:
                // A UINT comes back as its stored bit pattern, so 3000000000 returns as
                // -1294967296.
                return props.intValue;
            case DataType.FLOAT:
                // Double to int truncates toward zero: 2.9 gives 2 and -2.9 gives -2.
                return (int)props.floatValue;
            case DataType.STRING:
                string tmp = props.stringValue.ToLower();
                int intval = 0;
                if(int.TryParse(tmp, out intval))
                    return intval;
                break;
            }
            ULogFile.sharedInstance.LogError("Can't convert {0} to int type!", propertyPath);
            return 0;
        }

        public uint GetUInt(string propertyPath, bool ignoreCase = false) {
            TreeNode treeNode = null;
            var props = FindPropertyNodeFrom(propertyPath, out treeNode, ignoreCase);
            if(props == null) {
                ULogFile.sharedInstance.LogError("Property{0} not found", propertyPath);
                return 0;
            }
            
            if(props.type == DataType.UINT) {
                return (uint)props.intValue;
            }
            ULogFile.sharedInstance.LogWarning(string.Format("Convert {0} to uint...", propertyPath));
            
            switch(props.type) {
            case DataType.Bool:
                return (props.boolValue?(uint)1:0);
            case DataType.INT:
                // An INT is reinterpreted as unsigned: -1 gives 4294967295.
                return (uint)props.intValue;
            case DataType.FLOAT:
                return (uint)props.floatValue;
            case DataType.STRING:
                string tmp = props.stringValue.ToLower();
                uint intval = 0;
                if(uint.TryParse(tmp, out intval))
                    return intval;
                break;
            }
            ULogFile.sharedInstance.LogError("Can't convert {0} to uint type!", propertyPath);
            return 0;
        }
  
        /// <summary>
        /// The vector, string, float and double getters do no conversion. A property found with
        /// another type logs a warning; a missing one returns the default without logging.
        /// </summary>
        public Vector2 GetVector2(string propertyPath, bool ignoreCase = false) {
            TreeNode treeNode = null;
            var props = FindPropertyNodeFrom(propertyPath, out treeNode, ignoreCase);
            if(props == null || DataType.VECTOR2 != props.type) {
                if(null != props)
                    ULogFile.sharedInstance.LogWarning(string.Format("Property{0} not found or type mismatch", propertyPath));
                return Vector2.zero;
            }
            return (Vector2)props.objValue;
        }
        
        public Vector3 GetVector3(string propertyPath, bool ignoreCase = false) {
            TreeNode treeNode = null;
            var props = FindPropertyNodeFrom(propertyPath, out treeNode, ignoreCase);
            if(props == null || DataType.VECTOR3 != props.type) {
                if(null != props)
                    ULogFile.sharedInstance.LogWarning(string.Format("Property{0} not found or type mismatch", propertyPath));
                return Vector3.zero;
            }
            return (Vector3)props.objValue;
        }

        public Vector4 GetVector4(string propertyPath, bool ignoreCase = false) {
            TreeNode treeNode = null;
            var props = FindPropertyNodeFrom(propertyPath, out treeNode, ignoreCase);
            if(props == null || DataType.VECTOR4 != props.type) {
                if(null != props)
                    ULogFile.sharedInstance.LogWarning(string.Format("Property{0} not found or type mismatch", propertyPath));
                return Vector4.zero;
            }
            return (Vector4)props.objValue;
        }
        
        public string GetString(string propertyPath, bool ignoreCase = false) {
            TreeNode treeNode = null;
            var props = FindPropertyNodeFrom(propertyPath, out treeNode, ignoreCase);
            if(props == null || DataType.STRING != props.type) {
                if(null != props)
                    ULogFile.sharedInstance.LogWarning(string.Format("Property{0} not found or type mismatch", propertyPath));
                return string.Empty;
            }
            return props.stringValue;
        }

        /// <summary>
        /// Narrows the stored double to float, so precision beyond about seven significant digits
        /// is lost.
        /// </summary>
        public float GetFloat(string propertyPath, bool ignoreCase = false) {
            TreeNode treeNode = null;
            var props = FindPropertyNodeFrom(propertyPath, out treeNode, ignoreCase);
            if(props == null || DataType.FLOAT != props.type) {
                if(null != props)
                    ULogFile.sharedInstance.LogWarning(string.Format("Property{0} not found or type mismatch", propertyPath));
                return 0;
            }
            return (float)props.floatValue;
        }
        
        /// <summary>
        /// Returns FLOAT properties at full double precision.
        /// </summary>
        public double GetDouble(string propertyPath, bool ignoreCase = false) {
            TreeNode treeNode = null;
            var props = FindPropertyNodeFrom(propertyPath, out treeNode, ignoreCase);
            if(props == null || DataType.FLOAT != props.type) {
                if(null != props)
                    ULogFile.sharedInstance.LogWarning(string.Format("Property{0} not found or type mismatch", propertyPath));
                return 0;
            }
            return props.floatValue;
        }
        
        /// <summary>
        /// The TryGet methods accept only the exact stored type, log nothing and report success
        /// through the return value, setting the out value to the type's default on failure.
        /// </summary>
        public bool TryGet_Bool(string propertyPath,out bool retValue, bool ignoreCase = false) {
            TreeNode treeNode = null;
            var props = FindPropertyNodeFrom(propertyPath, out treeNode, ignoreCase);
            if(props == null || DataType.Bool != props.type) {
                retValue = false;
                return false;
            }
            retValue = props.boolValue;
            return true;
        }
        
        /// <summary>
        /// A UINT property is rejected here, although GetInt would convert it.
        /// </summary>
        public bool TryGet_Int(string propertyPath,out int retValue, bool ignoreCase = false) {
            TreeNode treeNode = null;
            var props = FindPropertyNodeFrom(propertyPath, out treeNode, ignoreCase);
            if(props == null || DataType.INT != props.type) {
                retValue = 0;
                return false;
            }
            retValue = props.intValue;
            return true;
        }

        public bool TryGet_Double(string propertyPath,out double retValue, bool ignoreCase = false) {
            TreeNode treeNode = null;
            var props = FindPropertyNodeFrom(propertyPath, out treeNode, ignoreCase);
            if(props == null || DataType.FLOAT != props.type) {
                retValue = 0;
                return false;
            }
            retValue = props.floatValue;
            return true;
        }
        
        public bool TryGet_Float(string propertyPath,out float retValue, bool ignoreCase = false) {
            TreeNode treeNode = null;
            var props = FindPropertyNodeFrom(propertyPath, out treeNode, ignoreCase);
            if(props == null || DataType.FLOAT != props.type) {
                retValue = 0;
                return false;
            }
            retValue = (float)props.floatValue;
            return true;
        }
        
        /// <summary>
        /// The stored bit pattern is cast back, so a value parsed as 4294967295 returns unchanged.
        /// </summary>
        public bool TryGet_UInt(string propertyPath,out uint retValue, bool ignoreCase = false) {
            TreeNode treeNode = null;
            var props = FindPropertyNodeFrom(propertyPath, out treeNode, ignoreCase);
            if(props == null || DataType.UINT != props.type) {
                retValue = 0;
                return false;
            }
            retValue = (uint)props.intValue;
            return true;
        }

        public bool TryGet_String(string propertyPath,out string retValue, bool ignoreCase = false) {
            TreeNode treeNode = null;
            var props = FindPropertyNodeFrom(propertyPath, out treeNode, ignoreCase);
            if(props == null || DataType.STRING != props.type) {
                retValue = string.Empty;
                return false;
            }
            retValue = props.stringValue;
            return true;
        }
        
        public bool TryGet_Vector2(string propertyPath,out Vector2 retValue, bool ignoreCase = false) {
            TreeNode treeNode = null;
            var props = FindPropertyNodeFrom(propertyPath, out treeNode, ignoreCase);
            if(props == null || DataType.VECTOR2 != props.type) {
                retValue = Vector2.zero;
                return false;
            }
            retValue = (Vector2)props.objValue;
            return true;
        }
        
        public bool TryGet_Vector3(string propertyPath,out Vector3 retValue, bool ignoreCase = false) {
            TreeNode treeNode = null;
            var props = FindPropertyNodeFrom(propertyPath, out treeNode, ignoreCase);
            if(props == null || DataType.VECTOR3 != props.type) {
                retValue = Vector3.zero;
                return false;
            }
            retValue = (Vector3)props.objValue;
            return true;
        }
        
        public bool TryGet_Vector4(string propertyPath,out Vector4 retValue, bool ignoreCase = false) {
            TreeNode treeNode = null;
            var props = FindPropertyNodeFrom(propertyPath, out treeNode, ignoreCase);
            if(props == null || DataType.VECTOR4 != props.type) {
                retValue = Vector4.zero;
                return false;
            }
            retValue = (Vector4)props.objValue;
            return true;
        }
    }
}
