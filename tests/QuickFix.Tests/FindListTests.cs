/*
 * Builds the found-files list in a fresh temp folder through AddFoundInfo, then checks the tree it
 * makes: a "Select / deselect all" root, a folder row and file rows. It also checks how ticks pass
 * between rows, how Delete and Space act on selected rows, and how rows are laid out. Draw paints
 * the control into a bitmap. That painting fills the CustomDrawNodeCell texts and the view info's
 * rows, so layout checks must call Draw first.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;
using SelveVia.FileMind.FileSystemBrowser.HuntForFiles;
using Xunit;

namespace QuickFix.Tests
{
	/// <summary>
	/// The file list (the real ucFindList) on the DevExpress stand-in.
	/// </summary>
	public class FindListTests : IDisposable
	{
		/// <summary>The real list, with its key handling reachable.</summary>
		private class FindList : ucFindList
		{
			/// <summary>
			/// OnKeyDown is protected, so this subclass exposes it and lets a test send Delete or
			/// Space as if the key were pressed.
			/// </summary>
			public void Key(Keys key) { OnKeyDown(new KeyEventArgs(key)); }
		}

		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own GUID-named folder,
		/// and Dispose removes it.
		/// </summary>
		private readonly string m_sDir = Path.Combine(Path.GetTempPath(), "FindListTests" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// The painter draws node images only when SelectImageList is an ImageCollection. Size sets
		/// the client area that gets laid out and the bitmap size in Draw.
		/// </summary>
		private readonly FindList m_list = new FindList { SelectImageList = new DevExpress.Utils.ImageCollection(), Size = new Size(600, 300) };

		public FindListTests()
		{
			// The "sub" folder is made up front, so Add can write a file one level down.
			Directory.CreateDirectory(Path.Combine(m_sDir, "sub"));
		}

		public void Dispose()
		{
			m_list.Dispose();
			// A recursive delete also removes every file that Add wrote.
			Directory.Delete(m_sDir, true);
		}

		private void Add(string name)
		{
			string path = Path.Combine(m_sDir, name);
			// The file is written first, so a real path backs the FileInfo given to the list.
			File.WriteAllText(path, "x");
			m_list.AddFoundInfo(new FoundInfoEventArgs(new FileInfo(path)));
		}

		/// <summary>Draws the list into a bitmap; gives the Name text drawn for each row.</summary>
		private Dictionary<TreeListNode, string> Draw()
		{
			Dictionary<TreeListNode, string> names = new Dictionary<TreeListNode, string>();
			// The map is keyed by node, so each row keeps the last Name text drawn for it, and
			// other columns are ignored.
			m_list.CustomDrawNodeCell += (s, e) => { if (e.Column.FieldName == "Name") names[e.Node] = e.CellText; };
			using (Bitmap bmp = new Bitmap(m_list.Width, m_list.Height))
				m_list.DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));
			return names;
		}

		/// <summary>The folder row of m_sDir, under "Select / deselect all".</summary>
		private TreeListNode Folder { get { return m_list.Nodes[0].Nodes[0]; } }

		[Fact]
		public void FilesLandTickedUnderTheirFolderUnderSelectAll()
		{
			Add("a.txt");
			Add("b.txt");
			// The root row's Name text is read from the drawn cells.
			Assert.Equal("Select / deselect all", Draw()[m_list.Nodes[0]]);
			Assert.Equal(1, m_list.Nodes[0].Nodes.Count);
			Assert.Equal(2, Folder.Nodes.Count);
			// Both new files are ticked, and the tick carries up to the folder row and the root.
			Assert.True(Folder.Nodes.All(n => n.Checked) && Folder.Checked && m_list.Nodes[0].Checked);
		}

		[Fact]
		public void DuplicateIsNotAddedTwice()
		{
			Add("a.txt");
			// The same path added twice must give one row.
			Add("a.txt");
			Assert.Equal(1, Folder.Nodes.Count);
		}

		[Fact]
		public void TickingFolderTicksFilesAndParentsFollow()
		{
			Add("a.txt");
			Add("b.txt");
			Folder.Nodes[0].Checked = false;
			// Unticking one of two files leaves the folder row and the root in the Indeterminate
			// state.
			Assert.Equal(CheckState.Indeterminate, Folder.CheckState);
			Assert.Equal(CheckState.Indeterminate, m_list.Nodes[0].CheckState);
			// Unticking the folder unticks both its files, and the root becomes Unchecked rather
			// than Indeterminate.
			Folder.Checked = false;
			Assert.True(Folder.Nodes.All(n => !n.Checked) && m_list.Nodes[0].CheckState == CheckState.Unchecked);
			Folder.Checked = true;
			Assert.True(Folder.Nodes.All(n => n.Checked) && m_list.Nodes[0].Checked);
		}

		[Fact]
		public void NodeChangedReportsCheckedAndTotalCounts()
		{
			Add("a.txt");
			Add("b.txt");
			string counts = null;
			// The handler gets the ticked and total file lists, so two files with one unticked
			// read "1 of 2".
			m_list.FindListNodeChanged += (s, ticked, total) => counts = ticked.Count + " of " + total.Count;
			Folder.Nodes[1].Checked = false;
			Assert.Equal("1 of 2", counts);
		}

		[Fact]
		public void DeleteRemovesSelectedFileAndEmptyFolderRows()
		{
			Add("a.txt");
			Add(Path.Combine("sub", "c.txt"));
			// c.txt sits under a nested folder row inside Folder, and that is the only child with
			// rows of its own.
			TreeListNode sub = Folder.Nodes.Single(n => n.HasChildren);
			sub.Nodes[0].Selected = true;
			m_list.Key(Keys.Delete);
			// Deleting the only file in "sub" also removes the emptied "sub" row, which leaves
			// just a.txt.
			Assert.Single(Folder.Nodes);
			Assert.False(Folder.Nodes[0].HasChildren);
			Assert.Empty(m_list.Selection);
			// The emptied nested folder left the map too, so its file shows again when dropped.
			Add(Path.Combine("sub", "c.txt"));
			Assert.Single(Folder.Nodes.Single(n => n.HasChildren).Nodes);
		}

		[Fact]
		public void SpaceFlipsSelectedRowsAndSelectDeselectAndClearActOnAll()
		{
			Add("a.txt");
			Add("b.txt");
			Folder.Nodes[1].Checked = false;
			Folder.Nodes[0].Selected = true;
			Folder.Nodes[1].Selected = true;
			// One selected row is ticked and the other is not, yet Space leaves both unticked. The
			// selected rows end in one shared state rather than each flipping on its own.
			m_list.Key(Keys.Space);
			Assert.True(!Folder.Nodes[0].Checked && !Folder.Nodes[1].Checked);
			m_list.SelectDeselectNodes(true);
			Assert.True(m_list.Nodes[0].Checked && Folder.Checked && Folder.Nodes.All(n => n.Checked));
			// Clear removes the root row too. A later Add builds a new root with a single folder
			// row.
			m_list.Clear();
			Assert.Equal(0, m_list.Nodes.Count);
			Add("a.txt");
			Assert.Single(m_list.Nodes[0].Nodes);
		}

		[Fact]
		public void FolderRowIsDrawnAsOneCell()
		{
			Add("a.txt");
			Draw();
			// ViewInfo holds the layout made by the Draw call just above.
			TreeListViewInfo vi = m_list.ViewInfo;
			RowInfo folder = vi.RowsInfo.Single(r => r.Node == Folder), file = vi.RowsInfo.Single(r => r.Node == Folder.Nodes[0]);
			// Three shown columns give a file row three cells. The folder row has one cell that
			// ends where the file row's third cell ends, and it has no vertical grid lines.
			Assert.Equal(3, file.Cells.Count);
			Assert.Single(folder.Cells);
			Assert.Equal(((CellInfo)file.Cells[2]).Bounds.Right, ((CellInfo)folder.Cells[0]).Bounds.Right);
			Assert.DoesNotContain(folder.Lines.Cast<LineInfo>(), l => l.Appearance == vi.PaintAppearance.VertLine);
		}
	}
}
