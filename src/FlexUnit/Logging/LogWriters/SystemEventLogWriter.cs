using System.Diagnostics;

namespace FlexUnit.Logging.LogWriters
{
    /// <summary>
    /// Provides a writer for log output to the system application event log.
    /// </summary>
    class SystemEventLogWriter : ILogWriter
    {
        /// <summary>
        /// Initialize writer to use system application event log.
        /// </summary>
        public SystemEventLogWriter()
        {
        }

        /// <summary>
        /// Write a log message to the eventlog.
        /// </summary>
        /// <param name="msg">Message to be written to the event log.</param>
        public void Write(LogMessage msg)
        {
            // Every entry uses the one event source "FlexUnit"; the message id is in the entry text.
            EventLog eventLog = new EventLog("Application", ".", "FlexUnit");
            eventLog.WriteEntry(msg.Id + " - " + msg.Message);
            eventLog.Close();
        }

		#region Interface ILogWriter
		public void Close()
		{
		}
		#endregion
    }
}
