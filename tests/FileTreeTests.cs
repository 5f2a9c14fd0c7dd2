/*
 * Builds a folder tree from a list of slash-separated paths and queries it for files, folders,
 * listings and full paths. Loading a second list replaces the first tree instead of merging with
 * it.
 */
using System.Collections.Generic;
using Common;
using Xunit;

public class FileTreeTests
{
    [Fact]
    public void FileListBuildsFoldersAndFiles()
    {
        FileListFile list = new FileListFile { "readme.txt", "data/a.bin", "data/sub/b.bin", "data/sub/c.bin" };
        FileTree tree = new FileTree();
        Assert.True(tree.LoadFromFileList(list));

        Assert.True(tree.IsFile("data/a.bin"));
        Assert.False(tree.IsDirectory("data/a.bin"));
        // A backslash separator is accepted as well as a forward slash.
        Assert.True(tree.IsDirectory("data\\sub"));
        Assert.False(tree.IsFile("data/sub"));
        Assert.False(tree.IsFile("data/none.bin"));
        Assert.Equal(new[] { "a.bin" }, tree.GetFiles("data"));
        Assert.Equal(new[] { "sub" }, tree.GetDirectories("data"));

        // The order of the whole-tree listing is not checked, so it is sorted first; full paths
        // come back with forward slashes.
        List<string> all = tree.GetAllFiles();
        all.Sort(System.StringComparer.Ordinal);
        Assert.Equal(new[] { "data/a.bin", "data/sub/b.bin", "data/sub/c.bin", "readme.txt" }, all);
        Assert.Equal(new[] { "data/sub/b.bin", "data/sub/c.bin" }, tree.GetAllFiles("data/sub"));

        // The indices pick data after readme.txt and sub after a.bin, which is the order in which
        // the paths were listed.
        Node sub = tree.GetRootNode.children[1].children[1];
        Assert.Equal("data/sub", sub.fullPath);
    }

    [Fact]
    public void LoadingAgainReplacesTheTree()
    {
        FileTree tree = new FileTree();
        tree.LoadFromFileList(new FileListFile { "old/a.txt" });
        tree.LoadFromFileList(new FileListFile { "new/b.txt" });

        Assert.False(tree.IsDirectory("old"));
        Assert.Equal(new[] { "new/b.txt" }, tree.GetAllFiles());
        Assert.Empty(tree.GetAllFiles("old"));
    }
}
