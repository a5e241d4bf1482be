/*
 * Flags for IShellFolder.CompareIDs: the high 16 bits carry option flags and the low 16 bits carry
 * the column to compare.
 */
using System;

namespace SelveVia.FileMind.FileSystemBrowser.Shell
{
    [Flags]
    public enum SHCIDS : uint
    {
        SHCIDS_ALLFIELDS = 0x80000000,
        SHCIDS_CANONICALONLY = 0x10000000,
        SHCIDS_BITMASK = 0xFFFF0000,
        SHCIDS_COLUMNMASK = 0x0000FFFF
    }
}
