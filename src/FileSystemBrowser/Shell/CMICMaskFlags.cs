using System;


namespace SelveVia.FileMind.FileSystemBrowser.Shell
{
    /// <summary>
    /// Flags of CMINVOKECOMMANDINFOEX.fMask; bit values must match the native shell ones.
    /// </summary>
    [Flags]
    public enum CMICMaskFlags : uint
    {
        CMIC_MASK_UNICODE = 0x00004000,
        CMIC_MASK_PTINVOKE = 0x20000000,
    }
}
