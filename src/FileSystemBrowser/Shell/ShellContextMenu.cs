using System;
using System.Text;
using System.Runtime.InteropServices;
using SelveVia.FileMind.FileSystemBrowser.Classes;
using NLog;

namespace SelveVia.FileMind.FileSystemBrowser.Shell
{
  /// <summary>
  /// Interface to IContextMenu
  /// </summary>
  public class ShellContextMenu : IDisposable
  {
    #region COM Interfaces, Structures and Enumerations

    // Enumeration that controls the CMF_* flags
    [Flags]
    public enum CMFFlags : uint
    {
      /// <summary>
      /// Default
      /// </summary>
      CMF_NORMAL = 0x00000000,
      /// <summary>
      /// If set will perform the default command and nothing else
      /// </summary>
      CMF_DEFAULTONLY = 0x00000001,
      /// <summary>
      /// Only a minimal set of verbs, such as Rename, Delete, and Eject.
      /// In a tab-expandable context menu containing other menu items, 
      /// the shell extension should prevent its minimal set of verbs from appearing directly in the main menu.
      /// The CMF_VERBSONLY flag indicates that the context menu is a shortcut menu consisting of
      /// only the verbs from the primary context menu (for example, a menu opened by right-clicking in the right pane of Windows Explorer).
      /// </summary>
      CMF_VERBSONLY = 0x00000002,
      /// <summary>
      /// The shortcut menu is the Explore context menu, containing the full, nonminimal menu of an object.
      /// </summary>
      CMF_EXPLORE = 0x00000004,
      /// <summary>
      /// Do not include verbs when building a shortcut menu.
      /// </summary>
      CMF_NOVERBS = 0x00000008,
      /// <summary>
      /// Indicates that the caller will allow renaming of items in the shortcut menu.
      /// Utility functions within the shell use this flag when building shortcut menus
      /// for items in the Control Panel and printer folder.
      /// Shell extension primary menu handlers can ignore this flag.
      /// </summary>
      CMF_CANRENAME = 0x00000010,
      /// <summary>
      /// Do not set a default menu item.
      /// An extension handler can set this flag if it does not want to have a default menu item,
      /// such as when an extension handler defines a custom default verb.
      /// </summary>
      CMF_NODEFAULT = 0x00000020,
      /// <summary>
      /// Include items that should appear on the top-level context menu but are not currently active.
      /// Shell extension primary menu handlers can ignore this flag.
      /// </summary>
      CMF_INCLUDESTATIC = 0x00000040,
      /// <summary>
      /// Version 5.0. Include extended verbs, such as "edit".
      /// This flag is ignored on Microsoft Windows 95 and Windows NT 4.0.
      /// </summary>
      CMF_EXTENDEDVERBS = 0x00000100,
      /// <summary>
      /// For a tab-expandable menu,
      /// indicates that the menu must accommodate some other user interface item that the tab has.
      /// This flag is for extended use by the Windows 98 operating system for item placement.
      /// </summary>
      CMF_RESERVED = 0xffff0000,
    }

