using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Reflection;
using SelveVia.MetaScope.Library;
using SelveVia.QuickFix.Etc;
using SelveVia.ScavAPI.Plugins;

namespace SelveVia.FileMind.MetaLibs.PluginHandling
{
	/// <summary>
	/// Hands a file to the scavenger plug-ins found in the Scavenger folder beside the program.
	/// </summary>
	public class ScavengerDispatcher
	{
		#region Fields

		private static readonly ScavengerDispatcher m_gInstance = new ScavengerDispatcher();
		private readonly object m_syncRoot = new object();
		private ReadOnlyCollection<IScavenger> m_colPlugins = null;

		#endregion

		#region Construction

		private ScavengerDispatcher()
		{
		}

		#endregion

		#region Properties

		public static ScavengerDispatcher Instance
		{
			get { return m_gInstance; }
		}

		/// <summary>
		/// Loaded on first read: every public class implementing IScavenger in the assemblies of the
		/// Scavenger folder beside QuickFix's assembly. Each assembly is loaded by its path, since
		/// Mono ignores AppendPrivatePath. A missing folder throws FileNotFoundException, which
		/// MetadataThread logs.
		/// </summary>
		public ReadOnlyCollection<IScavenger> ScavengerPlugins
		{
			get
			{
				lock (m_syncRoot)
				{
					if (m_colPlugins != null)
						return m_colPlugins;

					// CodeBase, not Location: a shadow-copying host (a test runner) moves the assembly
					// away from the Scavenger folder.
					string sProgramDir = Path.GetDirectoryName(new Uri(typeof(ScavengerDispatcher).Assembly.CodeBase).LocalPath);
					string sScavDir = Path.Combine(sProgramDir, "Scavenger");
					if (!Directory.Exists(sScavDir))
						throw new FileNotFoundException("Scavenger plug-in folder not found", sScavDir);

					List<IScavenger> plugins = new List<IScavenger>();
					foreach (string sAssembly in Directory.GetFiles(sScavDir, "*.dll"))
					{
						foreach (Type type in Assembly.LoadFrom(sAssembly).GetExportedTypes())
						{
							if (type.IsClass && !type.IsAbstract && typeof(IScavenger).IsAssignableFrom(type))
							{
								plugins.Add((IScavenger)Activator.CreateInstance(type));
								NLogger.Instance.WriteInfoMessage(String.Format("Scavenger plug-in <{0}> loaded from <{1}>", type.FullName, sAssembly));
							}
						}
					}
					m_colPlugins = plugins.AsReadOnly();
					return m_colPlugins;
				}
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// The first plug-in that takes the file scrubs it and its answer is returned; false when no
		/// plug-in takes it or the plug-in fails, so the worker thread goes on with the next file.
		/// </summary>
		public bool ScrubMetadata(IFileSource source)
		{
			foreach (IScavenger plugin in ScavengerPlugins)
			{
				try
				{
					if (!plugin.CanScrub(source))
						continue;

					bool bScrubbed = plugin.Scrub(source);
					NLogger.Instance.WriteInfoMessage(String.Format("<{0}> scrubbed by {1}: {2}", source.FileName, plugin.GetType().Name, bScrubbed));
					return bScrubbed;
				}
				catch (Exception e)
				{
					NLogger.Instance.WriteErrorMessage(String.Format("{0} failed on <{1}>: {2}", plugin.GetType().Name, source.FileName, e.Message));
					return false;
				}
			}

			NLogger.Instance.WriteInfoMessage(String.Format("No scavenger plug-in takes <{0}>", source.FileName));
			return false;
		}

		#endregion
	}
}
