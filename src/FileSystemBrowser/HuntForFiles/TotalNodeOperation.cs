/*
 * Collects every node whose ShellFolder counts as a file into Nodes, checked or not, so its count
 * can be set against the selected files.
 */
using System.Collections.Generic;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;
using SelveVia.FileMind.FileSystemBrowser.Shell;

namespace SelveVia.FileMind.FileSystemBrowser.HuntForFiles
{
	internal class TotalNodeOperation : TreeListOperation
	{
		#region Properties

		public List<TreeListNode> Nodes { get; set; }

		#endregion

		#region Construction

		public TotalNodeOperation()
		{
			Nodes = new List<TreeListNode>();
		}

		#endregion

		#region Overrides

		public override void Execute(TreeListNode node)
		{
			// Same rule as the selected-node gathering: the Tag cast requires a ShellFolder on
			// every visited node.
			if (((ShellFolder)node.Tag).IsFile)
				Nodes.Add(node);
		}

		#endregion
	}
}