    // Structure for the IContextMenu::InvokeCommand method wide string enabled structure
    // Using the CMINVOKECOMMANDINFOEX provides unicode aware commands for Xp and above
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct CMINVOKECOMMANDINFOEX
    {
      /// <summary>
      /// The shell reads this field to learn which version of the structure it was given, so
      /// callers must set it to Marshal.SizeOf of this struct before calling InvokeCommand.
      /// </summary>
      public int cbSize;
      public CMICMaskFlags fMask;
      public IntPtr hwnd;

      /// <summary>
      /// A pointer rather than a string, so it can carry either a verb string or a numeric command
      /// offset passed as an integer value.
      /// </summary>
      public IntPtr lpVerb;
      [MarshalAs(UnmanagedType.LPStr)]
      public string lpParameters;
      [MarshalAs(UnmanagedType.LPStr)]
      public string lpDirectory;
      public WinExports.ShowWindow nShow;

      public Int32 dwHotKey;
      public IntPtr hIcon;

      [MarshalAs(UnmanagedType.LPStr)]
      public string lpTitle;

      /// <summary>
      /// Wide counterpart of lpVerb; only the wide fields are used by the shell when the Unicode
      /// flag is set in fMask.
      /// </summary>
      public IntPtr lpVerbW;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string lpParametersW;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string lpDirectoryW;
      [MarshalAs(UnmanagedType.LPWStr)]
      public string lpTitleW;

      /// <summary>
      /// Must stay the last field: the sequential layout has to match the native structure exactly,
      /// so no field may be reordered or removed.
      /// </summary>
      public POINT ptInvoke;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct POINT
    {
      public int x;
      public int y;

      public POINT(int x, int y)
      {
        this.x = x;
        this.y = y;
      }
    }

    // We need to declare the interface of IContextMenu to call it's members 
    [
Guid("000214e4-0000-0000-c000-000000000046"),
InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
]
    protected interface IContextMenu
    {
      // Adds commands to a shortcut menu
      [PreserveSig]
      int QueryContextMenu(
        IntPtr hmenu,
        uint indexMenu,
        uint idCmdFirst,
        uint idCmdLast,
        CMFFlags uFlags
        );

      // Carries out the command associated with a shortcut menu item
      [PreserveSig]
      int InvokeCommand(ref CMINVOKECOMMANDINFOEX pici);

      // Retrieves information about a shortcut menu command, 
      // including the help string and the language-independent, or canonical, name for the command.
      [PreserveSig]
      int GetCommandString(uint idCmd, GCSFlags uFlags, uint pwReserved, [MarshalAs(UnmanagedType.LPArray)] byte[] pszName, int cchMax);
    }

    #endregion

    #region Private variables

    // IContextMenu Interface
    protected IContextMenu m_pIContextMenu;

    #endregion

    #region Constructor, destructor and initialization

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="pIContextMenu">pointer to an IContextMenu interface</param>
    internal ShellContextMenu(IntPtr pIContextMenu)
    {
      // A zero pointer leaves m_pIContextMenu null, and every later member must tolerate that.
      if (pIContextMenu != IntPtr.Zero)
      {
        m_pIContextMenu = (IContextMenu)Marshal.GetTypedObjectForIUnknown(pIContextMenu, typeof(IContextMenu));
      }

      if (m_pIContextMenu != null)
      {
        // GCS_VERBW writes UTF-16, so a 512-byte buffer holds at most 256 characters, the cchMax
        // passed.
        byte[] verbBuffer = new byte[512];
        m_pIContextMenu.GetCommandString(0x13, GCSFlags.GCS_VERBW, 0, verbBuffer, verbBuffer.Length / 2);

        // Decodes all 512 bytes, so the result keeps the trailing zero characters after the verb
        // and compares unequal to any plain literal.
        String verb = Encoding.Unicode.GetString(verbBuffer, 0, verbBuffer.Length);
        if (verb != "OpenWithAEViewer")
        {
          verb = "";
        }
      }
    }

    /// <summary>
    /// Constructor
    /// </summary>
    protected ShellContextMenu()
    {
    }

    #endregion

    #region Query IContextMenuN Interfaces

    /// <summary>
    /// Return the GUID of IContextMenu.
    /// </summary>
    public static Guid GUID
    {
      // Callers pass this as the interface identifier when asking a shell folder for its context
      // menu object.
      get { return typeof(IContextMenu).GUID; }
    }

    #endregion

    #region Public class interface functions

    /// <summary>
    /// Releases all resources used by this object.
    /// </summary>
    public virtual void Dispose()
    {
      // Releasing and then nulling makes a second Dispose call a no-op.
      if (m_pIContextMenu != null)
      {
        Marshal.ReleaseComObject(m_pIContextMenu);
        m_pIContextMenu = null;
      }
    }

    #endregion
  }
}
