using System;
using System.Text;
using System.Runtime.InteropServices;

namespace SelveVia.FileMind.FileSystemBrowser.Shell
{
	/// <summary>
	/// Summary description for PIDLs.
	/// </summary>
	public class PIDL : RelPIDL
	{
    #region DllImports
    [DllImport("Shell32", CharSet=CharSet.Auto)]
		private static extern int SHILCreateFromPath(string pszPath, out IntPtr ppidl, ref uint rgflnOut);

    [DllImport("Shell32", CharSet = CharSet.Auto)]
    private static extern int SHParseDisplayName(string pszName, IntPtr pbc, out IntPtr ppidl, IntPtr sfgaoIn, out IntPtr psfgaoOut);

    [DllImport("shell32.dll", CharSet = CharSet.Auto)]
    public static extern bool SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);
    #endregion

    //***********************************************************************
    // Constructors
    //***********************************************************************
    /// <summary>
    /// Constructor for AbsolutePIDL
    /// </summary>
    /// <param name="sPath">A string containing a fully qualified path to a file or folder</param>
    public PIDL(string sPath) : base(IntPtr.Zero)
    {
      uint fAttribOut = 0;
      // On failure the return code is ignored and m_ptrPIDL stays zero, so Path then returns an
      // empty string.
      SHILCreateFromPath(sPath, out m_ptrPIDL, ref fAttribOut);
    }

    /// <summary>
    /// Constructor for AbsolutePIDL
    /// </summary>
    /// <param name="ptrPIDL">An unmanaged pointer to a PIDL</param>
    public PIDL(IntPtr ptrPIDL) : base(ptrPIDL)
    {
    }

    /// <summary>
    /// Retrieves a string containing the full, absolute path to a file.
    /// </summary>
    public string Path
    {
      get
      {
        if (m_ptrPIDL == IntPtr.Zero) { return ""; }

        // MaxPath is 260 characters, the buffer size this shell call expects.
        StringBuilder sb = new StringBuilder(MaxPath);
        // For items with no file-system path, such as virtual folders, the call fails and the
        // empty buffer yields "".
        SHGetPathFromIDList(m_ptrPIDL, sb);

        return sb.ToString();
      }
    }

		//***********************************************************************
		// Operators
		//***********************************************************************
		public static explicit operator PIDL(String sPath)
		{
			return new PIDL(sPath);
		}
    public static explicit operator PIDL(IntPtr pidl)
    {
      return new PIDL(pidl);
    }

		/// <summary>
		/// Implicit, so a PIDL passed where a string is expected silently becomes its path,
		/// possibly empty.
		/// </summary>
		public static implicit operator string(PIDL pidl)
		{
			return pidl.Path;
		}
    public static implicit operator IntPtr(PIDL pidl)
    {
      return pidl.pidl;
    }

		//***********************************************************************
		// Functionality & Methods
		//***********************************************************************
		public override String ToString()
		{
			return Path;
		}
    public override object Clone()
    {
      // Overridden so that cloning an absolute PIDL keeps the PIDL type, which FullPIDL relies on.
      IntPtr ptrPIDL = ILClone(m_ptrPIDL);

      return new PIDL(ptrPIDL);
    }
  }
}
