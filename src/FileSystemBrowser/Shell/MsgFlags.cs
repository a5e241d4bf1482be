/*
 * Win32 window message identifiers for menu initialization, menu character input, and measuring
 * and drawing owner-drawn items.
 */
using System;

namespace SelveVia.FileMind.FileSystemBrowser.Shell
{
    [Flags]
    public enum MsgFlags : uint
    {
        WM_MENUCHAR = 0x0120,
        WM_MEASUREITEM = 0x2C,
        WM_DRAWITEM = 0x2B,
        WM_INITMENU = 0x0116,
        WM_INITMENUPOPUP = 0x0117
    }
}
