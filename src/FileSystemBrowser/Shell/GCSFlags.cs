/*
 * Windows shell GCS values for IContextMenu.GetCommandString, asking for a verb, help text or
 * validation. Each W value is its A value plus 4.
 */
using System;


namespace SelveVia.FileMind.FileSystemBrowser.Shell
{
    [Flags]
    public enum GCSFlags : uint
    {
        GCS_VERBA = 0x00000000,
        GCS_HELPTEXTA = 0x00000001,
        GCS_VALIDATEA = 0x00000002,
        GCS_VERBW = 0x00000004,
        GCS_HELPTEXTW = 0x00000005,
        GCS_VALIDATEW = 0x00000006,
    }
}
