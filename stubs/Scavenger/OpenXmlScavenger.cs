// Stand-in scavenger plug-in (the maker's plug-ins are not available): removes the document
// properties of Office Open XML files (.docx, .xlsx, .pptx). Built into <program folder>/Scavenger/.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;
using SelveVia.ScavAPI.Common;
using SelveVia.ScavAPI.Plugins;

namespace SelveVia.Scavengers.OpenXml
{
	/// <summary>
	/// Empties docProps/core.xml (author, last modified by, title, dates, revision, ...) and removes
	/// Company and Manager from docProps/app.xml; the document's own parts are left as they are.
	/// </summary>
	public class OpenXmlScavenger : IScavenger
	{
		private const string m_sCorePart = "docProps/core.xml";
		private const string m_sAppPart = "docProps/app.xml";
		private static readonly string[] m_arrExtensions = { ".docx", ".xlsx", ".pptx" };
		private static readonly string[] m_arrAppProperties = { "Company", "Manager" };

		/// <summary>
		/// Takes a file with an Office Open XML extension that is a zip holding docProps/core.xml.
		/// </summary>
		public bool CanScrub(IAbstractSource source)
		{
			if (!m_arrExtensions.Contains(Path.GetExtension(source.FileName).ToLowerInvariant()) || !File.Exists(source.FileName))
				return false;
			try
			{
				using (ZipArchive zip = new ZipArchive(File.OpenRead(source.FileName), ZipArchiveMode.Read))
					return zip.GetEntry(m_sCorePart) != null;
			}
			catch (InvalidDataException)
			{
				return false;
			}
		}

		public bool Scrub(IAbstractSource source)
		{
			using (ZipArchive zip = new ZipArchive(File.Open(source.FileName, FileMode.Open, FileAccess.ReadWrite), ZipArchiveMode.Update))
			{
				RewritePart(zip.GetEntry(m_sCorePart), root => root.Elements().Remove());
				RewritePart(zip.GetEntry(m_sAppPart), root => root.Elements().Where(e => m_arrAppProperties.Contains(e.Name.LocalName)).Remove());
			}
			return true;
		}

		/// <summary>
		/// Loads the part's XML, lets the edit change its root and writes it back; a missing part is skipped.
		/// </summary>
		private static void RewritePart(ZipArchiveEntry entry, Action<XElement> edit)
		{
			if (entry == null)
				return;
			using (Stream stream = entry.Open())
			{
				XDocument doc = XDocument.Load(stream);
				edit(doc.Root);
				stream.SetLength(0);
				doc.Save(stream, SaveOptions.DisableFormatting);
			}
		}
	}
}
