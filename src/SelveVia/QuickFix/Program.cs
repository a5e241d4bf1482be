/*
 * Loads the core ScavAPI assemblies, then runs the main window on an STA thread.
 */
using System;
using System.Windows.Forms;
using SelveVia.FileMind.MetaLibs.Etc;

namespace SelveVia.QuickFix
{
    static class Program
    {
        /// <summary>
        /// Opens the main window.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Utilities.LoadCoreScavAPIAssemblies();
            Application.EnableVisualStyles();
            // Returns only when the main window closes.
            Application.Run(new MainForm());
        }
    }
}
