/*
 * Flags choosing whether files, folders or both are included; All combines the two bits into 3.
 */
using System;
using System.Windows.Forms;


namespace SelveVia.FileMind.FileSystemBrowser.Shell
{
    [Flags]
    public enum ExploreType
    {
        IncludeFiles = 1,
        IncludeFolders = 2,
        All = IncludeFiles | IncludeFolders
    }
}
