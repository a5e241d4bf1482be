// Stand-in for DevExpress (XtraTreeList): TreeList, a small double-buffered Windows Forms tree with
// columns, check boxes, images, selection and vertical scrolling, and its event arguments; written
// from QuickFix's callers only.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.Nodes.Operations;
using DevExpress.XtraTreeList.Painter;
using DevExpress.XtraTreeList.ViewInfo;

namespace DevExpress.XtraTreeList
{
	/// <summary>What changed on a node.</summary>
	public enum NodeChangeTypeEnum { CheckedState }

	/// <summary>Arguments of <see cref="TreeList.NodeChanged"/>.</summary>
	public class NodeChangedEventArgs : EventArgs
	{
		public TreeListNode Node { get; internal set; }
		public NodeChangeTypeEnum ChangeType { get; internal set; }
	}

	/// <summary>Arguments of <see cref="TreeList.CustomDrawNodeCell"/>; the handler may replace CellText, which is then drawn.</summary>
	public class CustomDrawNodeCellEventArgs : EventArgs
	{
		public TreeListNode Node { get; internal set; }
		public TreeListColumn Column { get; internal set; }
		public string CellText { get; set; }
	}

	/// <summary>Arguments of <see cref="TreeList.NodeCellStyle"/>; Appearance.BackColor fills the cell.</summary>
	public class GetCustomNodeCellStyleEventArgs : EventArgs
	{
		public TreeListNode Node { get; internal set; }
		public TreeListColumn Column { get; internal set; }
		public AppearanceObject Appearance { get; internal set; }
	}

	/// <summary>What lies at a point of a <see cref="TreeList"/>; Node is null off the rows.</summary>
	public class TreeListHitInfo
	{
		public TreeListNode Node { get; internal set; }
		public TreeListColumn Column { get; internal set; }
		internal bool InCheckBox { get; set; }
	}

	/// <summary>
	/// A tree of rows with columns, check boxes and images, laid out by the
	/// <see cref="TreeListViewInfo"/> from <see cref="CreateViewInfo"/> and drawn by a <see cref="TreeListPainter"/>.
	/// </summary>
	public class TreeList : Control
	{
		#region Fields

		private readonly List<TreeListNode> m_selection = new List<TreeListNode>();
		private readonly VScrollBar m_scrollBar = new VScrollBar { Dock = DockStyle.Right, Visible = false };
		private readonly TreeListPainter m_painter = new TreeListPainter();
		private TreeListViewInfo m_viewInfo;
		private TreeListNode m_focusedNode;
		private int m_updateCount;

		#endregion

		#region Constructors

		/// <summary>Makes an empty tree.</summary>
		public TreeList()
		{
			SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint |
				ControlStyles.ResizeRedraw | ControlStyles.Selectable | ControlStyles.StandardClick | ControlStyles.StandardDoubleClick, true);
			Nodes = new TreeListNodes(this, null);
			Selection = m_selection.AsReadOnly();
			NodesIterator = new TreeListNodesIterator(this);
			BackColor = SystemColors.Window;
			m_scrollBar.ValueChanged += (s, e) => Invalidate();
			Controls.Add(m_scrollBar);
		}

		#endregion

		#region Events

		/// <summary>Raised when a node's check state changes, by code or by a click.</summary>
		public event EventHandler<NodeChangedEventArgs> NodeChanged;
		/// <summary>Raised before a cell's text is drawn.</summary>
		public event EventHandler<CustomDrawNodeCellEventArgs> CustomDrawNodeCell;
		/// <summary>Raised before a cell is filled.</summary>
		public event EventHandler<GetCustomNodeCellStyleEventArgs> NodeCellStyle;

		#endregion

		#region Properties

		/// <summary>The columns; node values follow their order.</summary>
		public TreeListColumnCollection Columns { get; } = new TreeListColumnCollection();
		/// <summary>The root nodes.</summary>
		public TreeListNodes Nodes { get; }
		/// <summary>The selected nodes, in the order they were selected.</summary>
		public ReadOnlyCollection<TreeListNode> Selection { get; }
		/// <summary>Runs operations over the nodes.</summary>
		public TreeListNodesIterator NodesIterator { get; }
		/// <summary>The ImageCollection that the nodes' image indexes point into.</summary>
		public object SelectImageList { get; set; }
		/// <summary>The layout of the last paint, made by CreateViewInfo on first use.</summary>
		public TreeListViewInfo ViewInfo => m_viewInfo ?? (m_viewInfo = CreateViewInfo());

		/// <summary>The node with the focus, or null.</summary>
		public TreeListNode FocusedNode
		{
			get { return m_focusedNode; }
			set { m_focusedNode = value; Changed(); }
		}

		internal TreeListColumn FocusedColumn { get; set; }
		internal int RowHeight => Math.Max(Font.Height + 4, 20);
		internal int HeaderHeight => RowHeight + 2;
		internal int TopVisibleIndex => m_scrollBar.Visible ? m_scrollBar.Value : 0;
		private int ClientWidth => ClientSize.Width - (m_scrollBar.Visible ? m_scrollBar.Width : 0);

		#endregion

		#region Methods

		/// <summary>
		/// Adds a node under parentNode (a root when null); nodeData is an object[] of cell values in
		/// Columns order; tag becomes Tag and Data.
		/// </summary>
		public TreeListNode AppendNode(object nodeData, TreeListNode parentNode, object tag)
		{
			TreeListNodes owner = parentNode == null ? Nodes : parentNode.Nodes;
			TreeListNode node = new TreeListNode(owner, nodeData as object[] ?? new[] { nodeData }, tag);
			owner.Add(node);
			Changed();
			return node;
		}

