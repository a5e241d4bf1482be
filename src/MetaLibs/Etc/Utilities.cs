/*
 * Static helpers locate files, expand three folder placeholders, make a numbered backup copy of a
 * file, read the entry assembly's version and map the OS version to an enum. FilePathResolve
 * chains PathSubstitutionResolve and SearchPathForFile. SaveOriginalFile is what the scrub job
 * calls before changing a file.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SelveVia.FileMind.MetaLibs.Etc
{
    public class Utilities
    {
        [DllImport("kernel32.dll", EntryPoint = "SearchPath", CharSet = CharSet.Auto, SetLastError = true)]
        static extern UInt32 SearchPath(string lpPath, string lpFileName, string lpExtension
            , Int32 nBufferLength, [MarshalAs(UnmanagedType.LPTStr)] System.Text.StringBuilder lpBuffer
            , out IntPtr lpFilePart);

        /// <summary>
        /// Tries the Windows SearchPath order first, passing a null search path. It then falls back
        /// to the directory of the assembly that called this method.
        /// </summary>
        public static bool SearchPathForFile(string FileName, out string FoundFilePath)
        {
            // Results longer than the buffer make SearchPath return the required size instead of
            // the length, so a path counts as found only when it fits the buffer.
            System.Text.StringBuilder buffer = new System.Text.StringBuilder(260); // 260 = Max char path
            IntPtr filePart;
           	UInt32 nLength = SearchPath(null, FileName, null, buffer.Capacity, buffer, out filePart);
           	bool bWin32Result = (0 != nLength && nLength < buffer.Capacity);

            // Filled from the buffer even when the search failed.
            FoundFilePath = buffer.ToString();
			// search in viewer directory
			if (bWin32Result == false)
			{
				string sViewerDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetCallingAssembly().Location);
				string sFileName = String.Format("{0}\\{1}", sViewerDir, FileName);
				if (File.Exists(sFileName))
				{
					FoundFilePath = sFileName;
					bWin32Result = true;
				}
			}

      		return bWin32Result;
        }

		/// <summary>
		/// Splits on ';' into at most 50 pieces, and the 50th keeps the rest unsplit. Example:
		/// "a;b;c" yields "a", "b", "c". Enumeration is deferred, so a null input throws only on
		/// the first MoveNext.
		/// </summary>
		public static System.Collections.IEnumerable SplittedMultiline(string multiLine)
		{
			foreach (string s in multiLine.Split(new char[] { ';' }, 50))
				yield return s;

		}


		/// <summary>
		/// Rooted paths are only checked for existence, with no expansion or search, and leave
		/// resolvedFilePath empty when missing. Relative ones are expanded, then searched, and a
		/// miss is logged.
		/// </summary>
		public static bool FilePathResolve(string incomingFilePath, out string resolvedFilePath)
		{
			resolvedFilePath = String.Empty;
			string fileName = incomingFilePath;
			if (Path.IsPathRooted(fileName))
			{
				if (File.Exists(fileName))
				{
					resolvedFilePath = fileName;
					return true;
				}
				return false;
			}

			fileName = PathSubstitutionResolve(fileName);
			bool bSearch = SearchPathForFile(fileName, out resolvedFilePath);

			if (!bSearch)
			{
				SelveVia.MetaScope.Library.NLogger.Instance.
					WriteErrorMessage(String.Format("Failed to find file <{0}> o file not exist. Resolved file name: <{1}>",
						incomingFilePath, fileName));
			}

			return bSearch;
		}

		/// <summary>
		/// Each placeholder is matched case-insensitively and only its first occurrence is
		/// replaced. Example: "%appdata%\X\a.ini" becomes the ApplicationData folder followed by
		/// "\X\a.ini".
		/// </summary>
		public static string PathSubstitutionResolve(string sIncoming)
		{
			int iIndex = sIncoming.IndexOf("%ALLUSERSPROFILE%", StringComparison.InvariantCultureIgnoreCase);
			if(iIndex != -1)
			{
				string sProfilesDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				sIncoming = sIncoming.Remove(iIndex, "%ALLUSERSPROFILE%".Length).Insert(iIndex, sProfilesDir);
			}

			iIndex = sIncoming.IndexOf("%APPDATA%", StringComparison.InvariantCultureIgnoreCase);
			if(iIndex != -1)
			{
				string sProfilesDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
				sIncoming = sIncoming.Remove(iIndex, "%APPDATA%".Length).Insert(iIndex, sProfilesDir);
			}

			iIndex = sIncoming.IndexOf("%PROGRAMFILES%", StringComparison.InvariantCultureIgnoreCase);
			if(iIndex != -1)
			{
				string sProgramDir = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
				sIncoming = sIncoming.Remove(iIndex, "%PROGRAMFILES%".Length).Insert(iIndex, sProgramDir);
			}

			return sIncoming;
		}

        /// <summary>
        /// Adds the "Scavenger" subfolder to the domain's private probing path and always returns
        /// true.
        /// </summary>
        public static bool LoadCoreScavAPIAssemblies()
        {
            string sScavDirName = "Scavenger";
            AppDomain.CurrentDomain.AppendPrivatePath(sScavDirName);
            return true;
        }

    	public static void SaveOriginalFile(string fileName)
    	{
			if (File.Exists(fileName) == false)
				return;

			// Here we are trying to find the nesessary name of generating copy of original file content
			// example: file name "somedir\file.docx"
			// First candidate for copy name "somedir\file (original).docx"
			// if exist "somedir\file (original)1.docx"
			// "somedir\file (original)2.docx" and so on.
			string copyName;
			string copyNamePostfix = string.Empty;
			for (;;)
			{
				string fileNameClear = System.IO.Path.GetFileNameWithoutExtension(fileName);
				string copyFileNameShort = string.Format("{0} (original){1}{2}", fileNameClear, copyNamePostfix, System.IO.Path.GetExtension(fileName));
				string copyFileNamePath = string.Format(@"{0}\{1}", System.IO.Path.GetDirectoryName(fileName), copyFileNameShort);

				copyName = copyFileNamePath;

				if (File.Exists(copyFileNamePath) == false)
				{
					break;
				}

				// Example: if "file (original).docx" exists, the postfix goes from "" to "0" and
				// is then incremented to "1". The next try is "(original)1", then "2", so
				// "(original)0" is never used.
				if (string.IsNullOrEmpty(copyNamePostfix))
				{
					copyNamePostfix = "0";
				}

				copyNamePostfix = (int.Parse(copyNamePostfix) + 1).ToString();
			}

			// No overwrite flag is passed; the name was found free just before the copy.
			File.Copy(fileName, copyName);
    	}

		/// <summary>
		/// Returns the build part of the entry assembly's file version. It returns "Unknown" if
		/// reading it throws, for instance when there is no entry assembly.
		/// </summary>
		public static string GetBuildNumber()
		{
			// Entry assembly file version info
			System.Diagnostics.FileVersionInfo vInfo;
			string buildNumber;

			try
			{
				vInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
				buildNumber = vInfo.FileBuildPart.ToString();
			}
			catch (Exception)
			{
				buildNumber = "Unknown";
			}

			return buildNumber;
		}

		public static string GetVersionNumber()
		{
			// Entry assembly file version info
			System.Diagnostics.FileVersionInfo vInfo;
			string versionNumber;

			try
			{
				vInfo = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location);
				versionNumber = vInfo.FileMajorPart + "." + vInfo.FileMinorPart;
			}
			catch (Exception)
			{
				versionNumber = "Unknown";
			}

			return versionNumber;
		}

		/// <summary>
		/// Major 6 with minor 1 gives Win7, and any other 6.x gives Vista. Every other major
		/// version, higher ones included, maps to Xp.
		/// </summary>
		public static OperatingSystems GetOperatingSystem()
		{
			OperatingSystem os = Environment.OSVersion;

			if (os.Version.Major == 6)
			{
				if (os.Version.Minor == 1)
					return OperatingSystems.Win7;

				return OperatingSystems.Vista;
			}

			return OperatingSystems.Xp;
		}
    }
}
