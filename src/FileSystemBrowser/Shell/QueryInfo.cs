using System;
using System.Runtime.InteropServices;

namespace SelveVia.FileMind.FileSystemBrowser.Shell
{
  /// <summary>
  /// Contextual information interface to query for tooltip or status bar information for an item
  /// http://msdn.microsoft.com/en-us/library/windows/desktop/bb775923(v=vs.85).aspx
  /// </summary>
  public class QueryInfo : IDisposable
  {
    #region COM Interface Definition

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00021500-0000-0000-C000-000000000046")]
    protected interface IQueryInfo
    {
      [PreserveSig]
      int GetInfoTip(ToolTipType dwFlags, [MarshalAs(UnmanagedType.LPWStr)] out string ppwszTip);

      [PreserveSig]
      int GetInfoFlags(out IntPtr pdwFlags);
    };

    #endregion

    // IQueryInfo Interface
    private IQueryInfo m_pIQueryInfo;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="pQueryInfo">Interface returned by ShellFolder IShellFolder::GetUIObjectOf.</param>
    internal QueryInfo(IntPtr pQueryInfo)
    {
      // A zero pointer leaves the interface null, and GetToolTip then returns an empty string.
      if (pQueryInfo != IntPtr.Zero)
      {
        m_pIQueryInfo = (IQueryInfo) Marshal.GetObjectForIUnknown(pQueryInfo);
      }
    }

    /// <summary>
    /// Gets the ShellGuid for IQueryInfo
    /// </summary>
    public static Guid GUID
    {
      get { return typeof(IQueryInfo).GUID; }
    }

    /// <summary>
    /// Retrieves the tooltip text for an object
    /// </summary>
    public string GetToolTip()
    {
      return GetToolTip(ToolTipType.Default);
    }

    /// <summary>
    /// Retrieves the tooltip text for an object
    /// </summary>
    public string GetToolTip(ToolTipType toolTipType)
    {
      string sTip = "";

      // The HRESULT is ignored; on failure sTip may come back null rather than "", so callers
      // should handle both.
      if (m_pIQueryInfo != null)
        m_pIQueryInfo.GetInfoTip(toolTipType, out sTip);

      return sTip;
    }

    /// <summary>
    /// release the interfaces
    /// </summary>
    public void Dispose()
    {
      // Releases the interface once; a repeated call finds the field null and does nothing.
      if (m_pIQueryInfo != null) { Marshal.ReleaseComObject(m_pIQueryInfo); m_pIQueryInfo = null; }
    }
  }
}
