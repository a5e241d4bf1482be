using System;


namespace SelveVia.FileMind.FileSystemBrowser.Shell
{
    /// <summary>
    /// Bit values that can be combined.
    /// </summary>
    [Flags]
    public enum ToolTipType
    {
		/// <summary>
		/// No special tooltip behaviour.
		/// </summary>
		Default = 0,
		/// <summary>
		/// displays the the comment if one is present,
		/// otherwise it will display the full name of the object;
		/// usable for the docked explorer.
		/// </summary>
		Usename = 1,
		/// <summary>
		/// For shortcuts, shows the link without resolving its target.
		/// </summary>
		LinkNoTarget = 2,
		/// <summary>
		/// displays the full name of the target; use for shortcuts
		/// </summary>
		LinkUseTarget = 4,
		/// <summary>
		/// Flag value 8; its effect is not shown here.
		/// </summary>
		UsesLowTip = 8,

    }
}