		/// <summary>Stops repainting until the matching EndUpdate.</summary>
		public void BeginUpdate()
		{
			m_updateCount++;
		}

		/// <summary>Ends a BeginUpdate; the outermost one repaints.</summary>
		public void EndUpdate()
		{
			if (m_updateCount > 0) m_updateCount--;
			Changed();
		}

		/// <summary>What lies at a client point.</summary>
		public TreeListHitInfo CalcHitInfo(Point pt)
		{
			TreeListHitInfo hi = new TreeListHitInfo();
			List<TreeListNode> nodes = GetVisibleNodes();
			int row = pt.Y < HeaderHeight ? -1 : (pt.Y - HeaderHeight) / RowHeight + TopVisibleIndex;
			if (row < 0 || row >= nodes.Count || pt.X < 0 || pt.X >= ClientWidth) return hi;
			hi.Node = nodes[row];
			hi.InCheckBox = ViewInfo.GetCheckBounds(hi.Node, 0, HeaderHeight + (row - TopVisibleIndex) * RowHeight).Contains(pt);
			foreach (TreeListColumn col in ViewInfo.VisibleColumns)
				if (pt.X >= col.HeaderBounds.Left && pt.X < col.HeaderBounds.Right) hi.Column = col;
			return hi;
		}

		/// <summary>Makes the layout object; a derived tree may return its own.</summary>
		protected virtual TreeListViewInfo CreateViewInfo()
		{
			return new TreeListViewInfo(this);
		}

		/// <summary>The shown nodes, top to bottom: the roots and the children of expanded nodes.</summary>
		internal List<TreeListNode> GetVisibleNodes(TreeListNodes nodes = null, List<TreeListNode> list = null)
		{
			list = list ?? new List<TreeListNode>();
			foreach (TreeListNode node in nodes ?? Nodes)
			{
				list.Add(node);
				if (node.Expanded) GetVisibleNodes(node.Nodes, list);
			}
			return list;
		}

		/// <summary>Repaints unless inside BeginUpdate.</summary>
		internal void Changed()
		{
			if (m_updateCount == 0) Invalidate();
		}

		internal void OnNodeCheckStateChanged(TreeListNode node)
		{
			NodeChanged?.Invoke(this, new NodeChangedEventArgs { Node = node, ChangeType = NodeChangeTypeEnum.CheckedState });
			Changed();
		}

		internal void SetSelected(TreeListNode node, bool selected)
		{
			m_selection.Remove(node);
			if (selected) m_selection.Add(node);
			Changed();
		}

		/// <summary>Drops a removed node and its descendants from the selection and the focus.</summary>
		internal void OnNodeRemoved(TreeListNode node)
		{
			Predicate<TreeListNode> inside = n => { while (n != null && n != node) n = n.ParentNode; return n != null; };
			m_selection.RemoveAll(inside);
			if (inside(m_focusedNode)) m_focusedNode = null;
			Changed();
		}

		/// <summary>The text drawn in a cell, after CustomDrawNodeCell.</summary>
		internal string GetCellText(TreeListNode node, TreeListColumn column)
		{
			CustomDrawNodeCellEventArgs e = new CustomDrawNodeCellEventArgs { Node = node, Column = column, CellText = node.GetValue(column)?.ToString() ?? "" };
			CustomDrawNodeCell?.Invoke(this, e);
			return e.CellText ?? "";
		}

		/// <summary>The back colour of a cell, after NodeCellStyle.</summary>
		internal Color GetCellBackColor(TreeListNode node, TreeListColumn column)
		{
			GetCustomNodeCellStyleEventArgs e = new GetCustomNodeCellStyleEventArgs { Node = node, Column = column, Appearance = new AppearanceObject { BackColor = BackColor } };
			NodeCellStyle?.Invoke(this, e);
			return e.Appearance.BackColor;
		}

		/// <summary>Shows the scroll bar while the rows do not fit, and keeps its range.</summary>
		private void UpdateScrollBar()
		{
			int total = GetVisibleNodes().Count, fit = Math.Max(1, (ClientSize.Height - HeaderHeight) / RowHeight);
			if (m_scrollBar.Visible != total > fit) m_scrollBar.Visible = total > fit;
			if (total <= fit) return;
			m_scrollBar.Maximum = total - 1;
			m_scrollBar.LargeChange = fit;
			if (m_scrollBar.Value > total - fit) m_scrollBar.Value = total - fit;
		}

		#endregion

		#region Overrides

		/// <summary>Lays out through the view info and paints.</summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			UpdateScrollBar();
			ViewInfo.CalcViewInfo(e.Graphics, new Rectangle(0, 0, ClientWidth, ClientSize.Height));
			m_painter.Draw(e.Graphics, ViewInfo);
		}

		/// <summary>A click on a check box toggles it; on a row, selects and focuses the row (Ctrl adds or removes it).</summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			TreeListHitInfo hi = CalcHitInfo(e.Location);
			if (e.Button != MouseButtons.Left || e.Clicks > 1 || hi.Node == null) return;
			if (hi.InCheckBox)
			{
				hi.Node.Checked = !hi.Node.Checked;
				return;
			}
			bool ctrl = (ModifierKeys & Keys.Control) != 0;
			if (!ctrl) m_selection.Clear();
			hi.Node.Selected = !ctrl || !hi.Node.Selected;
			FocusedColumn = hi.Column;
			FocusedNode = hi.Node;
		}

		/// <summary>Scrolls three rows per wheel notch.</summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			if (m_scrollBar.Visible)
				m_scrollBar.Value = Math.Max(0, Math.Min(m_scrollBar.Maximum - m_scrollBar.LargeChange + 1, m_scrollBar.Value - e.Delta / 120 * 3));
		}

		#endregion
	}
}
