/*
 * Sets each node it is run on to the CheckState given at construction, whatever state the node had
 * before.
 */
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;

namespace SelveVia.FileMind.FileSystemBrowser.HuntForFiles
{
	internal class CheckNodeOperation : TreeListOperation
	{
		#region Properties

		private CheckState CheckState { get; set; }

		#endregion

		#region Construction

		public CheckNodeOperation(CheckState checkState)
		{
			CheckState = checkState;
		}

		#endregion


		#region Overrides

		public override void Execute(TreeListNode node)
		{
			// The value is assigned to the node the tree list passes in; this operation never
			// reads the node's own state.
			node.CheckState = CheckState;
		}

		#endregion
	}
}
