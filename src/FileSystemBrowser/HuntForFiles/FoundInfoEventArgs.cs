using System;
using System.IO;

namespace SelveVia.FileMind.FileSystemBrowser.HuntForFiles
{
	/// <summary>
	/// Carries one found file to ucFindList.AddFoundInfo.
	/// </summary>
	public class FoundInfoEventArgs : EventArgs
	{
		#region Properties

		public FileInfo Info { get; private set; }

		#endregion

		#region Construction

		public FoundInfoEventArgs(FileInfo info)
		{
			Info = info;
		}

		#endregion
	}
}
