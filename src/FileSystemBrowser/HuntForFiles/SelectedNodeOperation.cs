/*
 * Collects the checked nodes that stand for files into Nodes, in the order the tree list calls
 * Execute. Nodes is never cleared here, so reusing one instance adds to earlier results.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;
using SelveVia.FileMind.FileSystemBrowser.Shell;

namespace SelveVia.FileMind.FileSystemBrowser.HuntForFiles
{
	internal class SelectedNodeOperation : TreeListOperation
	{
		#region Properties

		public List<TreeListNode> Nodes { get; set; }

		#endregion

		#region Construction

		public SelectedNodeOperation()
		{
			Nodes = new List<TreeListNode>();
		}

		#endregion

		#region Overrides

		public override void Execute(TreeListNode node)
		{
			// Every node visited must carry a ShellFolder in Tag, or the cast throws.
			if (node.Checked && ((ShellFolder)node.Tag).IsFile)
				Nodes.Add(node);
		}

		#endregion
	}
}
