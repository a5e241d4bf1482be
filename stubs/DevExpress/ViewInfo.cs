// Stand-in for DevExpress (XtraTreeList.ViewInfo, XtraTreeList.Painter, XtraEditors): lays out the
// header and the shown rows of a TreeList into cells and grid lines, and paints that layout;
// written from QuickFix's callers only.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;

namespace DevExpress.XtraTreeList.ViewInfo
{
	/// <summary>State of a cell as painted.</summary>
	[Flags]
	public enum TreeNodeCellState { Dirty = 0, Selected = 1, Focused = 2, FocusedCell = 4 }

	/// <summary>The graphics a layout is made with.</summary>
	public class GraphicsInfo
	{
		public Graphics Graphics { get; set; }
	}

	/// <summary>Appearances of the grid lines; each line refers to one of these objects.</summary>
	public class TreeListPaintAppearance
	{
		public AppearanceObject VertLine { get; } = new AppearanceObject { BackColor = Color.Gainsboro };
		public AppearanceObject HorzLine { get; } = new AppearanceObject { BackColor = Color.Gainsboro };
	}

	/// <summary>A grid line: Bounds filled with the back colour of Appearance (a public field, read by reflection).</summary>
	public class LineInfo
	{
		public AppearanceObject Appearance;
		public Rectangle Bounds;
	}

	/// <summary>Layout of one shown row: its node, check box, image, the CellInfos and LineInfos to paint.</summary>
	public class RowInfo
	{
		public TreeListNode Node { get; internal set; }
		public Rectangle Bounds { get; internal set; }
		public Rectangle CheckBounds { get; set; }
		public Rectangle ImageBounds { get; set; }
		public ArrayList Cells { get; } = new ArrayList();
		public ArrayList Lines { get; } = new ArrayList();
	}

	/// <summary>Layout of a cell: Bounds is filled with the back colour, the text goes in EditorViewInfo.Bounds.</summary>
	public class CellInfo
	{
		public RowInfo RowInfo { get; internal set; }
		public TreeListColumn Column { get; internal set; }
		public Rectangle Bounds { get; set; }
		public TreeNodeCellState State { get; set; }
		public BaseEditViewInfo EditorViewInfo { get; } = new BaseEditViewInfo();

		/// <summary>Places the cell at bounds and its text one pixel inside.</summary>
		public void CalcViewInfo(Graphics g, Point mousePos, Rectangle bounds)
		{
			Bounds = bounds;
			EditorViewInfo.Bounds = Rectangle.Inflate(bounds, -1, -1);
		}
	}

	/// <summary>Lays out the header and the shown rows of a tree; a derived class may change each row.</summary>
	public class TreeListViewInfo
	{
		#region Constructors

		/// <summary>Makes the view info of a tree.</summary>
		public TreeListViewInfo(TreeList treeList)
		{
			TreeList = treeList;
		}

		#endregion

		#region Properties

		/// <summary>The tree.</summary>
		public TreeList TreeList { get; }
		/// <summary>The graphics of the last layout.</summary>
		public GraphicsInfo GInfo { get; } = new GraphicsInfo();
		/// <summary>Grid line appearances.</summary>
		public TreeListPaintAppearance PaintAppearance { get; } = new TreeListPaintAppearance();
		/// <summary>The rows of the last layout, top to bottom.</summary>
		public List<RowInfo> RowsInfo { get; } = new List<RowInfo>();
		/// <summary>The shown columns, in VisibleIndex order.</summary>
		public List<TreeListColumn> VisibleColumns { get; private set; } = new List<TreeListColumn>();

		#endregion

		#region Methods

		/// <summary>
		/// Lays out the header and each row that fits in client: CalcRowCellsInfo, then
		/// CalcRowCellState for each cell left.
		/// </summary>
		public void CalcViewInfo(Graphics g, Rectangle client)
		{
			GInfo.Graphics = g;
			VisibleColumns = TreeList.Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList();
			int rh = TreeList.RowHeight, x = client.Left, n = VisibleColumns.Count;
			int extra = Math.Max(0, client.Width - VisibleColumns.Sum(c => c.MinWidth)) / Math.Max(1, n);
			for (int i = 0; i < n; i++)
			{
				int w = i == n - 1 ? Math.Max(client.Right - x, VisibleColumns[i].MinWidth) : VisibleColumns[i].MinWidth + extra;
				VisibleColumns[i].HeaderBounds = new Rectangle(x, client.Top, w, TreeList.HeaderHeight);
				x += w;
			}
			RowsInfo.Clear();
			List<TreeListNode> nodes = TreeList.GetVisibleNodes();
			for (int i = TreeList.TopVisibleIndex, y = client.Top + TreeList.HeaderHeight; i < nodes.Count && y < client.Bottom; i++, y += rh)
			{
				RowInfo ri = new RowInfo { Node = nodes[i], Bounds = new Rectangle(client.Left, y, x - client.Left, rh) };
				CalcRowCellsInfo(ri, new ArrayList());
				foreach (CellInfo cell in ri.Cells) cell.State = CalcRowCellState(cell);
				RowsInfo.Add(ri);
			}
		}

		/// <summary>The check box of a node's row at left, y.</summary>
		internal Rectangle GetCheckBounds(TreeListNode node, int left, int y)
		{
			return new Rectangle(left + node.Level * 18 + 3, y + (TreeList.RowHeight - 13) / 2, 13, 13);
		}

