using System;
using System.Runtime.InteropServices;

namespace SelveVia.FileMind.FileSystemBrowser.Shell
{
	/// <summary>
	/// Summary description for RelativePIDL.
	/// </summary>
	public class RelPIDL : IDisposable, ICloneable
	{
    // ILFree and ILClone are deprecated. Use Marshal.FreeCoTaskMem and Marshal.AllocCoTaskMem

    #region DllImports
    [DllImport("Shell32", CharSet=CharSet.Auto)]
		protected static extern IntPtr ILClone(IntPtr pidl);

		[DllImport("Shell32", CharSet=CharSet.Auto)]
		protected static extern void ILFree(IntPtr pidl);

		[DllImport("Shell32", CharSet=CharSet.Auto)]
		protected static extern IntPtr ILCloneFirst(IntPtr pidl);

		[DllImport("Shell32", CharSet=CharSet.Auto)]
		protected static extern IntPtr ILCombine(IntPtr pidl1, IntPtr pidl2);

    [DllImport("Shell32", CharSet = CharSet.Auto)]
    protected static extern IntPtr ILCreateFromPathW(string pwszPath);

    [DllImport("Shell32", CharSet=CharSet.Auto)]
		protected static extern bool ILIsParent(IntPtr pidlParent, IntPtr pidlBelow, bool fImmediate);

		[DllImport("Shell32", CharSet=CharSet.Auto)]
		protected static extern bool ILIsEqual(IntPtr pidl1, IntPtr pidl2);

		[DllImport("Shell32", CharSet=CharSet.Auto)]
		protected static extern uint ILGetSize(IntPtr pidl);

		[DllImport("Shell32", CharSet=CharSet.Auto)]
		protected static extern IntPtr ILGetNext(IntPtr pidl);

		[DllImport("Shell32", CharSet=CharSet.Auto)]
		protected static extern IntPtr ILFindLastID(IntPtr pidl);

    [DllImport("Shell32", CharSet=CharSet.Auto)]
		protected static extern bool ILRemoveLastID(IntPtr pidl);

    [DllImport("Shell32", CharSet = CharSet.Auto)]
		protected static extern System.IntPtr SHCloneSpecialIDList(System.IntPtr hwndOwner, int csidl, bool fCreate);

    #endregion

    #region Constants
    // http://msdn.microsoft.com/en-us/library/windows/desktop/aa363362(v=vs.85).aspx
    public const int MaxPath = 260;

    #endregion

    /// <summary>
    /// The class takes ownership of this pointer: Dispose and Append free it with the task
    /// allocator.
    /// </summary>
    protected IntPtr m_ptrPIDL = IntPtr.Zero;

    /// <summary>
    /// Constructor for RelativePIDL
    /// </summary>
    /// <param name="ptrPIDL">The IntPtr to the Relative PIDL</param>
    public RelPIDL(IntPtr ptrPIDL)
		{
      // Save the PIDL, but don't lose the original.
      m_ptrPIDL = ptrPIDL;
    }

    #region Public Properties
    public IntPtr pidl
		{
      get { return m_ptrPIDL; }
    }

    public int Size
		{
      get { return (int) ILGetSize(m_ptrPIDL); }
    }

    public RelPIDL Next
		{
	    get
      {
        IntPtr ptrPIDL = ILGetNext(m_ptrPIDL);

        // ILGetNext points into the same buffer; the returned object must not be disposed, or it
        // frees memory inside this PIDL.
        if (ptrPIDL == IntPtr.Zero) return null;

        return new RelPIDL(ptrPIDL);
      }
    }

		public RelPIDL First
		{
			get
			{
				IntPtr ptrPIDL = ILCloneFirst(m_ptrPIDL);

        // When no copy can be made, this same instance is returned, so callers cannot tell whether
        // they own a new buffer.
        if (ptrPIDL == IntPtr.Zero) return this;

        return new RelPIDL(ptrPIDL);
			}
		}

