/*
 * Wraps one Windows shell namespace item around its pidl and, when the item can be bound as a
 * container, an IShellFolder COM interface obtained from its parent or the desktop. The path and
 * interface constructors run Init, which fills the display name, type name, icon, icon indexes and
 * SFGAO attributes from SHGetFileInfo and the parent's GetAttributesOf. GetContent enumerates
 * child pidls into child ShellFolder objects, drops duplicates and items the filter rejects, and
 * sorts the rest. The lazily created static Desktop instance is the root used for absolute pidls
 * and special-folder comparisons. Each instance owns its children, pidl, icon, COM interface and
 * cached tooltip and context-menu helpers, all released by Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Drawing;

namespace SelveVia.FileMind.FileSystemBrowser.Shell
{
	public class ShellFolder : IDisposable
	{
		internal delegate bool FileSystemEntitiesFilteringDelegete(ShellFolder sf);

		#region WIN32 API Definitions

		#region Constants

		/// <summary>
		/// Win32 file-attribute bits for SHGetFileInfo; ImageList passes NORMAL together with
		/// USEFILEATTRIBUTES.
		/// </summary>
		[Flags]
		protected enum FILE_ATTRIBUTE : int
		{
			READONLY = 0x00000001,
			HIDDEN = 0x00000002,
			SYSTEM = 0x00000004,
			DIRECTORY = 0x00000010,
			ARCHIVE = 0x00000020,
			DEVICE = 0x00000040,
			NORMAL = 0x00000080,
			TEMPORARY = 0x00000100,
			SPARSE_FILE = 0x00000200,
			REPARSE_POINT = 0x00000400,
			COMPRESSED = 0x00000800,
			OFFLINE = 0x00001000,
			NOT_CONTENT_INDEXED = 0x00002000,
			ENCRYPTED = 0x00004000,
		}
		/// <summary>
		/// Shell attribute bits, used both as a request mask and as the result. CANMONIKER,
		/// HASSTORAGE and STREAM share one value, as do CONTENTSMASK and HASSUBFOLDER, so a bit
		/// test cannot tell those names apart.
		/// </summary>
		[Flags]
		public enum SFGAO : uint
		{
			BROWSABLE = 0x08000000,
			CANCOPY = 0x00000001,
			CANDELETE = 0x00000020,
			CANLINK = 0x00000004,
			CANMONIKER = 0x00400000,
			CANMOVE = 0x00000002,
			CANRENAME = 0x00000010,
			CAPABILITYMASK = 0x00000177,
			COMPRESSED = 0x04000000,
			CONTENTSMASK = 0x80000000,
			DISPLAYATTRMASK = 0x000FC000,
			DROPTARGET = 0x00000100,
			ENCRYPTED = 0x00002000,
			FILESYSANCESTOR = 0x10000000,
			FILESYSTEM = 0x40000000,
			FOLDER = 0x20000000,
			GHOSTED = 0x00008000,
			HASPROPSHEET = 0x00000040,
			HASSTORAGE = 0x00400000,
			HASSUBFOLDER = 0x80000000,
			HIDDEN = 0x00080000,
			ISSLOW = 0x00004000,
			LINK = 0x00010000,
			NEWCONTENT = 0x00200000,
			NONENUMERATED = 0x00100000,
			READONLY = 0x00040000,
			REMOVABLE = 0x02000000,
			SHARE = 0x00020000,
			STORAGE = 0x00000008,
			STORAGEANCESTOR = 0x00800000,
			STORAGECAPMASK = 0x70C50008,
			STREAM = 0x00400000,
			VALIDATE = 0x01000000,
		}

		/// <summary>
		/// LARGEICON is zero, so OR-ing it adds nothing; large icons are simply what is returned
		/// when SMALLICON is absent.
		/// </summary>
		[Flags]
		protected enum SHGFI : uint
		{
			ADDOVERLAYS			= 0x000000020,
			ATTR_SPECIFIED		= 0x000020000, 
			ATTRIBUTES			= 0x000000800,
			DISPLAYNAME			= 0x000000200,
			EXETYPE				= 0x000002000,	
			ICON				= 0x000000100,
			ICONLOCATION		= 0x000001000,
			LARGEICON			= 0x000000000,
			LINKOVERLAY			= 0x000008000,
			OPENICON			= 0x000000002,
			OVERLAYINDEX		= 0x000000040,
			PIDL				= 0x000000008,
			SELECTED			= 0x000010000,
			SHELLICONSIZE		= 0x000000004,
			SMALLICON			= 0x000000001,
			SYSICONINDEX		= 0x000004000,
			TYPENAME			= 0x000000400,
			USEFILEATTRIBUTES	= 0x000000010,
		}
		[Flags]
		protected enum SHOP : uint
		{
			PrinterName = 0x00000001,
			FilePath = 0x00000002,
			VolumeGUID = 0x00000004,
		}

		#endregion

		#region Interfaces 

		/// <summary>
		/// ComImport interfaces are called by vtable slot, so the methods must stay in the native
		/// declaration order; reordering them would call the wrong entries.
		/// </summary>
		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214F2-0000-0000-C000-000000000046")]
		protected interface IEnumIDList
		{
			/// <summary>
			/// PreserveSig returns the raw HRESULT; GetContent treats 0 (S_OK) as a fetched item
			/// and anything else as the end.
			/// </summary>
			[PreserveSig]
			int Next(int celt, out IntPtr rgelt, out int pceltFetched);

			[PreserveSig]
			int Skip(int celt);

			[PreserveSig]
			int Reset();

			[PreserveSig]
			int Clone(out IEnumIDList ppenum);
		}

		[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("000214E6-0000-0000-C000-000000000046")]
		protected interface IShellFolder
		{
			[PreserveSig]
			int ParseDisplayName(IntPtr hwnd, IntPtr pbc, [MarshalAs(UnmanagedType.LPWStr)] string pszDisplayName, ref uint pchEaten, out IntPtr ppidl, ref ShellFolder.SFGAO pdwAttributes);

			[PreserveSig]
			int EnumObjects(IntPtr hwnd, SHCONTF grfFlags, out IEnumIDList ppenumIDList);

			[PreserveSig]
			int BindToObject(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);

			[PreserveSig]
			int BindToStorage(IntPtr pidl, IntPtr pbc, ref Guid riid, out IntPtr ppv);

			[PreserveSig]
			int CompareIDs(SHCIDS lParam, IntPtr pidl1, IntPtr pidl2);

			[PreserveSig]
			int CreateViewObject(IntPtr hwndOwner, Guid riid, out IntPtr ppv);

			[PreserveSig]
			int GetAttributesOf(uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref ShellFolder.SFGAO rgfInOut);

			[PreserveSig]
			int GetUIObjectOf(IntPtr hwndOwner, uint cidl, [MarshalAs(UnmanagedType.LPArray)] IntPtr[] apidl, ref Guid riid, IntPtr rgfReserved, out IntPtr ppv);

			[PreserveSig]
			int GetDisplayNameOf(IntPtr pidl, SHGNO uFlags, IntPtr lpName);

			[PreserveSig]
			int SetNameOf(IntPtr hwnd, IntPtr pidl, [MarshalAs(UnmanagedType.LPWStr)] string pszName, SHGNO uFlags, out IntPtr ppidlOut);
		}

		#endregion

		#region Structures 

		/// <summary>
		/// Layout must match the native structure because its size is passed to SHGetFileInfo; both
		/// strings are fixed buffers of RelPIDL.MaxPath characters.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		protected struct SHFILEINFO
		{
			public IntPtr hIcon;
			public int iIcon;
			public ShellFolder.SFGAO dwAttributes;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = RelPIDL.MaxPath)]
			public string szDisplayName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = RelPIDL.MaxPath)]
			public string szTypeName;
		};

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		protected struct ITEMIDLIST			
		{
			private int dwDescriptionId;	
			private Guid clsid;  
		};

		#endregion

		#region Function Prototypes 

		[DllImport("shell32.dll", EntryPoint = "SHGetDataFromIDList")]
		private static extern int SHGetDataFromIDList(
			IShellFolder psf,
			ref ITEMIDLIST pidl,
			int nFormat,
			IntPtr pv,
			int cb);

		[DllImport("Shell32", EntryPoint = "SHObjectProperties", CharSet = CharSet.Auto)]
		protected static extern bool SHObjectProperties(IntPtr hwnd, SHOP dwType, [MarshalAs(UnmanagedType.LPWStr)] string szObject, [MarshalAs(UnmanagedType.LPWStr)] string szPage);

		[DllImport("Shell32", EntryPoint = "SHGetDesktopFolder", CharSet = CharSet.Auto)]
		protected static extern int SHGetDesktopFolder(out IShellFolder ppshf);

		[DllImport("shell32.dll", EntryPoint = "SHGetFileInfo", CharSet = CharSet.Auto)]
		private static extern int SHGetFileInfo(
			string pszPath,
			int dwFileAttributes,
			out SHFILEINFO psfi,
			uint cbfileInfo,
			SHGFI uFlags);

		/// <summary>
		/// This overload returns a pointer-sized value, which is the system image-list handle when
		/// SYSICONINDEX is requested, as ImageList relies on.
		/// </summary>
		[DllImport("shell32", EntryPoint = "SHGetFileInfo", CharSet = CharSet.Auto)]
		protected static extern IntPtr SHGetFileInfo(string pszPath, FILE_ATTRIBUTE dwFileAttributes, out SHFILEINFO sfi, int cbFileInfo, SHGFI uFlags);

		[DllImport("shell32", EntryPoint = "SHGetFileInfo", CharSet = CharSet.Auto)]
		protected static extern IntPtr SHGetFileInfo(IntPtr ppidl, FILE_ATTRIBUTE dwFileAttributes, out SHFILEINFO sfi,	int cbFileInfo,	SHGFI uFlags);

		[DllImport("Shell32", EntryPoint = "SHGetSpecialFolderLocation", CharSet = CharSet.Auto)]
		protected static extern int SHGetSpecialFolderLocation(IntPtr hwndOwner, CSIDL nFolder, out IntPtr ppidl);

		[DllImport("shlwapi.dll", EntryPoint = "StrRetToBuf", CharSet = CharSet.Auto)]
		protected static extern int StrRetToBuf(IntPtr pstr, IntPtr pidl, StringBuilder pszBuf, int cchBuf);

		[DllImport("shell32.dll")]
		public static extern int SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		private static extern bool DestroyIcon(IntPtr hIcon);

		#endregion

		#endregion

		/// <summary>
		/// Root instance shared by all ShellFolders, created on first access of Desktop.
		/// </summary>
		private static ShellFolder m_pDesktop;

		/// <summary>
		/// Zero until Init runs with a parent or for the root, and zero means IsFile reports true.
		/// </summary>
		private ShellFolder.SFGAO m_Attributes;
		/// <summary>
		/// Null when binding failed or no parent was given; such an item is reported as a file and
		/// has no content.
		/// </summary>
		protected ShellFolder.IShellFolder m_pIShellFolder;
		protected ShellFolder m_pParent;
		protected string m_sName = string.Empty;
		protected string m_sTypeName = string.Empty;
		protected RelPIDL m_pidl;

		/// <summary>
		/// Children owned by this item; ClearContent and Dispose dispose them.
		/// </summary>
		protected List<ShellFolder> m_arItems = new List<ShellFolder>();
		/// <summary>
		/// Index into the system image list; -1 means Init has not stored one.
		/// </summary>
		protected int m_iIconIndex = -1;
		protected int m_iSelectedIconIndex = -1;
		protected Icon m_Icon;
		protected bool m_bContentLoaded;

		protected ShellContextMenu m_pContextMenu;
		protected QueryInfo m_pQueryInfo;

		/// <summary>
		/// The string is converted to an absolute pidl, so it is bound through the desktop folder,
		/// to which absolute pidls are relative.
		/// </summary>
		public ShellFolder(string sPath)
		{
			m_pidl = (PIDL)sPath;
			
			Guid guid = typeof(ShellFolder.IShellFolder).GUID;
			IntPtr ptrIFace;
			Desktop.m_pIShellFolder.BindToObject((IntPtr)m_pidl, IntPtr.Zero, ref guid, out ptrIFace);
			// Files and unbindable paths leave the interface null, which makes IsFile true.
			if (ptrIFace != IntPtr.Zero)
			{
				m_pIShellFolder = (ShellFolder.IShellFolder)Marshal.GetObjectForIUnknown(ptrIFace);
			}
			Init();
		}

		/// <summary>
		/// Wraps the absolute pidl converted from the path as a RelPIDL and binds it through the
		/// given parent rather than the desktop.
		/// </summary>
		public ShellFolder(string sPath, ShellFolder pParent) : this(new RelPIDL((IntPtr)((PIDL)sPath)), pParent)
		{
		}

		/// <summary>
		/// Binds through the parent's interface only; without a parent nothing is bound. Init is
		/// not run here, so name, type name, icons and attributes keep their defaults until it is.
		/// </summary>
		public ShellFolder(RelPIDL pidl, ShellFolder pParent)
		{
			m_pParent = pParent;
			m_pidl = pidl;
			Guid guid = typeof(ShellFolder.IShellFolder).GUID;
			IntPtr ptrIFace = IntPtr.Zero;

			if (m_pParent != null)
			{
				m_pParent.m_pIShellFolder.BindToObject((IntPtr)m_pidl, IntPtr.Zero, ref guid, out ptrIFace);
			}

			if (ptrIFace != IntPtr.Zero)
			{
				m_pIShellFolder = (ShellFolder.IShellFolder)Marshal.GetObjectForIUnknown(ptrIFace);
			}

		}

		/// <summary>
		/// Used for the desktop root, whose interface is already in hand from SHGetDesktopFolder.
		/// </summary>
		protected ShellFolder(ShellFolder.IShellFolder pIShellFolder, PIDL pidl)
		{
			m_pidl = pidl;
			m_pIShellFolder = pIShellFolder;
			Init();
		}

		public int ImageIndex
		{
			get { return m_iIconIndex; }
		}

		public int SelectedImageIndex
		{
			get { return m_iSelectedIconIndex; }
		}
		
		public string Name  
		{
			get { return m_sName; }
		}

		public string TypeName
		{
			get { return m_sTypeName; }
		}

		public Icon Icon
		{
			get { return m_Icon; }
		}

		public string ToolTipText
		{
			get
			{
				// The query-info object is created once and cached; an item asks its parent, whose
				// folder its relative pidl belongs to, and only the root asks itself.
				if (m_pQueryInfo == null)
				{

					ShellFolder.IShellFolder iShellFolder = m_pParent != null ? m_pParent.m_pIShellFolder : m_pIShellFolder;
					if (iShellFolder != null && !object.Equals(m_pidl, null))
					{
						IntPtr ptrIQueryInfo;
						Guid guid = QueryInfo.GUID;
						iShellFolder.GetUIObjectOf(IntPtr.Zero, 1, new IntPtr[] { (IntPtr)m_pidl }, ref guid, IntPtr.Zero, out ptrIQueryInfo);
						m_pQueryInfo = new QueryInfo(ptrIQueryInfo);
					}
				}
				// An item with no query-info object yields an empty string, never null.
				return m_pQueryInfo == null ? "" : m_pQueryInfo.GetToolTip();
			}
		}


		public ShellContextMenu ContextMenu
		{
			get
			{
				// Created once and cached, asking the parent's folder for the relative pidl as
				// ToolTipText does; with no interface available the property returns null.
				if (m_pContextMenu == null)
				{
					ShellFolder.IShellFolder iShellFolder = m_pParent != null ? m_pParent.m_pIShellFolder : m_pIShellFolder;
					Guid guid = ShellContextMenu.GUID;
					if (iShellFolder != null)
					{
						IntPtr ptrIContextMenu;
						iShellFolder.GetUIObjectOf(IntPtr.Zero, 1, new IntPtr[] { (IntPtr)m_pidl }, ref guid, IntPtr.Zero, out ptrIContextMenu);
						m_pContextMenu = new ShellContextMenu(ptrIContextMenu);
					}
				}
				return m_pContextMenu;
			}
		}

		public RelPIDL PIDL
		{
			get { return m_pidl; }
		}

		public string Path
		{
			get
			{
				// A missing pidl gives an empty path, which makes size, dates and IsDirectory fall
				// back to their empty or false results.
				if (object.Equals(PIDL, null))
					return string.Empty;
				// An absolute pidl converts straight to text; a relative one is first expanded by
				// FullPIDL for this item and its Path is used.
				if (PIDL is PIDL)
					return m_pidl.ToString();
				PIDL pidl = PIDL.FullPIDL(this);
				return pidl.Path;                
			}
		}

		public long SizeInKB
		{
			get
			{
				if (IsFile)
				{
					string sPath = Path;
					if (sPath.Length > 0)
					{
						FileInfo fileInfo = new FileInfo(sPath);
						if (fileInfo.Exists)
						{
							// Integer division truncates: 1,536 bytes gives 1 and 1,023 bytes
							// gives 0. A missing file also gives 0.
							return fileInfo.Length / 1024;
						}
					}
				}
				return 0;
			}
		}

		public string SizeInKBStr
		{
			get
			{
				if (IsFile)
				{
					// The "#,0" pattern groups thousands with the current culture's separator:
					// 1,234,567 bytes is 1,205 KB and prints as "1,205 KB".
					return string.Format("{0:#,0} KB", SizeInKB);
				}
				return "";
			}
		}

		public string FileTypeStr
		{
			get
			{
				if (IsFile)
				{
					try
					{
						SHFILEINFO sfi;
						// USEFILEATTRIBUTES lets the shell answer from the name and extension
						// alone, without opening the file.
						SHGetFileInfo(Path, 0, out sfi, (uint)Marshal.SizeOf(typeof(SHFILEINFO)), SHGFI.DISPLAYNAME | SHGFI.TYPENAME | SHGFI.USEFILEATTRIBUTES);
						return sfi.szTypeName;
					}
					catch (Exception)
					{
						return "Unknown file type";
					}
				}
				else
				{
					// Every non-file gets this fixed text, including drives and virtual folders.
					return "File Folder";
				}
			}
		}

		public string DateTimeStr
		{
			get
			{
				if (IsFile)
				{
					string sPath = Path;
					if (sPath.Length > 0)
					{
						FileInfo fileInfo = new FileInfo(sPath);
						// The creation time, not the last write time, formatted in the current
						// culture.
						return fileInfo.CreationTime.ToString();
					}
				}
				else if (IsDirectory)
				{
					string sPath = Path;
					if (sPath.Length > 0)
					{
						DirectoryInfo dirInfo = new DirectoryInfo(sPath);
						return dirInfo.CreationTime.ToString();
					}
				}
				return "";
			}
		}

		public string LastWriteTimeStr
		{
			get
			{
				if (IsFile)
				{
					string sPath = Path;
					if (sPath.Length > 0)
					{
						FileInfo fileInfo = new FileInfo(sPath);
						return fileInfo.LastWriteTime.ToString();
					}
				}
				else if (IsDirectory)
				{
					string sPath = Path;
					if (sPath.Length > 0)
					{
						DirectoryInfo dirInfo = new DirectoryInfo(sPath);
						return dirInfo.LastWriteTime.ToString();
					}
				}
				return "";
			}
		}

		public bool IsDirectory
		{
			get
			{
				// Checks the file system on every call; a virtual item without a real directory
				// path reports false, so an item can be neither a file nor a directory.
				return Directory.Exists(Path);
			}
		}

		public ShellFolder Parent
		{
			get { return m_pParent; }
		}

		public int Count
		{
			get { return m_arItems.Count; }
		}

		public bool ContentLoaded
		{
			get { return m_bContentLoaded; }
		}

		public ShellFolder this[int iIndex]
		{
			get
			{
				return m_arItems[iIndex];
			}
		}

		public bool IsFile
		{
			get
			{
				// True when no interface is bound or the FOLDER bit is clear; attributes left at
				// zero therefore also mean a file.
				return m_pIShellFolder == null || (m_Attributes & ShellFolder.SFGAO.FOLDER) == 0;
			}
		}

		public bool Init()
		{
			SHFILEINFO sfi = new SHFILEINFO();
			PIDL fullPidl = m_pidl.FullPIDL(this);
			// The type name comes from the path with USEFILEATTRIBUTES; the display name and icon
			// come from the full pidl in the next call.
			SHGetFileInfo(Path, 0, out sfi, (uint)Marshal.SizeOf(typeof(SHFILEINFO)), SHGFI.DISPLAYNAME | SHGFI.TYPENAME | SHGFI.USEFILEATTRIBUTES);
			m_sTypeName = sfi.szTypeName;
			SHGetFileInfo((IntPtr)fullPidl, 0, out sfi, Marshal.SizeOf(typeof(SHFILEINFO)), SHGFI.DISPLAYNAME | SHGFI.ICON | SHGFI.PIDL | SHGFI.TYPENAME);
			m_sName = sfi.szDisplayName;
			try
			{
				// Returning here skips the icon indexes and attributes, so an item without an icon
				// keeps zero attributes and reads as a file.
				if (sfi.hIcon == IntPtr.Zero)
					return false;
				// A copy that owns its image, so the shell's handle is destroyed here.
				m_Icon = (Icon)Icon.FromHandle(sfi.hIcon).Clone();
				DestroyIcon(sfi.hIcon);
			}
			catch (ArgumentException)
			{
				return false;
			}
			// This index refers to the system image list exposed by ImageList.
			m_iIconIndex = sfi.iIcon;
			// A second query with SELECTED set supplies the index kept for the selected state.
			SHGetFileInfo((IntPtr)fullPidl, 0, out sfi, Marshal.SizeOf(typeof(SHFILEINFO)), SHGFI.PIDL | SHGFI.SELECTED);
			m_iSelectedIconIndex = sfi.iIcon;

			if (m_pParent != null)
			{
				// When SHGetFileInfo gave no name, the parent folder is asked for the name
				// relative to itself.
				if (string.IsNullOrEmpty(m_sName))
				{
					// Room for a STRRET: a 4-byte type field followed by up to MaxPath wide
					// characters; zeroing the type first gives StrRetToBuf a defined kind if the
					// call leaves it untouched.
					IntPtr ptrStrBuffer = Marshal.AllocCoTaskMem(RelPIDL.MaxPath * 2 + 4);
					Marshal.WriteInt32(ptrStrBuffer, 0, 0);
					StringBuilder szBuffer = new StringBuilder(RelPIDL.MaxPath);
					if (m_pParent.m_pIShellFolder.GetDisplayNameOf((IntPtr)m_pidl, SHGNO.INFOLDER, ptrStrBuffer) == 0)
					{
						StrRetToBuf(ptrStrBuffer, (IntPtr)m_pidl, szBuffer, RelPIDL.MaxPath);
						m_sName = szBuffer.ToString();
					}
					// The buffer is freed whether or not GetDisplayNameOf succeeded.
					Marshal.FreeCoTaskMem(ptrStrBuffer);
				}
				// The value is both request and result: GetAttributesOf clears the listed bits
				// that do not apply, so only these ten can end up set.
				m_Attributes = SFGAO.BROWSABLE | SFGAO.CANMONIKER | SFGAO.CANRENAME | SFGAO.CONTENTSMASK | SFGAO.FILESYSTEM | SFGAO.FOLDER | SFGAO.HIDDEN | SFGAO.LINK | SFGAO.SHARE | SFGAO.STORAGE;
				m_pParent.m_pIShellFolder.GetAttributesOf(1, new IntPtr[] { (IntPtr)m_pidl }, ref m_Attributes);
			}
			else
			{
				// The root gets fixed attributes including FOLDER, so a bound root never counts as
				// a file.
				m_Attributes = SFGAO.BROWSABLE | SFGAO.CONTENTSMASK | SFGAO.FOLDER;
			}
			return true;
		}

		/// <summary>
		/// Matches on kind and display name, so two items of the same kind with equal names count
		/// as one, and only the first enumerated is kept. Any exception is treated as "not found".
		/// </summary>
		private int IndexOf(ShellFolder shellFolder)
		{
			try
			{
				for (int i = 0; i < m_arItems.Count; i++)
				{
					ShellFolder sf = m_arItems[i];
					if (sf.IsFile == shellFolder.IsFile && sf.Name == shellFolder.Name)
					{
						return i;
					}
				}
				return -1;

			}
			catch
			{
				return -1;
			}
		}

		/// <summary>
		/// Pidls of the special folders to exclude, built on first use and then kept.
		/// </summary>
		static List<IntPtr> m_lstKnownFolderToExclude;

		internal bool GetContent(FileSystemEntitiesFilteringDelegete filteringDelegate)
		{
			// Same as the two-argument form with ExploreType.All.
			return GetContent(ExploreType.All, filteringDelegate);
		}
		internal bool GetContent(ExploreType exploreType, FileSystemEntitiesFilteringDelegete filteringDelegate)
		{
			try
			{
				// Existing children are disposed first, so references to them become invalid once
				// the content is reloaded.
				ClearContent();
				IEnumIDList pEnum = null;
				IntPtr pidl = IntPtr.Zero;

				if (m_pIShellFolder != null)
				{
					int dwFetched;
					// Folders are enumerated before files, both including hidden items.
					if ((exploreType & ExploreType.IncludeFolders) != 0)
					{
						m_pIShellFolder.EnumObjects(IntPtr.Zero, SHCONTF.FOLDERS | SHCONTF.INCLUDEHIDDEN, out pEnum);
						if (pEnum != null)
						{
							// Stops on any HRESULT other than 0 or when no item was fetched.
							while (pEnum.Next(1, out pidl, out dwFetched) == 0 && dwFetched == 1)
							{
								// The child takes ownership of the returned pidl as a RelPIDL;
								// disposing a rejected child releases it too.
								ShellFolder sf = new ShellFolder((RelPIDL)pidl, this);
								// The filter runs only on items not already present; a rejected
								// item is disposed here.
								if (IndexOf(sf) == -1 && filteringDelegate(sf))
								{
									m_arItems.Add(sf);
								}
								else
								{
									sf.Dispose();
								}
							}
							Marshal.ReleaseComObject(pEnum);
							pEnum = null;
						}
					}
					if ((exploreType & ExploreType.IncludeFiles) != 0)
					{
						m_pIShellFolder.EnumObjects(IntPtr.Zero, SHCONTF.NONFOLDERS | SHCONTF.INCLUDEHIDDEN, out pEnum);
						if (pEnum != null)
						{
							while (pEnum.Next(1, out pidl, out dwFetched) == 0 && dwFetched == 1)
							{
								ShellFolder sf = new ShellFolder((RelPIDL)pidl, this);
								if (IndexOf(sf) == -1 && filteringDelegate(sf))
								{
									m_arItems.Add(sf);
								}
								else
								{
									sf.Dispose();
								}
							}
							Marshal.ReleaseComObject(pEnum);
							pEnum = null;
						}
					}
					// Sorted by kind, then by name or path, using the comparer.
					m_arItems.Sort(new ShellFolderNameTypeComparer());
				}
				// Also set when no interface is bound, leaving an empty but loaded list.
				m_bContentLoaded = true;
				return true;
			}
			catch
			{
				// On any failure, children added before the exception stay in the list while
				// ContentLoaded reports false.
				m_bContentLoaded = false;
				return false;
			}

		}

		public bool ClearContent()
		{
			try
			{
				// Each child is removed before it is disposed, and its Dispose clears its own
				// children, so a whole subtree is released.
				while (m_arItems.Count > 0)
				{
					ShellFolder sf = m_arItems[0];
					m_arItems.RemoveAt(0);
					sf.Dispose();
					sf = null;
				}
				m_bContentLoaded = false;
				return true;
			}
			catch
			{
				return false;
			}
		}

		public bool ShowPropertiesDialog(IntPtr hwnd)
		{
			// A null page name lets the dialog open on its default page; items without a file path
			// pass an empty string.
			return SHObjectProperties(hwnd, SHOP.FilePath, Path, null);
		}

		public static ShellFolder Desktop
		{
			get
			{
				// The desktop is bound once and then shared for every later absolute bind and pidl
				// comparison.
				if (m_pDesktop == null)
				{
					IShellFolder shellFolder;
					SHGetDesktopFolder(out shellFolder);
					IntPtr ptrDeskptopPidl;
					SHGetSpecialFolderLocation(IntPtr.Zero, CSIDL.CSIDL_DESKTOP, out ptrDeskptopPidl);
					m_pDesktop = new ShellFolder(shellFolder, (PIDL)ptrDeskptopPidl);
				}
				return m_pDesktop;
			}
		}

		static IntPtr m_ptrImageList = IntPtr.Zero;
		public static IntPtr ImageList
		{
			get
			{
				if (m_ptrImageList == IntPtr.Zero)
				{
					SHFILEINFO sfi = new SHFILEINFO();
					// The ".txt" query exists only to obtain the system small-icon image list
					// handle, cached for later calls; icon indexes stored by Init refer to this
					// list.
					m_ptrImageList = SHGetFileInfo(".txt", FILE_ATTRIBUTE.NORMAL, out sfi, Marshal.SizeOf(typeof(SHFILEINFO)), SHGFI.SYSICONINDEX | SHGFI.SMALLICON | SHGFI.USEFILEATTRIBUTES);        
				}
				return m_ptrImageList;
			}
		}

		internal ShellFolder.SFGAO Attributes
		{
			get { return m_Attributes; }
		}

		public static bool IsSpecialFolder(ShellFolder sf, CSIDL cSidl)
		{
			IntPtr pidl;
			SHGetSpecialFolderLocation(IntPtr.Zero, cSidl, out pidl);
			try
			{
				// CompareIDs returns 0 when both pidls name the same item; the special-folder pidl
				// is freed in finally even if the comparison throws.
				if (Desktop.m_pIShellFolder.CompareIDs(SHCIDS.SHCIDS_CANONICALONLY, sf.PIDL.pidl, pidl) == 0)
					return true;
				return false;
			}
			finally
			{
				Marshal.FreeCoTaskMem(pidl);
			}
		}

		public static bool ShouldBeExludedAsKnownFolder(ShellFolder sf)
		{
			if (m_lstKnownFolderToExclude == null)
			{
				// The control panel, recycle bin, printhood and printers folders are looked up
				// once.
				m_lstKnownFolderToExclude = new List<IntPtr>();
				IntPtr pidl;
				SHGetSpecialFolderLocation(IntPtr.Zero, CSIDL.CSIDL_CONTROLS, out pidl);
				m_lstKnownFolderToExclude.Add(pidl);
				SHGetSpecialFolderLocation(IntPtr.Zero, CSIDL.CSIDL_BITBUCKET, out pidl);
				m_lstKnownFolderToExclude.Add(pidl);
				SHGetSpecialFolderLocation(IntPtr.Zero, CSIDL.CSIDL_PRINTHOOD, out pidl);
				m_lstKnownFolderToExclude.Add(pidl);
				SHGetSpecialFolderLocation(IntPtr.Zero, CSIDL.CSIDL_PRINTERS, out pidl);
				m_lstKnownFolderToExclude.Add(pidl);
			}

			foreach (IntPtr pidl in m_lstKnownFolderToExclude)
			{
				if (Desktop.m_pIShellFolder.CompareIDs(SHCIDS.SHCIDS_CANONICALONLY, sf.PIDL.pidl, pidl) == 0)
					return true;
			}
			return false;
		}

		public void Dispose()
		{
			// Children go first, then the cached helpers, icon, pidl and COM interface. Each field
			// is nulled after release, so a second call releases nothing again.
			ClearContent();
			if (m_pQueryInfo != null)
			{
				m_pQueryInfo.Dispose();
				m_pQueryInfo = null;
			}
			if (m_pContextMenu != null)
			{
				m_pContextMenu.Dispose();
				m_pContextMenu = null;
			}
			if (m_Icon != null)
			{
				m_Icon.Dispose();
				m_Icon = null;
			}
			if (!object.ReferenceEquals(m_pidl, null))
			{
				m_pidl.Dispose();
				m_pidl = null;
			}
			if (m_pIShellFolder != null)
			{
				Marshal.ReleaseComObject(m_pIShellFolder);
				m_pIShellFolder = null;
			}
		}

		public bool IsLocalDiskRoot()
		{
			// An exact, case-sensitive match of the shell's type name against three fixed strings;
			// any other type name gives false.
			return TypeName.Equals("Local Disk") || TypeName.Equals("CD Drive") || TypeName.Equals("Network Drive");
		}
	}
}
