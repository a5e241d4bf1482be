using System;


namespace SelveVia.FileMind.FileSystemBrowser.Shell
{
    /// <summary>
    /// Which items IShellFolder.EnumObjects lists; bit values must match the native shell ones.
    /// </summary>
    [Flags]
    public enum SHCONTF
    {
        FOLDERS = 0x0020,
        NONFOLDERS = 0x0040,
        INCLUDEHIDDEN = 0x0080,
    }
}