		/// <summary>
		/// Fills the row's check box and image bounds, a cell per shown column (the first one after the
		/// indent, check box and image), a vertical line after each cell but the last and a horizontal
		/// one under the row; viewInfoList gets each cell's editor view info.
		/// </summary>
		protected virtual void CalcRowCellsInfo(RowInfo ri, ArrayList viewInfoList)
		{
			Rectangle b = ri.Bounds;
			ri.CheckBounds = GetCheckBounds(ri.Node, b.Left, b.Top);
			ri.ImageBounds = new Rectangle(ri.CheckBounds.Right + 3, b.Top + (b.Height - 16) / 2, 16, 16);
			for (int i = 0; i < VisibleColumns.Count; i++)
			{
				Rectangle h = VisibleColumns[i].HeaderBounds;
				int left = i == 0 ? ri.ImageBounds.Right + 3 : h.Left;
				CellInfo cell = new CellInfo { RowInfo = ri, Column = VisibleColumns[i] };
				cell.CalcViewInfo(GInfo.Graphics, Point.Empty, new Rectangle(left, b.Top, Math.Max(0, h.Right - 1 - left), b.Height - 1));
				ri.Cells.Add(cell);
				viewInfoList.Add(cell.EditorViewInfo);
				if (i < VisibleColumns.Count - 1)
					ri.Lines.Add(new LineInfo { Appearance = PaintAppearance.VertLine, Bounds = new Rectangle(h.Right - 1, b.Top, 1, b.Height) });
			}
			ri.Lines.Add(new LineInfo { Appearance = PaintAppearance.HorzLine, Bounds = new Rectangle(b.Left, b.Bottom - 1, b.Width, 1) });
		}

		/// <summary>Selected for a selected node; Focused for the focused node, FocusedCell for its cell in the focused column.</summary>
		protected virtual TreeNodeCellState CalcRowCellState(CellInfo cell)
		{
			TreeListNode node = cell.RowInfo.Node;
			TreeNodeCellState state = node.Selected ? TreeNodeCellState.Selected : TreeNodeCellState.Dirty;
			if (node == TreeList.FocusedNode)
				state |= cell.Column == TreeList.FocusedColumn ? TreeNodeCellState.Focused | TreeNodeCellState.FocusedCell : TreeNodeCellState.Focused;
			return state;
		}

		#endregion
	}
}

namespace DevExpress.XtraEditors
{
	/// <summary>Where a cell's text is drawn.</summary>
	public class BaseEditViewInfo
	{
		public Rectangle Bounds { get; set; }
	}
}

namespace DevExpress.XtraTreeList.Painter
{
	/// <summary>Paints a laid-out <see cref="TreeListViewInfo"/>: header, check boxes, images, cells, lines.</summary>
	public class TreeListPainter
	{
		/// <summary>Paints the header and the rows.</summary>
		public virtual void Draw(Graphics g, TreeListViewInfo vi)
		{
			TreeList tl = vi.TreeList;
			foreach (TreeListColumn col in vi.VisibleColumns)
			{
				Rectangle r = col.HeaderBounds;
				g.FillRectangle(SystemBrushes.Control, r);
				g.DrawRectangle(SystemPens.ControlDark, r.X, r.Y, r.Width - 1, r.Height - 1);
				TextRenderer.DrawText(g, col.Caption, tl.Font, r, SystemColors.ControlText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
			}
			ImageCollection images = tl.SelectImageList as ImageCollection;
			foreach (RowInfo ri in vi.RowsInfo)
			{
				TreeListNode node = ri.Node;
				if (node.CheckState == CheckState.Indeterminate) ControlPaint.DrawMixedCheckBox(g, ri.CheckBounds, ButtonState.Checked | ButtonState.Flat);
				else ControlPaint.DrawCheckBox(g, ri.CheckBounds, node.Checked ? ButtonState.Checked | ButtonState.Flat : ButtonState.Flat);
				int index = node.Selected ? node.SelectImageIndex : node.ImageIndex;
				if (images != null && index >= 0 && index < images.Images.Count) g.DrawImage(images.Images[index], ri.ImageBounds);
				foreach (CellInfo cell in ri.Cells)
				{
					bool selected = (cell.State & TreeNodeCellState.Selected) != 0;
					using (Brush brush = new SolidBrush(selected ? SystemColors.Highlight : tl.GetCellBackColor(node, cell.Column)))
						g.FillRectangle(brush, cell.Bounds);
					TextFormatFlags flags = TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis |
						(cell.Column.AppearanceCell.TextOptions.HAlignment == HorzAlignment.Far ? TextFormatFlags.Right : TextFormatFlags.Left);
					TextRenderer.DrawText(g, tl.GetCellText(node, cell.Column), tl.Font, cell.EditorViewInfo.Bounds, selected ? SystemColors.HighlightText : tl.ForeColor, flags);
					if ((cell.State & TreeNodeCellState.FocusedCell) != 0) ControlPaint.DrawFocusRectangle(g, cell.Bounds);
				}
				foreach (LineInfo line in ri.Lines)
					using (Brush brush = new SolidBrush(line.Appearance.BackColor)) g.FillRectangle(brush, line.Bounds);
			}
		}
	}
}
