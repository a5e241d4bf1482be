/*
 * Tests the helpers for path token substitution, splitting semicolon lists, finding files, saving
 * numbered copies, NLog logging and MetadataSource path parts. The tests share process state. One
 * test changes the current directory and restores it in a finally block. Temporary files and
 * folders are created in the temp path and removed in only some of the tests.
 */
using System;
using System.IO;
using System.Linq;
using SelveVia.FileMind.MetaLibs.Etc;
using SelveVia.MetaScope.Library;
using SelveVia.QuickFix.Etc;
using Xunit;

namespace QuickFix.Tests
{
    public class UtilitiesTests
    {
        [Fact]
        public void PathSubstitutionReplacesEachTokenCaseInsensitively()
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string allUsers = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Both tokens are replaced regardless of case: %AllUsersProfile% becomes the
            // CommonApplicationData folder and %appdata% becomes the ApplicationData folder.
            Assert.Equal(allUsers + "\\a\\" + appData + "\\b", Utilities.PathSubstitutionResolve("%AllUsersProfile%\\a\\%appdata%\\b"));
            // Text without tokens comes back unchanged.
            Assert.Equal("plain\\name", Utilities.PathSubstitutionResolve("plain\\name"));
        }

        [Fact]
        public void SplittedMultilineKeepsEverythingPastTheFiftiethPieceInTheLast()
        {
            // A trailing semicolon yields an empty final piece rather than being dropped.
            Assert.Equal(new[] { "a", "b", "" }, Utilities.SplittedMultiline("a;b;").Cast<string>());
            // Joining 0 through 51 gives 52 numbers, but the result is capped at 50 pieces.
            string[] pieces = Utilities.SplittedMultiline(string.Join(";", Enumerable.Range(0, 52))).Cast<string>().ToArray();
            Assert.Equal(50, pieces.Length);
            // Pieces 0 to 48 hold one number each, and the fiftieth piece keeps the rest, joined
            // with semicolons: "49;50;51".
            Assert.Equal("49;50;51", pieces[49]);
        }

        [Fact]
        public void FilePathResolveChecksRootedPathsAndSearchesRelativeNames()
        {
            string file = Path.GetTempFileName();
            string found;
            Assert.True(Utilities.FilePathResolve(file, out found));
            Assert.Equal(file, found);
            Assert.False(Utilities.FilePathResolve(file + ".missing", out found));
            // On a miss, the out value is set to the empty string, not left null.
            Assert.Equal(string.Empty, found);
            // A relative name is found beside the program when no search path holds it.
            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Path.GetTempPath();
            // A path found that does not fit the 260-char buffer is not found.
            string longDir = Path.Combine(Path.GetTempPath(), new string('d', 200), new string('e', 100));
            Directory.CreateDirectory(longDir);
            File.WriteAllText(Path.Combine(longDir, "long.txt"), "x");
            try
            {
                Assert.True(Utilities.FilePathResolve("QuickFix.exe", out found));
                // The found path is compared after turning backslashes into forward slashes.
                Assert.Equal(typeof(Utilities).Assembly.Location, found.Replace('\\', '/'));
                Environment.CurrentDirectory = longDir;
                // The file exists in the current directory, but its full path is over 300
                // characters long.
                Assert.False(Utilities.FilePathResolve("long.txt", out found));
            }
            finally
            {
                Environment.CurrentDirectory = current;
                // Deleting the 200-character parent folder also removes the nested folder and
                // long.txt.
                Directory.Delete(Path.GetDirectoryName(longDir), true);
            }
        }

        [Fact]
        public void SaveOriginalFileCopiesToTheFirstFreeOriginalName()
        {
            string dir = Path.Combine(Path.GetTempPath(), "qf-save-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "report.docx");
            File.WriteAllText(file, "content");

            // Each call copies to the next free name: first "report (original).docx", then the
            // same name with 1 and then 2 appended.
            Utilities.SaveOriginalFile(file);
            Utilities.SaveOriginalFile(file);
            Utilities.SaveOriginalFile(file);
            // A source that does not exist produces no copy and throws nothing.
            Utilities.SaveOriginalFile(Path.Combine(dir, "missing.docx"));

            Assert.Equal(new[] { "report (original).docx", "report (original)1.docx", "report (original)2.docx", "report.docx" },
                Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            // The third copy holds the same text as the source.
            Assert.Equal("content", File.ReadAllText(Path.Combine(dir, "report (original)2.docx")));
        }

        [Fact]
        public void NLoggerWritesToTheLogBesideTheProgram()
        {
            // The runner's own domain has its base elsewhere; the program's domain has its base in
            // the program's folder, where NLog.config lies.
            string programDir = Path.GetDirectoryName(typeof(Utilities).Assembly.Location);
            AppDomain domain = AppDomain.CreateDomain("program", null, new AppDomainSetup { ApplicationBase = programDir });
            string message = "logged " + Guid.NewGuid().ToString("N");
            domain.SetData("message", message);
            // DoCallBack runs the static LogMessage inside the new domain, and the message passes
            // between domains through SetData and GetData.
            domain.DoCallBack(LogMessage);
            AppDomain.Unload(domain);

            // The log written by the program's NLog configuration must contain "ERROR " directly
            // followed by the message.
            Assert.Contains("ERROR " + message, File.ReadAllText(Path.Combine(programDir, "QuickFix.log")));
        }

        private static void LogMessage()
        {
            NLogger.Instance.WriteErrorMessage((string)AppDomain.CurrentDomain.GetData("message"));
            // Flushing makes buffered targets write before the domain is unloaded.
            NLog.LogManager.Flush();
        }

        [Fact]
        public void MetadataSourceDerivesItsPartsFromThePath()
        {
            string file = Path.GetTempFileName();
            MetadataSource source = new MetadataSource(file);
            Assert.Equal(file, source.FileName);
            // For this temp file, FileName83 equals the plain file name.
            Assert.Equal(Path.GetFileName(file), source.FileName83);
            Assert.Equal(Path.GetDirectoryName(file), source.Location);
            Assert.True(source.IsExists);
            File.Delete(file);
            // IsExists is checked again after the delete, so it reflects the file's current state
            // rather than its state at construction.
            Assert.False(source.IsExists);
        }
    }
}
