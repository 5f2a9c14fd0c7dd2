/*
 * Builds an in-memory tree of directory and file nodes from a list of slash-separated paths, then
 * answers lookups against it. LoadFromFileList must run first: it makes the root a directory and,
 * for each path, GetOrCreateDir adds missing directories plus one file node. Queries split their
 * argument on either slash, walk it with Find, and read the matched node's kind, its direct
 * children, or every file below it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Common
{
    public class Node
    {
        public Node parent;
        public string name = string.Empty;
        /// <summary>
        /// Nodes start as files; directory nodes, the loaded root included, have this set to false.
        /// </summary>
        public bool isFile = true;
        /// <summary>
        /// Created only when the first child is added, so it stays null for files and empty
        /// directories.
        /// </summary>
        public List<Node> children;

        public int childCount
        {
            get
            {
                if (children == null)
                    return 0;
                return children.Count;
            }
        }
		
		/// <summary>
		/// Filled on the first read of fullPath and returned unchanged afterwards, so it reflects
		/// name and parent at that moment.
		/// </summary>
		private string _fullPath;
		public string fullPath
		{
			get
			{
				if (_fullPath == null)
				{
					List<string> parentPath = new List<string>();
					parentPath.Add(name);
					// The node whose parent is null is the root, whose name is left out of the
					// path.
					for (Node node = parent; node != null; node = node.parent)
					{
						if (node.parent != null)
						{
							parentPath.Add(node.name);
						}
					}
					System.Text.StringBuilder strStream = StringUtils.newStringBuilder;
					// Ancestors were gathered innermost first, so counting down to index 1 writes
					// them outermost first, and index 0, this node's name, is appended last. For
					// root, a, then file c.txt the list is c.txt, a and the result is a/c.txt.
					for (int i = parentPath.Count - 1; i >= 1; i--)
					{
						strStream.Append(parentPath[i]);
						strStream.Append('/');
					}
					strStream.Append(name);
					_fullPath = strStream.ToString();
				}
				return _fullPath;
			}
		}
    }

    public class FileTree
    {
        private Node m_root = new Node();
        public Node GetRootNode { get { return m_root; } }

        public bool IsFile(string filePath)
        {
            Node node = Find(filePath.Split('/', '\\'));
            return node != null && node.isFile;
        }

        public bool IsDirectory(string dirPath)
        {
            Node node = Find(dirPath.Split('/', '\\'));
            return node != null && !node.isFile;
        }

        /// <summary>
        /// Returns bare names of the direct file children; an unknown path or a file path yields an
        /// empty list.
        /// </summary>
        public List<string> GetFiles(string dirPath)
        {
            List<string> result = new List<string>();
            Node node = Find(dirPath.Split('/', '\\'));
            if (node != null && !node.isFile && node.children != null)
            {
                for (int i = 0; i < node.children.Count; i++)
                {
                    Node n = node.children[i];
                    if (n.isFile)
                        result.Add(n.name);
                }
            }
            return result;
        }

        public List<string> GetDirectories(string dirPath)
        {
            List<string> result = new List<string>();
            Node node = Find(dirPath.Split('/', '\\'));
            if (node != null && !node.isFile && node.children != null)
            {
                for (int i = 0; i < node.children.Count; i++)
                {
                    Node n = node.children[i];
                    if (!n.isFile)
                        result.Add(n.name);
                }
            }
            return result;
        }

        public bool LoadFromFileList(FileListFile fls)
        {
            // A new Node defaults to a file, so the root is marked a directory before anything is
            // added beneath it.
            m_root.isFile = false;
            m_root.name = string.Empty;
            if (m_root.children != null)
                m_root.children.Clear();

            int fileCount = fls.Count;
            for (int i = 0; i < fileCount; ++i)
            {
                string file = fls[i];
                // Stored paths are split on forward slashes only, while queries accept either
                // slash.
                string[] sepArr = file.Split('/');
                GetOrCreateDir(sepArr);
            }

            return true;
        }

        public List<string> GetAllFiles(string rootPath = null)
        {
            Node root = m_root;
            List<string> result = new List<string>();
            if (!string.IsNullOrEmpty(rootPath))
            {
                root = Find(rootPath.Split('/', '\\'));
            }

            if (root != null)
            {
                // Used as a stack: taking from the end gives a depth-first walk without recursion.
                LinkedList<Node> nodeLinkList = new LinkedList<Node>();
                nodeLinkList.AddLast(root);
                while (nodeLinkList.Count > 0)
                {
                    Node node = nodeLinkList.Last.Value;
                    nodeLinkList.RemoveLast();
                    if (node.children != null)
                    {
                        for (int j = 0; j < node.children.Count; j++)
                        {
                            Node n = node.children[j];
                            if (n.isFile)
                            {
                                // Paths start at the tree root, not at rootPath; a rootPath naming
                                // a file gives an empty list.
                                result.Add(node.children[j].fullPath);
                            }
                            else
                            {
                                nodeLinkList.AddLast(n);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Every segment but the last must match a directory; the last matches the first child with
        /// that name of either kind, so when a file and directory share a name the earlier-added
        /// one wins.
        /// </summary>
        private Node Find(string[] sepPath)
        {
            Node parentNode = m_root;
            for (int i = 0; i < sepPath.Length - 1; i++)
            {
                string name = sepPath[i];
                if (parentNode.children == null ||
                   parentNode.children.FindIndex((n) => !n.isFile && n.name == name) == -1)
                    return null;
                int nodeIndex = parentNode.children.FindIndex((n) => !n.isFile && n.name == name);
                parentNode = parentNode.children[nodeIndex];
            }
            string fileName = sepPath[sepPath.Length - 1];
            if (parentNode.children == null)
                return null;
            return parentNode.children.Find((n) => n.name == fileName);
        }

        private Node GetOrCreateDir(string[] sepPath)
        {
            Node parentNode = m_root;
            for (int i = 0; i < sepPath.Length - 1; i++)
            {
                string name = sepPath[i];
                if (parentNode.children == null)
                    parentNode.children = new List<Node>();
                int nodeIndex = parentNode.children.FindIndex((n) => !n.isFile && n.name == name);
                if (nodeIndex == -1)
                {
                    Node newNode = new Node();
                    newNode.parent = parentNode;
                    newNode.name = name;
                    newNode.isFile = false;
                    parentNode.children.Add(newNode);
                    nodeIndex = parentNode.children.Count - 1;
                }
                parentNode = parentNode.children[nodeIndex];
            }
            // A file node is added on every call, so a path listed twice yields two same-named
            // file nodes.
            Node newFile = new Node();
            newFile.parent = parentNode;
            newFile.name = sepPath[sepPath.Length - 1];
            newFile.isFile = true;
            if (parentNode.children == null)
                parentNode.children = new List<Node>();
            parentNode.children.Add(newFile);
            // Returns the file's parent directory, not the new file node.
            return parentNode;
        }
    }
}
