using System;


namespace SelveVia.FileMind.FileSystemBrowser.Shell
{
    /// <summary>
    /// Special folder identifiers; values must match the native shell ones.
    /// </summary>
    public enum CSIDL
    {
        CSIDL_DESKTOP = 0x0000,
        CSIDL_CONTROLS = 0x0003,
        CSIDL_PRINTERS = 0x0004,
        CSIDL_BITBUCKET = 0x000a,
        CSIDL_DRIVES = 0x0011,
        CSIDL_PRINTHOOD = 0x001b,
    }
}
