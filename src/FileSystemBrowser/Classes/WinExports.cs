using System;


namespace SelveVia.FileMind.FileSystemBrowser.Classes
{
    /// <summary>
    /// Windows API values shared by the shell wrappers.
    /// </summary>
    public class WinExports
    {
        /// <summary>
        /// How a shown window opens; values must match the native SW_* ones.
        /// </summary>
        public enum ShowWindow
        {
            SW_HIDE = 0,
            SW_SHOWNORMAL = 1,
        }
    }
}
