using System;
using System.IO;

namespace FlexUnit.Logging.LogWriters
{
    /// <summary>
    /// Provides a writer for log output to file.
    /// </summary>
    public sealed class FileLogWriter : ILogWriter, IDisposable
    {
        private StreamWriter m_stream;
    	private object m_streamLock = new object();
        private string m_path;

        /// <summary>
        /// The path of the log file; it differs from the requested value as a
        /// timestamp and, if needed, a serial are appended to the name.
        /// </summary>
        public string FileName
        {
            get { return m_path; }
        }

        /// <summary>
        /// Initialize writer with default path and name.
        /// </summary>
        public FileLogWriter() : this(@"flexlog.txt")
        {
        }

        /// <summary>
        /// Initialize writer with a special path and name.
        /// </summary>
        /// <param name="path">Path name (may be relative). A timestamp is appended to the
        /// name, and a serial as well if such a file already exists.</param>
        public FileLogWriter(string path)
        {
            m_path = UniqueFileName(path);
            // CreateText makes a new file; UniqueFileName keeps it from overwriting an existing
            // log.
            m_stream = File.CreateText(m_path);
            // AutoFlush writes each line at once, so the log stays current if the process stops.
            m_stream.AutoFlush = true;
        }

        /// <summary>
        /// Write a log message to the log file.
        /// </summary>
        /// <param name="logMessage">Message to be written to file.</param>
        public void Write(LogMessage logMessage)
        {
        	lock (m_streamLock)
        	{
        		// After Dispose, writes are ignored instead of throwing.
        		if (m_stream != null)
        		{
        			m_stream.WriteLine("{0:yyyy-MM-dd}\t{0:HH:mm:ss.fff}\t{1}", 
                     logMessage.Timestamp, logMessage.Message);
        		}
        	}
        }

		#region Interface ILogWriter
		public void Close()
		{
			Dispose();
		}
		#endregion

        #region Interface IDisposable
        /// <summary>
        /// Dispose object by closing the log file.
        /// </summary>
        public void Dispose()
        {
        	// The same lock as Write, so a close cannot happen in the middle of a line.
        	lock (m_streamLock)
        	{
				if (m_stream != null)
				{
					m_stream.Close();
					m_stream = null;
				}
        	}
            GC.SuppressFinalize(this);
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Makes the passed in path unique
        /// </summary>
        private string UniqueFileName(string path)
        {
            string directory = Path.GetDirectoryName(path) ?? "";
            string extCore = Path.Combine(directory, Path.GetFileNameWithoutExtension(path) + "_" + DateTime.Now.ToString("yyyyMMdd-HHmmss"));
            string extension = Path.GetExtension(path);
            
            string unique = extCore + extension;
            int freeserial = 0;
            // Serials start at 1, e.g. flexlog_20240101-023000_1.txt.
            while (File.Exists(unique))
            {
                ++freeserial;
                unique = extCore + '_' + freeserial + extension;
            }
            return unique;
       }
        #endregion
    }
}
