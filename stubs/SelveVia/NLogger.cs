// Stand-in for the maker's MetaScope library logger: writes through NLog, configured by NLog.config
// beside the program.
using NLog;

namespace SelveVia.MetaScope.Library
{
	/// <summary>
	/// The program's one logger.
	/// </summary>
	public class NLogger
	{
		private static readonly NLogger m_gInstance = new NLogger();
		private readonly Logger m_logger = LogManager.GetLogger("QuickFix");

		private NLogger()
		{
		}

		public static NLogger Instance
		{
			get { return m_gInstance; }
		}

		public void WriteInfoMessage(string message)
		{
			m_logger.Info(message);
		}

		public void WriteErrorMessage(string message)
		{
			m_logger.Error(message);
		}
	}
}
