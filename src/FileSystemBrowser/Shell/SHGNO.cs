/*
 * Windows shell SHGDN flags for IShellFolder.GetDisplayNameOf, selecting names for editing, the
 * address bar or parsing; values combine bitwise.
 */
using System;

namespace SelveVia.FileMind.FileSystemBrowser.Shell
{
    [Flags]
    public enum SHGNO
    {
         NORMAL                  = 0x0000,        // default (display purpose)
          INFOLDER                = 0x0001,        // displayed under a folder
          FOREDITING        = 0x1000,
          FORADDRESSBAR        = 0x4000,
          FORPARSING            = 0x8000
    }
}
