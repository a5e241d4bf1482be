/*
 * Orders ShellFolder items for GetContent: directories before files, drive roots by path, others
 * by name; items that are neither sort the drives folder first, then by path.
 */
using System;
using System.Collections.Generic;

namespace SelveVia.FileMind.FileSystemBrowser.Shell
{
	public class ShellFolderNameTypeComparer : IComparer<ShellFolder>
	{
		/// <summary>
		/// Returns 0 when either argument is not a ShellFolder.
		/// </summary>
		public int Compare(object x, object y)
		{
			if (x is ShellFolder && y is ShellFolder)
			{
				ShellFolder sx = (ShellFolder)x;
				ShellFolder sy = (ShellFolder)y;
				return Compare(sx, sy);
			}
			return 0;
		}

		public int Compare(ShellFolder x, ShellFolder y)
		{
			// A null on either side returns 1, even when both are null.
			if (x == null || y == null)
				return 1;

			if ((x.IsFile && y.IsFile) || (x.IsDirectory && y.IsDirectory))
			{
				if (x.IsDirectory && x.IsLocalDiskRoot() && y.IsDirectory && y.IsLocalDiskRoot())
					return x.Path.CompareTo(y.Path);
				// CompareTo on strings compares by the current culture, not ordinally.
				return x.Name.CompareTo(y.Name);
			}
			if (x.IsFile && y.IsDirectory)
				return 1;
			if (x.IsDirectory && y.IsFile)
				return -1;

			if ((x != y) && ShellFolder.IsSpecialFolder(x, CSIDL.CSIDL_DRIVES))
				return -1;
			if ((x != y) && ShellFolder.IsSpecialFolder(y, CSIDL.CSIDL_DRIVES))
				return 1;

			return x.Path.CompareTo(y.Path);
		}
	}
}
