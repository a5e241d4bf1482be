/*
 * Builds the QuickFix window and ties it to the shared metadata worker: each ticked file in the
 * list becomes a scrub job, and the worker's answers come back to the status line and the progress
 * bar. OnLoad fetches the worker, gives it its stop check and progress handler, and queues its
 * initialization; closing saves the settings and queues its termination. The Stop button and the
 * worker share one flag that each poll resets, so one press answers true to one poll only.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraTreeList.Nodes;
using SelveVia.FileMind.FileSystemBrowser.HuntForFiles;
using SelveVia.FileMind.FileSystemBrowser.Shell;
using SelveVia.FileMind.MetaLibs.Concurrency;
using SelveVia.QuickFix.Properties;

namespace SelveVia.QuickFix
{
    /// <summary>
    /// Main window: the file list, the buttons that scrub the ticked files, stop and clear, the
    /// "Save original file" setting, a status line and the progress indicator of the worker.
    /// </summary>
    public class MainForm : Form
    {
        #region Fields

        private ucFindList m_findList;
        private Label m_statusLabel;
        private ProgressBar m_progressBar;
        /// <summary>
        /// Set in OnLoad; the button handlers and OnFormClosing use it.
        /// </summary>
        private MetadataThread m_metadataThread;
        /// <summary>
        /// 1 after Stop was pressed, until the worker's next poll reads it.
        /// </summary>
        private int m_iStopRequested;

        #endregion

        #region Construction

        public MainForm()
        {
            Name = "MainForm";
            Text = "QuickFix";
            ClientSize = new Size(720, 460);

            m_findList = new ucFindList();
            m_findList.Dock = DockStyle.Fill;
            m_findList.SelectImageList = new ImageCollection();
            // Raised with the ticked nodes and all nodes, whose counts fill the status line.
            m_findList.FindListNodeChanged += FindList_FindListNodeChanged;

            CheckBox saveOriginalCheckBox = new CheckBox();
            saveOriginalCheckBox.Text = "Save original file";
            saveOriginalCheckBox.AutoSize = true;
            saveOriginalCheckBox.Checked = Settings.Default.SaveOriginalFile;
            // Each toggle writes the setting at once; it reaches disk only through
            // Settings.Default.Save on closing.
            saveOriginalCheckBox.CheckedChanged += (sender, e) => Settings.Default.SaveOriginalFile = saveOriginalCheckBox.Checked;

            m_statusLabel = new Label();
            m_statusLabel.AutoSize = true;
            m_progressBar = new ProgressBar();

            FlowLayoutPanel bottomPanel = new FlowLayoutPanel();
            bottomPanel.Dock = DockStyle.Bottom;
            bottomPanel.AutoSize = true;
            bottomPanel.Controls.Add(NewButton("Scrub", ScrubButton_Click));
            // Interlocked so the write is seen by the worker thread, which reads and resets the
            // flag.
            bottomPanel.Controls.Add(NewButton("Stop", (sender, e) => Interlocked.Exchange(ref m_iStopRequested, 1)));
            bottomPanel.Controls.Add(NewButton("Clear", ClearButton_Click));
            bottomPanel.Controls.Add(saveOriginalCheckBox);
            bottomPanel.Controls.Add(m_progressBar);
            bottomPanel.Controls.Add(m_statusLabel);

            // The filling list is added before the bottom panel, so WinForms docks the panel first
            // and the list takes the space left.
            Controls.Add(m_findList);
            Controls.Add(bottomPanel);
        }

        private static Button NewButton(string text, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.Click += click;
            return button;
        }

        #endregion

        #region Overrides

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Taken here, inside the message loop, so the worker posts its results to this thread.
            m_metadataThread = MetadataThread.Instance;
            // Swaps in 0 and reports whether it was 1, e.g. Stop pressed once: the first poll gets
            // true, the second false.
            m_metadataThread.m_delCheckUserInterruption = () => Interlocked.Exchange(ref m_iStopRequested, 0) == 1;
            m_metadataThread.m_evUpdateProgress += MetadataThread_UpdateProgress;
            // Queued last, after the stop check and progress handler are in place.
            m_metadataThread.Enqueue(null, EUnitOfWorkType.ScavInitialization, null);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            // Persists the value written by the checkbox's CheckedChanged.
            Settings.Default.Save();
            m_metadataThread.Enqueue(null, EUnitOfWorkType.Termination, null);
        }

        #endregion

        #region Event handlers

        private void FindList_FindListNodeChanged(object sender, List<TreeListNode> checkedNodes, List<TreeListNode> totalNodes)
        {
            m_statusLabel.Text = string.Format("{0} of {1} files selected", checkedNodes.Count, totalNodes.Count);
        }

        private void ScrubButton_Click(object sender, EventArgs e)
        {
            foreach (TreeListNode node in m_findList.GetCheckedNodes(m_findList.Nodes, null))
            {
                // Each ticked node's Tag must be a ShellFolder; its Path becomes the job's file
                // name, and ScrubDone gets the answer.
                m_metadataThread.Enqueue(new AsyncMetadataResult(0, ((ShellFolder)node.Tag).Path), EUnitOfWorkType.MetadataScrub, MetadataThread_ScrubDone);
            }
        }

        private void ClearButton_Click(object sender, EventArgs e)
        {
            m_findList.Clear();
            m_statusLabel.Text = string.Empty;
        }

        private void MetadataThread_ScrubDone(AsyncMetadataResult res)
        {
            // m_data must hold a bool; only the name is shown, e.g. C:\docs\a.pdf gives "a.pdf:
            // scrubbed".
            m_statusLabel.Text = string.Format("{0}: {1}", Path.GetFileName(res.m_sFileName), (bool)res.m_data ? "scrubbed" : "not scrubbed");
        }

        /// <summary>
        /// The data is a bool: work running or not.
        /// </summary>
        private void MetadataThread_UpdateProgress(AsyncMetadataResult res)
        {
            // True shows the moving marquee while work runs; false returns to the plain bar.
            m_progressBar.Style = (bool)res.m_data ? ProgressBarStyle.Marquee : ProgressBarStyle.Blocks;
        }

        #endregion
    }
}
