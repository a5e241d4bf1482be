/*
 * Checks the shell wrappers against real folders: ShellFolder, PIDL and RelPIDL, the name-type
 * comparer, Utilities.SearchPathForFile and ShellImageList. Each test gets its own temp folder
 * with notes.txt, and Dispose deletes that folder. The tests cover the name, path, type, size,
 * date and tooltip of folders and files. They also cover combining, appending, removing and
 * inserting pidl items and comparing them, sort order, lookup through PATH, and whether icon
 * indexes fall inside the image collection.
 */
using System;
using System.IO;
using DevExpress.Utils;
using SelveVia.FileMind.FileSystemBrowser.Shell;
using SelveVia.FileMind.MetaLibs.Etc;
using Xunit;

namespace QuickFix.Tests
{
    /// <summary>
    /// The shell wrappers over the shell stand-in (stubs/shell32), each test in a folder of its
    /// own holding one 2500-byte text file.
    /// </summary>
    public class ShellTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "qf-shell-" + Guid.NewGuid().ToString("N"));
        private readonly string m_file;

        public ShellTests()
        {
            Directory.CreateDirectory(m_dir);
            m_file = Path.Combine(m_dir, "notes.txt");
            // The file holds 2500 zero bytes, which the size check below expects to show as "2
            // KB".
            File.WriteAllBytes(m_file, new byte[2500]);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        [Fact]
        public void FolderFromPathIsAFolderWithThatPathAndName()
        {
            // Made from a path alone, the folder has no parent and is a root folder.
            ShellFolder folder = new ShellFolder(m_dir);
            Assert.False(folder.IsFile);
            Assert.Equal(m_dir, folder.Path);
            Assert.Equal(Path.GetFileName(m_dir), folder.Name);

            // The full pidl of a root folder is a copy of its own, so disposing it leaves the folder whole.
            folder.PIDL.FullPIDL(folder).Dispose();
            Assert.Equal(m_dir, folder.Path);
        }

        [Fact]
        public void FileInAFolderHasItsPathSizeTypeDateAndToolTip()
        {
            // A file is built with its parent folder, and Init must succeed before its properties
            // are read.
            ShellFolder file = new ShellFolder(m_file, new ShellFolder(m_dir));
            Assert.True(file.Init());
            Assert.True(file.IsFile);
            Assert.Equal(m_file, file.Path);
            Assert.Equal("notes.txt", file.Name);
            // 2500 / 1024 is about 2.44, which shows as "2 KB".
            Assert.Equal("2 KB", file.SizeInKBStr);
            Assert.Equal("TXT File", file.FileTypeStr);
            // The date is expected in DateTime.ToString form for the current culture.
            Assert.Equal(File.GetLastWriteTime(m_file).ToString(), file.LastWriteTimeStr);
            Assert.Contains("TXT File", file.ToolTipText);

            // A bound subfolder is asked about through its parent, which its pidl belongs to.
            Directory.CreateDirectory(Path.Combine(m_dir, "sub"));
            RelPIDL sub = (RelPIDL)new PIDL(Path.Combine(m_dir, "sub")).Last.Clone();
            Assert.Contains("File Folder", new ShellFolder(sub, new ShellFolder(m_dir)).ToolTipText);
        }

        [Fact]
        public void PidlsCombineAppendInsertAndRemoveByPath()
        {
            PIDL dir = new PIDL(m_dir);
            PIDL file = new PIDL(m_file);
            // Last is the relative item for notes.txt alone, used below to build paths onto dir.
            RelPIDL name = file.Last;

            Assert.Equal(m_file, new PIDL(dir.Combine(name).pidl).Path);
            // Comparing with a string goes by path.
            Assert.True(dir.Combine(name) == m_file);

            PIDL appended = (PIDL)dir.Clone();
            Assert.True(appended.Append(name));
            Assert.Equal(m_file, appended.Path);
            // Cast to RelPIDL, two pidls compare equal when they name the same item.
            Assert.True((RelPIDL)appended == (RelPIDL)file);
            Assert.True(appended.RemoveLast());
            Assert.Equal(m_dir, appended.Path);
            Assert.True((RelPIDL)appended == (RelPIDL)dir);
            Assert.True((RelPIDL)appended != (RelPIDL)file);

            RelPIDL inserted = (RelPIDL)name.Clone();
            // Insert puts dir in front of the single item, which turns it back into the file's
            // full pidl.
            Assert.True(inserted.Insert(dir));
            Assert.Equal(m_file, new PIDL(inserted.pidl).Path);
        }

        [Fact]
        public void ComparerPutsFoldersBeforeFilesThenSortsByName()
        {
            Directory.CreateDirectory(Path.Combine(m_dir, "zeta"));
            File.WriteAllText(Path.Combine(m_dir, "alpha.txt"), "a");
            ShellFolder dir = new ShellFolder(m_dir);
            // The items are listed out of order: the file, then the folder, then alpha.txt.
            ShellFolder[] items = { new ShellFolder(m_file, dir), new ShellFolder(Path.Combine(m_dir, "zeta"), dir), new ShellFolder(Path.Combine(m_dir, "alpha.txt"), dir) };
            foreach (ShellFolder item in items) item.Init();

            Array.Sort(items, new ShellFolderNameTypeComparer());

            // zeta comes first even though its name sorts last, because folders go before files.
            // The files then follow by name.
            Assert.Equal(new[] { "zeta", "alpha.txt", "notes.txt" }, Array.ConvertAll(items, i => i.Name));
        }

        [Fact]
        public void SearchPathForFileFindsAFileInAPathFolder()
        {
            string path = Environment.GetEnvironmentVariable("PATH");
            // A folder that does not exist comes first, so the lookup has to pass over it to reach
            // m_dir.
            Environment.SetEnvironmentVariable("PATH", "/nonexistent:" + m_dir + ":" + path);
            try
            {
                string found;
                Assert.True(Utilities.SearchPathForFile("notes.txt", out found));
                Assert.Equal(m_file, found);
            }
            finally
            {
                // PATH is shared across the process, so it is put back even if the lookup fails.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void UpdateImageListFillsACollectionThatTheIconIndexesPointInto()
        {
            ImageCollection images = null;
            // Passing null by ref gets back a filled collection.
            ShellImageList.UpdateImageList(ref images, ShellFolder.ImageList);
            Assert.NotEmpty(images.Images);

            ShellFolder folder = new ShellFolder(m_dir);
            ShellFolder file = new ShellFolder(m_file, folder);
            file.Init();
            Assert.InRange(folder.ImageIndex, 0, images.Images.Count - 1);
            Assert.InRange(file.ImageIndex, 0, images.Images.Count - 1);
            // The folder and file icons are at different indexes in the same collection.
            Assert.NotEqual(folder.ImageIndex, file.ImageIndex);
        }
    }
}
