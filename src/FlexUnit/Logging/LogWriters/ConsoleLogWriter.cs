namespace FlexUnit.Logging.LogWriters
{
    /// <summary>
    /// Provides a writer for log output on standard output.
    /// </summary>
    public sealed class ConsoleLogWriter : ILogWriter
    {
        #region Constructors
        public ConsoleLogWriter()
        {
        }

        #endregion
        /// <summary>
        /// Write the provided message to standard output.
        /// </summary>
        /// <param name="message">Message to output.</param>
        public void Write(LogMessage message)
        {
            // Only date, time and text are written; level and id are left out.
            System.Console.WriteLine(string.Format("{0:yyyy-MM-dd}\t{0:HH:mm:ss.fff}\t{1}", 
                        message.Timestamp, message.Message));
        }

		#region Interface ILogWriter
		/// Closing the stdout console does not seem like a good idea...
		public void Close()
		{
		}
		#endregion
    }
}
