/*
 * Drives a real MainForm. It drops files and folders on its list by calling Control.OnDragDrop
 * through reflection, then checks the ticked and total rows, the status text, and that the splash
 * window has closed. A second test clicks Scrub then Stop at once, then Scrub again. WaitFor pumps
 * messages while polling, so the worker's posted updates can reach the status label.
 */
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
            // Show creates the window and its controls before anything is dropped on them.
            form.Show();
            ucFindList list = form.Controls.OfType<ucFindList>().Single();

            Drop(list, root);
            // a.txt is dropped again after its folder, so it must not get a second row.
            Drop(list, a);

            // Only file rows count as ticked, so the folder rows are left out and the paths are
            // sorted before comparing.
            Assert.Equal(new[] { a, b }, list.GetCheckedNodes(list.Nodes, null).Select(n => ((ShellFolder)n.Tag).Path).OrderBy(p => p));
            // The total also counts only the two files.
            Assert.Equal(2, list.GetTotalNodes(list.Nodes, null).Count);
            TreeListNode all = list.Nodes.Cast<TreeListNode>().Single();
            Assert.Equal(CheckState.Checked, all.CheckState);
            // The status text sits on a control one level below the form's own controls.
            Assert.Contains(form.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()), c => c.Text == "2 of 2 files selected");
            // The splash window came and went, and the main window is usable again.
            Assert.Empty(Application.OpenForms.OfType<LongProcessSplashForm>());
            Assert.True(form.Enabled);
            form.Hide();
        }

        [Fact]
        public void StopDropsTheQueuedScrubsAndScrubReportsEachResult()
        {
            // A .txt file is declined by the scavenger, so a finished scrub reports "not
            // scrubbed".
            string file = Path.Combine(Path.GetTempPath(), "qf-stop-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "notes");
            MainForm form = new MainForm();
            form.Show();
            Drop(form.Controls.OfType<ucFindList>().Single(), file);
            Control[] controls = form.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>()).ToArray();
            Button scrub = controls.OfType<Button>().Single(c => c.Text == "Scrub"), stop = controls.OfType<Button>().Single(c => c.Text == "Stop");
            Label status = controls.OfType<Label>().Single();

            scrub.PerformClick();
            // With Stop clicked right after Scrub, no status containing "scrubbed" may appear
            // within 3 seconds.
            stop.PerformClick();
            Assert.False(WaitFor(() => status.Text.Contains("scrubbed"), 3));

            scrub.PerformClick();
            Assert.True(WaitFor(() => status.Text == Path.GetFileName(file) + ": not scrubbed", 30));
            form.Hide();
        }

        private static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime deadline = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < deadline)
            {
                // Pumping messages lets callbacks posted to this thread run and update the label
                // being polled.
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            // The condition is checked once more, so a success right at the deadline still counts.
            return condition();
        }

        /// <summary>
        /// Raises a drop of the given paths on the control, as the desktop does.
        /// </summary>
        internal static void Drop(Control target, params string[] paths)
        {
            // The DataObject carries the paths in FileDrop format, as a desktop drop would.
            DragEventArgs e = new DragEventArgs(new DataObject(DataFormats.FileDrop, paths), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
            // OnDragDrop is protected. Its MethodInfo is taken from Control, and Invoke calls it
            // virtually, so the target's own override runs.
            typeof(Control).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, new object[] { e });
        }
    }
}
