// Stand-in for the maker's ScavAPI library: the contracts QuickFix uses, a source (a file) and a
// scavenger plug-in that removes the metadata of the sources it takes.

namespace SelveVia.ScavAPI.Common
{
	/// <summary>
	/// A source of metadata; QuickFix's MetadataSource passes the file's full path.
	/// </summary>
	public interface IAbstractSource
	{
		string FileName { get; }
	}
}

namespace SelveVia.ScavAPI.Plugins
{
	using SelveVia.ScavAPI.Common;

	/// <summary>
	/// A scavenger plug-in; ScavengerDispatcher creates each public class implementing it that it
	/// finds in the Scavenger folder.
	/// </summary>
	public interface IScavenger
	{
		/// <summary>
		/// Whether this plug-in knows the source's format.
		/// </summary>
		bool CanScrub(IAbstractSource source);

		/// <summary>
		/// Removes the source's metadata in place; true when it was removed.
		/// </summary>
		bool Scrub(IAbstractSource source);
	}
}
