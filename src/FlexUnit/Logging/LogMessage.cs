using System;

namespace FlexUnit.Logging
{
	/// <summary>
	/// A message which is logged using the standard logging facility.
	/// The <code>Logger</code> acts as a factory for instances of this class,
	/// and will attach sequence numbers and timestamps to messages.
	/// @see #Logger
	/// </summary>
	public class LogMessage : EventArgs
	{
        #region Fields
		/// Id of the message - unique and growing monotonically.
		private int m_id;
		/// Timestamp of the message - normally the time at which the message was logged.
		private DateTime m_timestamp;
		/// Level at which the message was actually logged.
		private LogLevel m_level;
		/// The message.
		private string m_message;
        #endregion

        #region Constructors
		/// <summary>
		/// Only the logger creates messages, so ids follow its sequence counter.
		/// </summary>
		internal LogMessage(int id, DateTime timestamp, LogLevel level, string message) 
		{
			m_id = id;
			m_timestamp = timestamp;
			m_level = level;
			m_message = message;
		}
        #endregion

        #region Public Methods
		/// <summary>
		/// Assigned under the queue lock, so the ids increase by one in queue order, starting at 0.
		/// </summary>
		public int Id { get { return m_id; } }
		/// <summary>
		/// The time the message was queued, not the time it was written.
		/// </summary>
		public DateTime Timestamp { get { return m_timestamp; } }
		public LogLevel Level { get { return m_level; } }
		public string Message { get { return m_message; } }
        #endregion
    }
};