		public RelPIDL Last
		{
			get
			{
        // Points into this PIDL's buffer, not a copy, with the same disposal rule as Next.
        IntPtr ptrPIDL = ILFindLastID(m_ptrPIDL);

        if (ptrPIDL == IntPtr.Zero) return this;

        return new RelPIDL(ptrPIDL);
			}
		}
    #endregion

    #region Operators

    public static explicit operator RelPIDL(IntPtr pidl)
    {
      return new RelPIDL(pidl);
    }

    public static implicit operator IntPtr(RelPIDL pidl)
    {
      return pidl.pidl;
    }

    public static bool operator ==(RelPIDL pidl1, RelPIDL pidl2)
    {
      if ((object)pidl1 == null && (object)pidl2 == null) { return true; }
      if ((object)pidl1 == null && (object)pidl2 != null) { return false; }
      if ((object)pidl1 != null && (object)pidl2 == null) { return false; }
      // Both sides non-null: compared by the shell with ILIsEqual, not by reference.
      return pidl1.Equals(pidl2);
    }

    public static bool operator ==(RelPIDL pidl1, IntPtr ptrPIDL)
    {
      if ((object)pidl1 == null && ptrPIDL == IntPtr.Zero) { return true; }
      if ((object)pidl1 == null) { return false; }
      return pidl1.Equals(ptrPIDL);
    }

    public static bool operator ==(RelPIDL pidl1, string sPath)
    {
      // A null object and an empty or null path count as equal.
      if ((object)pidl1 == null && (sPath == null || sPath == ""))   { return true; }
      if ((object)pidl1 == null && (sPath != null && sPath != "")) { return false; }
      if ((object)pidl1 != null && (sPath == null || sPath == "")) { return false; }
      return pidl1.Equals(sPath);
    }

    public static bool operator !=(RelPIDL pidl1, RelPIDL pidl2)
    {
      if ((object)pidl1 == null && (object)pidl2 == null) { return false; }
      if ((object)pidl1 == null && (object)pidl2 != null) { return true; }
      if ((object)pidl1 != null && (object)pidl2 == null) { return true; }
      return !(pidl1.Equals(pidl2));
    }

    public static bool operator !=(RelPIDL pidl1, IntPtr ptrPIDL)
    {
      if ((object)pidl1 == null && ptrPIDL == IntPtr.Zero) { return false; }
      if ((object)pidl1 == null) { return true; }
      return !(pidl1.Equals(ptrPIDL));
    }

    public static bool operator !=(RelPIDL pidl1, string sPath)
    {
      if ((object)pidl1 == null && (sPath == null || sPath == "")) { return false; }
      if ((object)pidl1 == null && (sPath != null && sPath != "")) { return true; }
      if ((object)pidl1 != null && (sPath == null || sPath == "")) { return true; }
      return !pidl1.Equals(sPath);
    }
    #endregion

    /// <summary>
    /// Removes the last PIDL from the PIDL list.
    /// </summary>
    public bool RemoveLast()
		{
			// Edits the buffer in place; every RelPIDL sharing this pointer sees the shorter list.
			return ILRemoveLastID(m_ptrPIDL);
		}

		/// <summary>
		/// Returns a new PIDL that contains a combination of this PIDL and the provided PIDL.
		/// </summary>
		/// <param name="pidl">The PIDLto combine.</param>
		/// <returns>The new PIDLs</returns>
		/// <remarks>
		/// From the MSDN documentation:
		/// <p><b>ILCombine</b> creates a new PIDL by concatenating two existing PIDLs. As part of its
		/// operation, ILCombine performs an ILClone on the second combined PIDL.</p>
		/// </remarks>
		public RelPIDL Combine(RelPIDL pidl)
		{
			// The result is a new buffer owned by the returned object; neither input is changed or
			// freed.
			IntPtr ptrPIDL = ILCombine(this, pidl); // This also clones pidl...

			if (ptrPIDL == IntPtr.Zero) return null;

			return new RelPIDL(ptrPIDL);
		}

