/*
 * Checkable tree list of found files, grouped under folder rows, which sit under one root "Select
 * / deselect all" row. Files come in through AddFoundInfo, either from outside callers or from
 * files and folders dropped on the control, which are walked recursively. m_foldersList maps
 * directory paths to their folder rows and defaultNode holds the root, and RemoveNode and Clear
 * keep both in step with the tree. NodeChanged pushes a check change down to descendants and up to
 * ancestors, guarded by IsNodeChanging, and then raises FindListNodeChanged. Rows with children
 * are drawn by FindListViewInfo as one spanning cell.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Data;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;
using DevExpress.XtraTreeList.ViewInfo;
using DevExpress.XtraTreeList.Painter;
using SelveVia.FileMind.FileSystemBrowser.Shell;
using SelveVia.FileMind.MetaLibs.Etc;
using SelveVia.FileMind.Visualization;
using DevExpress.XtraTreeList.Columns;
using System.IO;
using System.Drawing.Imaging;
using DevExpress.XtraEditors;

namespace SelveVia.FileMind.FileSystemBrowser.HuntForFiles
{
    public class ucFindList : TreeList
    {
        /// <summary>
        /// Set false when a drop starts, and true when the splash is cancelled or the drop
        /// finishes. AddFoundFileSystemElement checks it before each entry, so setting it ends the
        /// recursive walk.
        /// </summary>
        public bool StopDragDropFilesProcessing;

        /// <summary>
        /// Both lists are gathered over the whole tree after each user check change.
        /// </summary>
        public delegate void FindListNodeChangedEventHandler(object sender, List<TreeListNode> checkedNodes, List<TreeListNode> totalNodes);
        public event FindListNodeChangedEventHandler FindListNodeChanged;

        /// <summary>
        /// Keys are directory full paths and values are their folder rows. Lookups find the
        /// existing group for a file and the parent group for a new subfolder.
        /// </summary>
        private Dictionary<string, TreeListNode> m_foldersList = new Dictionary<string, TreeListNode>();
        /// <summary>
        /// The root row is created the first time a folder needs a top-level place. It is set to
        /// null when it is removed or the list is cleared, so it is created again later.
        /// </summary>
        private TreeListNode defaultNode;
        /// <summary>
        /// Kept true while NodeChanged propagates check states, so the changes it makes to other
        /// nodes do not re-enter the handler.
        /// </summary>
        public bool IsNodeChanging { get; set; }

        #region Constructors

        public ucFindList()
        {
            TreeListColumn columnName = new TreeListColumn();
            columnName.Caption = "Name";
            columnName.FieldName = "Name";
            columnName.MinWidth = 135;
            columnName.Name = "colmnName";
            columnName.UnboundType = UnboundColumnType.String;
            columnName.Visible = true;
            columnName.VisibleIndex = 0;

            TreeListColumn columnSize = new TreeListColumn();
            columnSize.Caption = "Size (KB)";
            columnSize.FieldName = "SizeInKBStr";
            columnSize.MinWidth = 35;
            columnSize.AppearanceCell.Options.UseTextOptions = true;
            columnSize.AppearanceCell.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            columnSize.Name = "columnSizeInKBStr";
            columnSize.UnboundType = UnboundColumnType.String;
            columnSize.Visible = true;
            columnSize.VisibleIndex = 2;

            TreeListColumn columnType = new TreeListColumn();
            columnType.Caption = "Type";
            columnType.FieldName = "TypeName";
            columnType.MinWidth = 35;
            columnType.Name = "colmnType";
            columnType.UnboundType = UnboundColumnType.String;
            columnType.Visible = false;

            TreeListColumn columnDateModified = new TreeListColumn();
            columnDateModified.Caption = "Date Modified";
            columnDateModified.FieldName = "LastWriteTimeStr";
            columnDateModified.MinWidth = 35;
            columnDateModified.Name = "colmnDateTime";
            columnDateModified.UnboundType = UnboundColumnType.String;
            columnDateModified.Visible = true;
            columnDateModified.VisibleIndex = 4;

            TreeListColumn columnFolder = new TreeListColumn();
            columnFolder.Caption = "Folder";
            columnFolder.FieldName = "Folder";
            columnFolder.MinWidth = 135;
            columnFolder.Name = "colmnFolder";
            columnFolder.UnboundType = UnboundColumnType.String;
            columnFolder.Visible = false;

            // The order of this array fixes the order of values in AddFoundInfo's AppendNode
            // arrays: name, folder path, size, type, date.
            this.Columns.AddRange(new TreeListColumn[] 
            { 
                columnName,
                columnFolder,
                columnSize,
                columnType,
                columnDateModified
            });

            this.NodeChanged += ucFindList_NodeChanged;
            this.CustomDrawNodeCell += ucFindList_CustomDrawNodeCell;
            this.KeyDown += ucFindList_KeyDown;

            this.NodeCellStyle += ucFindList_NodeCellStyle;
            AllowDrop = true;
            DragOver += ucFindList_DragOver;
            DragDrop += ucFindList_DragDrop;
        }

        private void ucFindList_DragDrop(object sender, DragEventArgs e)
        {
            // Only file drops are handled; any other drag data is ignored.
            if (!e.Data.GetDataPresent(DataFormats.FileDrop)) return;

            StopDragDropFilesProcessing = false;
            // The splash's cancel action sets the stop flag and re-enables the form named
            // MainForm.
            LongProcessSplashForm form = LongProcessSplashForm.RunInstance(Application.OpenForms["MainForm"], new SelveVia.FileMind.MetaLibs.Etc.Action(
                () => {
                    this.StopDragDropFilesProcessing = true;
                    Application.OpenForms["MainForm"].Enabled = true;
                }));
            
            try
            {

            // FileDrop data is an array of path strings. Each path is added, and folders are
            // walked recursively.
            Array files = (Array)e.Data.GetData(DataFormats.FileDrop);
            foreach (string fileName in files)
            {
                AddFoundFileSystemElement(fileName);
            }
            }
            finally
            {
                // Runs even if adding throws. Leaving the stop flag true makes any pending
                // recursive calls return at once until the next drop resets it.
                form.Close();
                this.StopDragDropFilesProcessing = true;
                Application.OpenForms["MainForm"].Enabled = true;
            }
        }

        private void AddFoundFileSystemElement(string fullName)
        {
            if (this.StopDragDropFilesProcessing) return;
            // Pumps messages for each entry so a cancel on the splash can run in the middle of the
            // walk; that is why the stop flag is checked first.
            Application.DoEvents();
            // A path that is neither an existing file nor an existing directory is skipped without
            // notice.
            if (File.Exists(fullName))
            {
                AddFoundInfo(new FoundInfoEventArgs(new FileInfo(fullName)));
            }
            else if (Directory.Exists(fullName))
            {
                // Depth-first walk. A folder becomes a row only through the files found inside it,
                // because only files reach AddFoundInfo.
                string[] fileSystemEntries = Directory.GetFileSystemEntries(fullName);
                for (int i = 0; i < fileSystemEntries.Length; i++)
                {
                    AddFoundFileSystemElement(fileSystemEntries[i]);
                }
            }
        }

        private void ucFindList_DragOver(object sender, DragEventArgs e)
        {
            // For other data the drag effect is left unchanged.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
                e.Effect = DragDropEffects.Copy | DragDropEffects.Scroll;
        }

        void ucFindList_NodeCellStyle(object sender, GetCustomNodeCellStyleEventArgs e)
        {
            // Only checked file rows are tinted; checked folder rows keep their normal colour.
            if (e.Node.Checked && ((ShellFolder)e.Node.Tag).IsFile)
            {
                e.Appearance.BackColor = Color.LightSteelBlue;
            }
        }

        private void ucFindList_KeyDown(object sender, KeyEventArgs e)
        {
            // The new state is the inverse of the first selected node's state and is applied to
            // every selected node, so a mixed selection becomes uniform. For example, if the first
            // node is checked, all selected nodes become unchecked.
            if (e.KeyCode == Keys.Space && this.Selection.Count > 1)
            {
                this.BeginUpdate();
                bool set = true;
                for (int i = 0; i < this.Selection.Count; i++)
                {
                    if (i == 0)
                        set = !this.Selection[i].Checked;
                    this.Selection[i].Checked = set;
                }
                this.EndUpdate();
                e.Handled = true;

            }
            // Rows that have children are deselected and skipped. Leaf rows go through RemoveNode,
            // which also removes parents left empty.
            if (e.KeyCode == Keys.Delete && this.Selection.Count > 0)
            {
                this.BeginUpdate();
                while (this.Selection.Count > 0)
                {
                    if (this.Selection[0].Nodes.Count > 0)
                    {
                        this.Selection[0].Selected = false;
                        continue;
                    }

                    int cntBefore = this.Selection.Count;
                    this.RemoveNode(this.Selection[0]);
                    // If a removal leaves the selection count unchanged at one, the loop would
                    // keep retrying the same node, so it stops.
                    if (cntBefore == this.Selection.Count && this.Selection.Count == 1) break;
                }
                this.EndUpdate();
                e.Handled = true;
            }
        }

        private void ucFindList_CustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs e)
        {
            // The size text is read from the row's ShellFolder rather than from the stored cell
            // value.
            if (e.Column.FieldName == "SizeInKBStr") e.CellText = ((ShellFolder)e.Node.Tag).SizeInKBStr;
        }

        private void ucFindList_NodeChanged(object sender, NodeChangedEventArgs e)
        {
            // Reacts only to check-state changes, and not to those it makes itself while
            // propagating.
            if (e.ChangeType == NodeChangeTypeEnum.CheckedState && !IsNodeChanging)
            {
                this.IsNodeChanging = true;

                // Clicking an indeterminate node makes it fully checked, and that state is then
                // pushed to its children.
                if (e.Node.CheckState == CheckState.Indeterminate)
                    e.Node.CheckState = CheckState.Checked;

                // Applies the node's final state to all its descendants.
                this.ChangeSubNodesCheckState(e.Node.Nodes, e.Node.CheckState);

                // Recomputes every ancestor's state from its children, up to the root.
                if (e.Node.ParentNode != null)
                    this.ChangeParentNodeCheckState(e.Node, e.Node.CheckState);

                if (FindListNodeChanged != null)
                {
                    // Both lists are rebuilt over the whole tree on each change.
                    FindListNodeChanged(this, this.GetCheckedNodes(this.Nodes, null), this.GetTotalNodes(this.Nodes, null));
                }

                this.IsNodeChanging = false;
            }
        }
        #endregion Constructors

        #region Attributes

        /// <summary>
        /// Removes a node and all child nodes from the tree. If a node is left without any child nodes, it is also removed.
        /// </summary>
        /// <param name="treeListNode"></param>
        public void RemoveNode(TreeListNode treeListNode)
        {
            // The parent is captured before removal so it can be checked for emptiness afterwards.
            var parent = treeListNode.ParentNode;
            // A folder row at any level leaves the path map only once empty, so a later file from
            // that folder makes a new group.
            if (treeListNode.Level >= 1 && treeListNode.Nodes.Count == 0)
            {
                m_foldersList.Remove(((ShellFolder)treeListNode.Data).Path);
            }
            // Removing the empty root clears defaultNode, so AddFoundInfo creates a new root when
            // the next file arrives.
            if (treeListNode.Level == 0 && treeListNode.Nodes.Count == 0)
            {
                defaultNode = null;
            }
            Nodes.Remove(treeListNode);
            // Climbs upward. Removing the last file of folder b under folder a removes b, then a
            // if it is now empty, and then the root.
            if (parent != null && parent.Nodes.Count == 0) RemoveNode(parent);
        }
        #endregion Attributes

        #region Methods

        #region Others

        /// <summary>
        /// Replaces the default layout so folder and root rows render as one spanning cell.
        /// </summary>
        protected override TreeListViewInfo CreateViewInfo()
        {
            return new FindListViewInfo(this);
        }

        /// <summary>
        /// Changes the value of parent node depending of the actual state
        /// </summary>
        /// <param name="treeListNode"></param>
        /// <param name="state"></param>
        private void ChangeParentNodeCheckState(TreeListNode treeListNode, CheckState state)
        {
            // The parent's state comes from comparing the checked and total counts over its child
            // nodes. For example, 3 of 5 gives Indeterminate, 5 of 5 gives Checked and 0 of 5
            // gives Unchecked; with no children, 0 equals 0 and gives Checked.
            this.BeginUpdate();

            TreeListNode parentNode = treeListNode.ParentNode;
            if (parentNode != null)
            {
                int checkedChildNodes = this.GetCheckedNodes(parentNode.Nodes, null).Count;
                int totalChildNodes = this.GetTotalNodes(parentNode.Nodes, null).Count;
                if (checkedChildNodes != totalChildNodes && checkedChildNodes > 0)
                {
                    parentNode.CheckState = CheckState.Indeterminate;
                }
                else if (checkedChildNodes == totalChildNodes)
                {
                    parentNode.CheckState = CheckState.Checked;
                }
                else
                {
                    parentNode.CheckState = CheckState.Unchecked;
                }

                if (parentNode.Nodes.Count > 0)
                {
                    // Recurses to the parent's own parent, and stops when a node has no parent.
                    this.ChangeParentNodeCheckState(parentNode, state);
                }
            }

            this.EndUpdate();
        }

        /// <summary>
        /// Change the state of checks on subnodes
        /// </summary>
        /// <param name="treeListNodes"></param>
        /// <param name="state">indica el estado que deseamos aplicar</param>
        private void ChangeSubNodesCheckState(TreeListNodes treeListNodes, CheckState state)
        {
            treeListNodes.TreeList.BeginUpdate();

            // Applies CheckNodeOperation with the given state to the passed collection only, not
            // the whole tree.
            this.NodesIterator.DoLocalOperation(new CheckNodeOperation(state), treeListNodes);

            treeListNodes.TreeList.EndUpdate();

        }

        /// <summary>
        /// Allows you to select / deselect all Nodes
        /// </summary>
        /// <param name="select">Indica, si deseamos seleccionar o deseleccionar todos los nodos</param>
        public void SelectDeselectNodes(bool select)
        {
            this.BeginUpdate();
            // Runs over the whole tree, so the root, folders and files all get the same state.
            this.NodesIterator.DoOperation(new CheckNodeOperation(select ? CheckState.Checked : CheckState.Unchecked));
            this.EndUpdate();
        }

        /// <summary>
        /// Allows you to get a List of checked nodes.
        /// </summary>
        /// <param name="treeListNodes">Source nodes.</param>
        /// <param name="nodes">Nodes List. Can be null.</param>
        /// <returns>Return a list of nodes.</returns>
        public List<TreeListNode> GetCheckedNodes(TreeListNodes treeListNodes, List<TreeListNode> nodes)
        {
            SelectedNodeOperation operation = new SelectedNodeOperation();
            // The result is the list built by a fresh SelectedNodeOperation over treeListNodes;
            // the nodes argument plays no part.
            this.NodesIterator.DoLocalOperation(operation, treeListNodes);

            return operation.Nodes;
        }

        /// <summary>
        /// Allows you to get a list of total nodes.
        /// </summary>
        /// <param name="treeListNodes">Source nodes</param>
        /// <param name="nodes">Nodes List. Can be null.</param>
        /// <returns>Return a list of nodes.</returns>
        public List<TreeListNode> GetTotalNodes(TreeListNodes treeListNodes, List<TreeListNode> nodes)
        {
            TotalNodeOperation operation = new TotalNodeOperation();
            // The result is the list built by a fresh TotalNodeOperation over treeListNodes.
            this.NodesIterator.DoLocalOperation(operation, treeListNodes);

            return operation.Nodes;
        }

        /// <summary>
        /// Finds or builds the folder group for the file's directory, then adds the file as a
        /// checked row unless a row with the same path is already in that group.
        /// </summary>
        public void AddFoundInfo(FoundInfoEventArgs e)
        {
            TreeListNode folderNode = null;

            // A file with no Directory leaves folderNode null, so the loop below throws.
            if (e.Info.Directory != null)
            {
                ShellFolder shellFolder;
                try
                {
                    // If a ShellFolder cannot be built for the directory, the file is dropped
                    // without a row.
                    shellFolder = new ShellFolder(e.Info.Directory.FullName);
                }
                catch (Exception)
                {
                    return;
                }
                DevExpress.Utils.ImageCollection imageList = (DevExpress.Utils.ImageCollection)this.SelectImageList;
                // Syncs the tree's select image collection with ShellFolder.ImageList before icon
                // indexes from ShellFolder are assigned.
                ShellImageList.UpdateImageList(ref imageList, ShellFolder.ImageList);
                if (m_foldersList.ContainsKey(e.Info.Directory.FullName))
                {
                    folderNode = m_foldersList[e.Info.Directory.FullName];
                }
                else
                {
                    TreeListNode parentFolderNode = null;

                    // A new folder nests only under its direct parent directory, and only if that
                    // parent already has a row. For example, if C:\a exists, files in C:\a\b go
                    // under a row captioned "b". Files in C:\x\y, with only C:\x\y\z present, get
                    // a root-level row captioned with their full path.
                    if (e.Info.Directory.Parent != null &&
                        m_foldersList.ContainsKey(e.Info.Directory.Parent.FullName))
                    {
                        parentFolderNode = m_foldersList[e.Info.Directory.Parent.FullName];
                    }

                    if (parentFolderNode == null)
                    {
                        if (defaultNode == null)
                        {
                            // The root row is created on demand with no icon.
                            defaultNode = AppendNode(new object[] { "Select / deselect all", "", "", "", "" }, null, shellFolder);
                            defaultNode.ImageIndex = -1;
                            defaultNode.SelectImageIndex = -1;
                        }

                        folderNode = AppendNode(new object[] { shellFolder.Path, "", "", "", "" }, defaultNode, shellFolder);
                    }
                    else
                    {
                        folderNode = AppendNode(new object[] { shellFolder.Name, "", "", "", "" }, parentFolderNode, shellFolder);
                    }

                    // Registers the folder so later files and subfolders of this directory find
                    // it.
                    m_foldersList.Add(e.Info.Directory.FullName, folderNode);
                }

                folderNode.ImageIndex = shellFolder.ImageIndex;
                folderNode.SelectImageIndex = shellFolder.ImageIndex;

                folderNode.Expanded = true;
                defaultNode.Expanded = true;
            }
            // A row whose path matches the file's full path means the file is already listed, so
            // its folder is expanded and nothing is added. This keeps a file that is dropped twice
            // to a single row.
            foreach (TreeListNode node in folderNode.Nodes)
            {
                if (((ShellFolder)node.Data).Path == e.Info.FullName)
                {
                    node.ParentNode.Expanded = true;
                    return;
                }
            }

            // The file's ShellFolder gets the folder row's ShellFolder as its parent. If Init
            // returns false, the file is skipped.
            ShellFolder fileShellFolder = new ShellFolder(e.Info.FullName, (ShellFolder)folderNode.Tag);
            if (!fileShellFolder.Init())
            {
                return;
            }
            TreeListNode treeListNode;
            if (e.Info.Directory != null)
            {
                // The caption is the text after the last backslash of the path.
                treeListNode = AppendNode(new object[] { fileShellFolder.Path.Substring(fileShellFolder.Path.LastIndexOf("\\") + 1),
                    fileShellFolder.Path,
                    fileShellFolder.SizeInKB,
                    fileShellFolder.FileTypeStr,
                    fileShellFolder.LastWriteTimeStr}, folderNode, fileShellFolder);
                treeListNode.Checked = true;
                treeListNode.ImageIndex = fileShellFolder.ImageIndex;
                treeListNode.SelectImageIndex = fileShellFolder.ImageIndex;
            }
            // Refreshes once per added file.
            this.Refresh();
        }

        /// <summary>
        /// Clears all three pieces of state together. Clearing only the nodes would leave map
        /// entries pointing at removed rows, and AddFoundInfo would attach new files to them.
        /// </summary>
        public void Clear()
        {
            this.Nodes.Clear();
            m_foldersList.Clear();
            defaultNode = null;
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            TreeListHitInfo hi = this.CalcHitInfo(this.PointToClient(Control.MousePosition));
            // A double-click on the root row does nothing, not even the base handling. Elsewhere
            // it toggles the hit node's check, which NodeChanged then propagates.
            if(hi.Node != this.defaultNode)
            {
                if(hi.Node != null)
                {
                    this.BeginUpdate();
                    hi.Node.Checked = !hi.Node.Checked;
                    this.EndUpdate();
                }

                base.OnDoubleClick(e);   
            }
        }
        #endregion Others
        #endregion Methods
    }
}
