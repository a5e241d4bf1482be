/*
 * Custom row layout for the find list, used by ucFindList through CreateViewInfo. For a row whose
 * node has children, it removes the vertical grid lines and merges every cell into one wide cell
 * that spans all columns. It also draws such a row as focused whenever its node is the focused
 * node.
 */
using System.Drawing;
using DevExpress.XtraTreeList.ViewInfo;
using DevExpress.Utils;
using DevExpress.XtraTreeList;
using System.Reflection;

namespace SelveVia.FileMind.FileSystemBrowser.HuntForFiles
{
    public class FindListViewInfo : DevExpress.XtraTreeList.ViewInfo.TreeListViewInfo
    {
        public FindListViewInfo(TreeList fTreeList) : base(fTreeList)
        {
        }

        protected override void CalcRowCellsInfo(RowInfo ri, System.Collections.ArrayList viewInfoList)
        {
            base.CalcRowCellsInfo(ri, viewInfoList);
            // Only folder and root rows, meaning nodes with children, are merged; file rows keep
            // their normal per-column layout.
            if (!ri.Node.HasChildren) return;

            // Walks backwards so RemoveAt does not shift the indexes still to be checked.
            for (int n = ri.Lines.Count - 1; n >= 0; n--)
                if (IsVerticalLine(ri.Lines[n])) ri.Lines.RemoveAt(n);

            if (ri.Cells.Count > 1)
            {
                CellInfo firstCol = (CellInfo)ri.Cells[0];
                CellInfo lastCol = (CellInfo)ri.Cells[ri.Cells.Count - 1];
                Rectangle r = firstCol.Bounds;
                // The width runs from the first cell's left edge to the last cell's right edge.
                // For example, if the cells start at x=0 and end at x=400, the merged cell is 400
                // wide.
                r = new Rectangle(r.Location, new Size(lastCol.Bounds.Right - firstCol.Bounds.Left, firstCol.Bounds.Height));
                firstCol.CalcViewInfo(GInfo.Graphics, Point.Empty, r);
                // The editor is drawn one pixel inside the merged cell on each side.
                r.Inflate(-1, -1);
                firstCol.EditorViewInfo.Bounds = r;
                // Only the widened first cell is kept, so the other columns paint nothing on this
                // row.
                ri.Cells.Clear();
                ri.Cells.Add(firstCol);
            }
        }

        protected override TreeNodeCellState CalcRowCellState(CellInfo cell)
        {
            TreeNodeCellState state = base.CalcRowCellState(cell);
            if (cell.RowInfo.Node.HasChildren && cell.RowInfo.Node == TreeList.FocusedNode)
                state |= TreeNodeCellState.FocusedCell;
            return state;
        }

        bool IsVerticalLine(object line)
        {
            // Reads the public Appearance field through reflection. A line counts as vertical only
            // when that appearance is the same object as PaintAppearance.VertLine.
            FieldInfo fi = line.GetType().GetField("Appearance", BindingFlags.Public | BindingFlags.Instance);
            AppearanceObject lineAppearance = (AppearanceObject)fi.GetValue(line);
            return (lineAppearance == PaintAppearance.VertLine);
        }
    }
}
