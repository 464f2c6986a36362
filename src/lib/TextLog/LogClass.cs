using System;
using System.IO;

namespace IXVEVO.Libraries.TextLog
{
    /// <summary>
    /// Text log file: one line per message with date and time, level and message
    /// </summary>
    public class LogClass
    {
        private string m_strLogFilename = "";
        private StreamWriter m_swLog = null;
        private readonly object m_objLock = new object();

        /// <summary>
        /// Constructor, starts a new empty log file
        /// </summary>
        /// <param name="strLogFilename">log file path</param>
        public LogClass(string strLogFilename)
        {
            m_strLogFilename = strLogFilename;
            m_swLog = new StreamWriter(m_strLogFilename, false);
        }

        /// <summary>
        /// LogFilename property
        /// </summary>
        public string LogFilename
        {
            get { return m_strLogFilename; }
        }

        /// <summary>Logs the entry into a routine</summary>
        public void LogRoutineIn(string strMessage) { WriteLine("ROUTINEIN", strMessage); }
        /// <summary>Logs the exit from a routine</summary>
        public void LogRoutineOut(string strMessage) { WriteLine("ROUTINEOUT", strMessage); }
        /// <summary>Logs a status message</summary>
        public void LogStatus(string strMessage) { WriteLine("STATUS", strMessage); }
        /// <summary>Logs a warning</summary>
        public void LogWarning(string strMessage) { WriteLine("WARNING", strMessage); }
        /// <summary>Logs an error</summary>
        public void LogError(string strMessage) { WriteLine("ERROR", strMessage); }
        /// <summary>Logs an exception</summary>
        public void LogException(string strMessage) { WriteLine("EXCEPTION", strMessage); }

        /// <summary>
        /// Flushes and closes the log file; a later write reopens it for appending
        /// </summary>
        public void LogClose()
        {
            lock (m_objLock)
            {
                if (m_swLog != null)
                {
                    m_swLog.Close();
                    m_swLog = null;
                }
            }
        }

        /// <summary>
        /// Writes one line to the log file
        /// </summary>
        /// <param name="strLevel">level word</param>
        /// <param name="strMessage">message</param>
        private void WriteLine(string strLevel, string strMessage)
        {
            lock (m_objLock)
            {
                if (m_swLog == null)
                {
                    m_swLog = new StreamWriter(m_strLogFilename, true);
                }
                m_swLog.WriteLine(string.Format("{0:s} {1:s} {2:s}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), strLevel, strMessage));
                m_swLog.Flush();
            }
        }
    }
}
