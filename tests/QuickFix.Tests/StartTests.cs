using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;
using SelveVia.FileMind.FileSystemBrowser.HuntForFiles;
using SelveVia.FileMind.FileSystemBrowser.Shell;
using SelveVia.FileMind.Visualization;
using SelveVia.QuickFix;
using Xunit;

namespace QuickFix.Tests
{
    public class StartTests
    {
        [Fact]
        public void FilesAndFoldersDroppedOnTheMainWindowAreListedOnceAndTicked()
        {
            string root = Path.Combine(Path.GetTempPath(), "qf-drop-" + Guid.NewGuid().ToString("N"));
            string a = Path.Combine(root, "a.txt"), b = Path.Combine(root, "sub", "b.txt");
            Directory.CreateDirectory(Path.Combine(root, "sub"));
            File.WriteAllText(a, "a");
            File.WriteAllText(b, "b");

            MainForm form = new MainForm();
            form.Show();
            ucFindList list = form.Controls.OfType<ucFindList>().Single();

            Drop(list, root);
            Drop(list, a);

            Assert.Equal(new[] { a, b }, list.GetCheckedNodes(list.Nodes, null).Select(n => ((ShellFolder)n.Tag).Path).OrderBy(p => p));
            Assert.Equal(2, list.GetTotalNodes(list.Nodes, null).Count);
            TreeListNode all = list.Nodes.Cast<TreeListNode>().Single();
            Assert.Equal(CheckState.Checked, all.CheckState);
            Assert.Contains(form.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()), c => c.Text == "2 of 2 files selected");
            // The splash window came and went, and the main window is usable again.
            Assert.Empty(Application.OpenForms.OfType<LongProcessSplashForm>());
            Assert.True(form.Enabled);
            form.Hide();
        }

        /// <summary>
        /// Raises a drop of the given paths on the control, as the desktop does.
        /// </summary>
        internal static void Drop(Control target, params string[] paths)
        {
            DragEventArgs e = new DragEventArgs(new DataObject(DataFormats.FileDrop, paths), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
            typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { e });
        }
    }
}
