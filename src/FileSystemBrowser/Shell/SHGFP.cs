using System;


namespace SelveVia.FileMind.FileSystemBrowser.Shell
{
    /// <summary>
    /// Values passed to a native shell call unchanged.
    /// </summary>
    [Flags]
    public enum SHGFP
    {
          TYPE_CURRENT        = 0,   // current value for user, verify it exists
           TYPE_DEFAULT        = 1,    // default value, may not exist
    }
}
