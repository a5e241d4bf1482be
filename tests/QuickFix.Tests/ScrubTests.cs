/*
 * Runs scrub jobs through the shared MetadataThread and checks the files on disk afterwards. A
 * built .docx must lose its core properties and its Company and Manager entries but keep its body
 * text. A saved original must match the bytes from before the scrub, and a text file must be
 * declined and left as it was. Scrub queues a job whose callback sets an event, then pumps
 * messages while waiting, so each call blocks until the worker answers or 30 seconds pass.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Windows.Forms;
using SelveVia.FileMind.MetaLibs.Concurrency;
using SelveVia.QuickFix.Properties;
using Xunit;

namespace QuickFix.Tests
{
	/// <summary>
	/// Scrubbing through the real worker: MetadataThread, ScavengerDispatcher and the plug-in
	/// loaded from Scavenger/ beside the assemblies.
	/// </summary>
	public class ScrubTests : IDisposable
	{
		/// <summary>
		/// The field is static, so the worker is started and its init job is queued once, not once
		/// for each test instance.
		/// </summary>
		private static readonly MetadataThread m_worker = StartWorker();
		private readonly string m_sDir = Path.Combine(Path.GetTempPath(), "ScrubTests" + Guid.NewGuid().ToString("N"));

		private static MetadataThread StartWorker()
		{
			// No interruption check is assigned: the worker runs without one.
			MetadataThread worker = MetadataThread.Instance;
			// This loads the scavenger plug-ins. It has no result object or callback, and it is
			// queued ahead of any scrub job a test adds.
			worker.Enqueue(null, EUnitOfWorkType.ScavInitialization, null);
			return worker;
		}

		public void Dispose()
		{
			if (Directory.Exists(m_sDir))
				Directory.Delete(m_sDir, true);
		}

		private bool Scrub(string path)
		{
			// The worker's callback writes this value, and it is read only after done is set.
			bool bResult = false;
			ManualResetEvent done = new ManualResetEvent(false);
			// The callback's m_data holds the scrub's bool result.
			m_worker.Enqueue(new AsyncMetadataResult(0, path), EUnitOfWorkType.MetadataScrub,
				res => { bResult = (bool)res.m_data; done.Set(); });
			// A main window shown by another test makes the worker post to this thread's message
			// queue, so messages are pumped while waiting.
			DateTime deadline = DateTime.Now.AddSeconds(30);
			// The wait polls in 50 ms slices and stops once the event is set or the 30-second
			// deadline passes.
			while (!done.WaitOne(50) && DateTime.Now < deadline)
				Application.DoEvents();
			// WaitOne(0) checks the event without blocking, so a timeout fails here with a message
			// instead of returning false.
			Assert.True(done.WaitOne(0), "the worker did not answer");
			return bResult;
		}

		private string MakeDocx()
		{
			Directory.CreateDirectory(m_sDir);
			string path = Path.Combine(m_sDir, "letter.docx");
			// Builds a minimal package: content types, a body with known text, core properties
			// with personal fields, and app properties holding Application, Company and Manager.
			using (ZipArchive zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
			{
				AddPart(zip, "[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"xml\" ContentType=\"application/xml\"/></Types>");
				AddPart(zip, "word/document.xml", "<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body><w:p><w:r><w:t>Quarterly figures</w:t></w:r></w:p></w:body></w:document>");
				AddPart(zip, "docProps/core.xml", "<cp:coreProperties xmlns:cp=\"http://schemas.openxmlformats.org/package/2006/metadata/core-properties\" xmlns:dc=\"http://purl.org/dc/elements/1.1/\"><dc:creator>Jane Author</dc:creator><cp:lastModifiedBy>Jane Author</cp:lastModifiedBy><dc:title>Secret plan</dc:title></cp:coreProperties>");
				AddPart(zip, "docProps/app.xml", "<Properties xmlns=\"http://schemas.openxmlformats.org/officeDocument/2006/extended-properties\"><Application>Word</Application><Company>Acme Corp</Company><Manager>Joe Boss</Manager></Properties>");
			}
			return path;
		}

		private static void AddPart(ZipArchive zip, string name, string xml)
		{
			// In Create mode an entry must be closed before the next one is made, and disposing
			// the writer closes it.
			using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
				writer.Write(xml);
		}

		private static string ReadPart(string path, string name)
		{
			// GetEntry returns null for a missing part, so reading a part that the scrub removed
			// would throw here.
			using (ZipArchive zip = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read))
			using (StreamReader reader = new StreamReader(zip.GetEntry(name).Open()))
				return reader.ReadToEnd();
		}

		[Fact]
		public void DocxLosesItsPropertiesAndKeepsItsText()
		{
			string path = MakeDocx();

			Assert.True(Scrub(path));

			string core = ReadPart(path, "docProps/core.xml"), app = ReadPart(path, "docProps/app.xml");
			Assert.DoesNotContain("Jane Author", core);
			Assert.DoesNotContain("Secret plan", core);
			Assert.DoesNotContain("Acme Corp", app);
			Assert.DoesNotContain("Joe Boss", app);
			// Application survives, so only Company and Manager are taken out of app.xml.
			Assert.Contains("Word", app);
			// The body part is not touched.
			Assert.Contains("Quarterly figures", ReadPart(path, "word/document.xml"));
		}

		[Fact]
		public void SaveOriginalFileKeepsTheUntouchedCopy()
		{
			string path = MakeDocx();
			// These are the bytes from before any scrub, kept for comparison with the saved copy.
			byte[] original = File.ReadAllBytes(path);
			// The copy name of this one is past the file system's limit, so its job throws, and the
			// worker goes on with the next.
			string sLongName = Path.Combine(m_sDir, new string('a', 245) + ".docx");
			File.Copy(path, sLongName);
			// The setting is shared across the process, so the finally block turns it back off
			// before other tests run.
			Settings.Default.SaveOriginalFile = true;
			try
			{
				// This job has no callback. Its failure shows only in that the next job,
				// Scrub(path), still gets an answer.
				m_worker.Enqueue(new AsyncMetadataResult(0, sLongName), EUnitOfWorkType.MetadataScrub, null);
				Assert.True(Scrub(path));
			}
			finally
			{
				Settings.Default.SaveOriginalFile = false;
			}

			// The original is kept beside the file, with " (original)" added before the extension.
			Assert.Equal(original, File.ReadAllBytes(Path.Combine(m_sDir, "letter (original).docx")));
			Assert.DoesNotContain("Jane Author", ReadPart(path, "docProps/core.xml"));
		}

		[Fact]
		public void TextFileIsNotTakenAndStaysUnchanged()
		{
			Directory.CreateDirectory(m_sDir);
			string path = Path.Combine(m_sDir, "notes.txt");
			// The shown scavenger takes only .docx, .xlsx and .pptx, so this file is declined
			// whatever its text says.
			File.WriteAllText(path, "Author: Jane Author");

			Assert.False(Scrub(path));

			Assert.Equal("Author: Jane Author", File.ReadAllText(path));
		}
	}
}