		/// <summary>
		/// Appends the provided PIDL to the end of this PIDL.
		/// </summary>
		/// <param name="pidl">The PIDL to append to the end of this list.</param>
		/// <returns>The new combined PIDL</returns>
		public bool Append(RelPIDL pidl)
		{
			IntPtr ptrPIDL = ILCombine(this, pidl); // This also clones pidl...

			if (ptrPIDL == IntPtr.Zero) return false;

			// The old buffer is freed only after the combined one was created, so on failure this
			// PIDL is left intact.
			if (m_ptrPIDL != IntPtr.Zero) ILFree(m_ptrPIDL);
	
			m_ptrPIDL = ptrPIDL;

			return true;
		}

    /// <summary>
    /// Inserts the provided PIDL at the start of this existing PIDL.
    /// </summary>
    /// <param name="pidl">The PIDL to insert at the beginning of this PIDL.</param>
    /// <returns>The new combined PIDL</returns>
    public bool Insert(RelPIDL pidl)
    {
      // The given PIDL goes first, so calling this while walking upward builds the path from the
      // root down.
      IntPtr ptrPIDL = ILCombine(pidl.pidl, m_ptrPIDL); // This also clones pidl...

      if (ptrPIDL == IntPtr.Zero) return false;

      if (m_ptrPIDL != IntPtr.Zero) ILFree(m_ptrPIDL);

      m_ptrPIDL = ptrPIDL;

      return true;
    }

    /// <summary>
    /// Combines the provided PIDL with this PIDL into a full PIDL.
    /// </summary>
    /// <param name="shellFolder">The ShellFolder that this PIDL is for.</param>
    /// <returns>Returns the new PIDL.</returns>
    public PIDL FullPIDL(ShellFolder shellFolder)
    {
      // If there's no parent, return a copy of the folder's PIDL, which the caller may dispose.
      if (shellFolder.Parent == null) return new PIDL(ILClone(shellFolder.PIDL.pidl));

      // An absolute PIDL already holds the full path; a copy is returned so the caller can dispose
      // it independently.
      if (shellFolder.PIDL is PIDL) return (PIDL) shellFolder.PIDL.Clone();

      RelPIDL retPIDL = (RelPIDL) shellFolder.PIDL.Clone();
      ShellFolder parent = shellFolder.Parent;

      // Walk up the directory tree gathering all of the PIDLs. Note that
      // we don't want to add the root folder's PIDL, so we check to make
      // sure the parent's parent is valid first.
      while (parent != null && parent.Parent != null)
      {
        retPIDL.Insert(parent.PIDL);
        parent = parent.Parent;
      }

      // The new PIDL takes over retPIDL's buffer, so retPIDL must not be disposed afterwards.
      return new PIDL(retPIDL.pidl);
   }

    /// <summary>
    /// Frees the PIDL.
    /// </summary>
    public void Dispose()
    {
      if (m_ptrPIDL != IntPtr.Zero)
      {
        Marshal.FreeCoTaskMem(m_ptrPIDL);
        m_ptrPIDL = IntPtr.Zero;
      }
    }

    public override bool Equals(object obj)
    {
      RelPIDL pidl = null;

      // A raw pointer, another RelPIDL or a path string can be compared; any other type uses
      // reference equality.
      if (obj is System.IntPtr) pidl = new RelPIDL((IntPtr) obj);
      if (obj is RelPIDL) pidl = obj as RelPIDL;
      // Builds a temporary absolute PIDL from the path and compares against it.
      if (obj is string) pidl = new PIDL(obj as string);

      if ((object)pidl == null) { return base.Equals(obj); }

      return ILIsEqual(this, pidl);
    }

    public override int GetHashCode()
    {
      // Reference-based while Equals compares content, so equal PIDLs may hash differently and
      // must not be used as dictionary keys.
      return base.GetHashCode();
    }

    public virtual object Clone()
    {
      // The copy has its own buffer, owned and freed by the returned object.
      IntPtr ptrPIDL = ILClone(m_ptrPIDL);

      return new RelPIDL(ptrPIDL);
    }
  }
}
