/*
 * Wraps a full file path as an IFileSource for the scrub call. Each property derives its value
 * from the stored path on every read, and Dispose has nothing to release.
 */
using System.IO;
using SelveVia.ScavAPI.Common;
using SelveVia.FileMind.MetaLibs.Etc;

namespace SelveVia.QuickFix.Etc
{
    public class MetadataSource : IFileSource
    {
        public MetadataSource(string FileFullName)
        {
            m_sFileFullName = FileFullName;
        }
    
    	private readonly string m_sFileFullName;
        /// <summary>
        /// Returns the last path segment as stored, with its extension; no short-name conversion is
        /// done.
        /// </summary>
        public string FileName83
        {
            get
            {
                return Path.GetFileName(m_sFileFullName);
            }
        }
        public string Location
        {
            get
            {
                return Path.GetDirectoryName(m_sFileFullName);
            }
        }

        public string FileName
        {
            get
            {
                return m_sFileFullName;
            }
        }

        public bool IsExists
        {
            // Checked on each read, so it reflects the disk at that moment.
            get { return File.Exists(m_sFileFullName);  }
        }

    	public void Dispose()
    	{
    	}

    }
}
