// Stand-in for DevExpress (XtraTreeList .Nodes, .Nodes.Operations, .Columns, .Data): the tree's
// nodes, node collections, node iterator and columns; written from QuickFix's callers only.
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes.Operations;

namespace DevExpress.XtraTreeList.Nodes
{
	/// <summary>One row of a <see cref="TreeList"/>: cell values, tag, check state, image and children.</summary>
	public class TreeListNode
	{
		#region Fields

		private readonly object[] m_values;
		private CheckState m_checkState;
		private bool m_expanded;

		#endregion

		#region Constructors

		internal TreeListNode(TreeListNodes owner, object[] values, object tag)
		{
			Owner = owner;
			m_values = values;
			Nodes = new TreeListNodes(owner.TreeList, this);
			Tag = tag;
			ImageIndex = SelectImageIndex = -1;
		}

		#endregion

		#region Properties

		/// <summary>The collection holding the node; null once removed.</summary>
		internal TreeListNodes Owner { get; set; }
		/// <summary>The tree.</summary>
		public TreeList TreeList => Nodes.TreeList;
		/// <summary>The child nodes.</summary>
		public TreeListNodes Nodes { get; }
		/// <summary>The parent; null for a root or a removed node.</summary>
		public TreeListNode ParentNode => Owner?.ParentNode;
		/// <summary>Depth, 0 for roots.</summary>
		public int Level => ParentNode == null ? 0 : ParentNode.Level + 1;
		/// <summary>Whether there are child nodes.</summary>
		public bool HasChildren => Nodes.Count > 0;
		/// <summary>The object handed to AppendNode as tag.</summary>
		public object Tag { get; set; }
		/// <summary>Same object as <see cref="Tag"/>.</summary>
		public object Data { get { return Tag; } set { Tag = value; } }
		/// <summary>Index into the tree's SelectImageList, -1 for none.</summary>
		public int ImageIndex { get; set; }
		/// <summary>Image index while selected, -1 for none.</summary>
		public int SelectImageIndex { get; set; }

		/// <summary>Whether the children are shown.</summary>
		public bool Expanded
		{
			get { return m_expanded; }
			set { m_expanded = value; TreeList.Changed(); }
		}

		/// <summary>Check state; each change raises the tree's NodeChanged (CheckedState).</summary>
		public CheckState CheckState
		{
			get { return m_checkState; }
			set
			{
				if (m_checkState == value) return;
				m_checkState = value;
				TreeList.OnNodeCheckStateChanged(this);
			}
		}

		/// <summary>True only for CheckState.Checked; setting it sets Checked or Unchecked.</summary>
		public bool Checked
		{
			get { return m_checkState == CheckState.Checked; }
			set { CheckState = value ? CheckState.Checked : CheckState.Unchecked; }
		}

		/// <summary>Whether the node is in the tree's Selection.</summary>
		public bool Selected
		{
			get { return TreeList.Selection.Contains(this); }
			set { TreeList.SetSelected(this, value); }
		}

		#endregion

		#region Methods

		/// <summary>The value given for a column, by the column's position in Columns.</summary>
		internal object GetValue(TreeListColumn column)
		{
			int i = TreeList.Columns.IndexOf(column);
			return i >= 0 && i < m_values.Length ? m_values[i] : null;
		}

		#endregion
	}

	/// <summary>The roots of a tree or the children of a node.</summary>
	public class TreeListNodes : IEnumerable<TreeListNode>
	{
		private readonly List<TreeListNode> m_list = new List<TreeListNode>();

		internal TreeListNodes(TreeList treeList, TreeListNode parentNode)
		{
			TreeList = treeList;
			ParentNode = parentNode;
		}

		/// <summary>The tree.</summary>
		public TreeList TreeList { get; }
		/// <summary>The node whose children these are; null for the roots.</summary>
		public TreeListNode ParentNode { get; }
		/// <summary>Number of nodes, not counting descendants.</summary>
		public int Count => m_list.Count;
		/// <summary>The node at an index.</summary>
		public TreeListNode this[int index] => m_list[index];

		internal void Add(TreeListNode node)
		{
			m_list.Add(node);
		}

		/// <summary>Deletes a node with its children wherever it is in the tree, and drops it from the selection.</summary>
		public void Remove(TreeListNode node)
		{
			if (node.Owner == null) return;
			node.Owner.m_list.Remove(node);
			node.Owner = null;
			TreeList.OnNodeRemoved(node);
		}

		/// <summary>Removes every node of this collection.</summary>
		public void Clear()
		{
			foreach (TreeListNode node in m_list.ToArray()) Remove(node);
		}

		/// <summary>Enumerates the nodes.</summary>
		public IEnumerator<TreeListNode> GetEnumerator() => m_list.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	}
}

namespace DevExpress.XtraTreeList.Nodes.Operations
{
	/// <summary>An action run on each node that a <see cref="TreeListNodesIterator"/> visits.</summary>
	public abstract class TreeListOperation
	{
		/// <summary>Runs the action on one node.</summary>
		public abstract void Execute(TreeListNode node);
	}

	/// <summary>Runs operations over nodes, parents before children.</summary>
	public class TreeListNodesIterator
	{
		private readonly TreeList m_treeList;

		internal TreeListNodesIterator(TreeList treeList)
		{
			m_treeList = treeList;
		}

		/// <summary>Runs the operation on every node of the tree.</summary>
		public void DoOperation(TreeListOperation operation)
		{
			DoLocalOperation(operation, m_treeList.Nodes);
		}

		/// <summary>Runs the operation on the given nodes and all their descendants.</summary>
		public void DoLocalOperation(TreeListOperation operation, TreeListNodes nodes)
		{
			foreach (TreeListNode node in new List<TreeListNode>(nodes))
			{
				operation.Execute(node);
				DoLocalOperation(operation, node.Nodes);
			}
		}
	}
}

namespace DevExpress.XtraTreeList.Columns
{
	/// <summary>A column: caption, least width (spare width is shared equally), visibility, VisibleIndex order, cell appearance.</summary>
	public class TreeListColumn
	{
		public string Caption { get; set; }
		public string FieldName { get; set; }
		public int MinWidth { get; set; }
		public string Name { get; set; }
		public Data.UnboundColumnType UnboundType { get; set; }
		public bool Visible { get; set; }
		public int VisibleIndex { get; set; } = -1;
		public AppearanceObject AppearanceCell { get; } = new AppearanceObject();
		internal Rectangle HeaderBounds { get; set; }
	}

	/// <summary>The columns of a tree; node values follow this order.</summary>
	public class TreeListColumnCollection : List<TreeListColumn>
	{
	}
}

namespace DevExpress.XtraTreeList.Data
{
	/// <summary>Value type of a column.</summary>
	public enum UnboundColumnType { Bound, String }
}
