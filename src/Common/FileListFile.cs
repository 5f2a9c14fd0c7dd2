using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// A list of file paths, '/' separated, as FileTree.LoadFromFileList reads it.
    /// </summary>
    public class FileListFile : List<string>
    {
    }
}
