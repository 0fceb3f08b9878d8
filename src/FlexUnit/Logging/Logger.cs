using System;
using System.Collections.Generic;
using System.Timers;
using System.Threading;

namespace FlexUnit.Logging
{
	/// <summary>
	/// A logger is responsible for managing a queue of log messages and a list of log writers.
	/// 
	/// Log messages are queued as soon as they are created. The queue
	/// is managed by a separate thread which goes through the following processing loop.
	/// 
	/// <code>
	///     while logging continues or a message was just handled
	///     {
	///         wait for a message in the logger's queue
	///         take first message from logger queue
	///         distribute message to each of the log writers
	///     }
	/// </code>
	/// 
	/// Log messages are identified by a unique, growing sequence number and a timestamp.
	/// 
	/// @see Logger#LogLevel
	/// @see Logger#Log
	/// </summary>
	public class Logger : IDisposable
    {
        #region Synchronization Variables and Methods
		private Thread m_writeThread;
        private Queue<LogMessage> m_queue = new Queue<LogMessage>();
        private bool m_continueLogging = true;
        private bool m_disposed = false;
        private LinkedList<ILogWriter> m_writers = new LinkedList<ILogWriter>();
        private int m_sequenceNumber;

		/// Level of the standard log, also provides a filter for all other logs.
        private LogLevel m_logLevel = LogLevel.All;
        public LogLevel LogLevel 
        { 
			get { return m_logLevel; }
        	set
        	{
        		m_logLevel = value;
        	}
        }
        #endregion
        
        /// <summary>
        /// Starts the logging thread.
        /// </summary>
        public Logger()
        {
            // The thread starts at construction; without Dispose it keeps waiting and is not a
            // background thread.
            m_writeThread = new Thread(ProcessMessageQueue);
            m_writeThread.Name = "FlexUnit_LoggerThread";
            m_writeThread.Start();
        }

		#region Interface IDisposable
		public void Close()
		{
			Dispose();
		}
		
        /// <summary>
        /// Dispose the object; terminates the background thread and
        /// closes the writers.
        /// </summary>
        public void Dispose()
        {
            if (!m_disposed)
            {
                // The flag is set and the thread pulsed under the same lock, so a waiting thread
                // cannot miss the stop signal.
                lock (m_queue)
                {
                    m_continueLogging = false;
                    Monitor.Pulse(m_queue);
                }

                // Join waits until queued messages are written, so none are lost before the
                // writers close.
                m_writeThread.Join();
                m_writeThread = null;

                // Writers are closed only after the thread ends, so none is written to after
                // closing.
                CloseWriters();

                m_disposed = true;
            }

            GC.SuppressFinalize(this);
        }
		#endregion

		/// <summary>
		/// Queues a message at the given level for the log writers, provided the
		/// level passes the logger's filter level.
		/// 
		/// @param logLevel Level of the message being logged
		/// @param message Message to be written to the log
		/// @see Logger#LogLevel
		/// </summary>
		public void Log(LogLevel logLevel, string message)
		{
			// None and All are filter settings only; passing them as a message level throws
			// ArgumentException.
			if (logLevel == LogLevel.None || logLevel == LogLevel.All)
				throw new ArgumentException("The level " + logLevel + 
					" may not be assigned to a message, but may only be used as a filter setting.");

			// Higher values are more verbose; messages above the filter are dropped before they
			// get an id.
			if (logLevel > m_logLevel)
				return;

			DateTime queueTime = DateTime.Now;

			lock (m_queue)
			{
				// Id and queue order are set under one lock, so the ids in the queue are always in
				// order.
				LogMessage msg = new LogMessage(m_sequenceNumber, queueTime, logLevel, message);
				m_sequenceNumber++;

				m_queue.Enqueue(msg);
				Monitor.Pulse(m_queue);
			}
		}

        #region Other methods for writing log messages
		/// <summary>
		/// Writes an error message to the log.
		/// @param message The message to be written to the log.
		/// </summary>
		public void Error(string message)
		{
			Log(LogLevel.Error, message);
		}

		/// <summary>
		/// Writes a warning message to the log.
		/// @param message The message to be written to the log.
		/// </summary>
		public void Warning(string message)
		{
			Log(LogLevel.Warning, message);
		}

		/// <summary>
		/// Writes an informational message to the log.
		/// @param message The message to be written to the log.
		/// </summary>
		public void Info(string message)
		{
			Log(LogLevel.Info, message);
		}

		public void Log(string message)
		{
			Log(LogLevel.Info, message);
		}

		/// <summary>
		/// Writes a debug message to the log.
		/// Debug messages are typically only used when debugging a test - and should
		/// not be used during the normal course of events.
		///
		/// @param message The message to be written to the log.
		/// </summary>
		public void Debug(string message)
		{
			Log(LogLevel.Debug, message);
		}
        #endregion

        #region Misc Methods
        /// <summary>
        /// Adds a log writer to the collection of log writers.
        /// </summary>
        /// <param name="writer">Log writer to be added.</param>
        public void AddWriter(ILogWriter writer)
        {
            lock (m_writers)
            {
                m_writers.AddLast(writer);
            }
        }

        /// <summary>
        /// Removes a log writer from the collection of log writers.
        /// </summary>
        /// <param name="writer">Log writer to be removed.</param>
        public void RemoveWriter(ILogWriter writer)
        {
            lock (m_writers)
            {
                m_writers.Remove(writer);
            }
        }

        /// <summary>
        /// Closes all the log writers.
        /// </summary>
        private void CloseWriters()
        {
            List<ILogWriter> writers;

            lock (m_writers)
            {
                // Writers are copied and the list cleared under the lock; Close runs outside it so
                // a slow writer does not block AddWriter.
                writers = new List<ILogWriter>(m_writers);
                m_writers.Clear();
            }

            foreach (ILogWriter writer in writers)
            {
                writer.Close();
            }
        }

        /// <summary>
        /// Message writing method executed by a separate thread.
        /// </summary>
        private void ProcessMessageQueue()
        {
            LogMessage logMessage = null;

            // The body runs at least once, and after a stop it repeats while messages remain, so
            // the queue is drained before the thread ends even if the stop came first.
            do
            {
                logMessage = null;

                lock (m_queue)
                {
                    // After a stop it never waits, so a drained queue ends the loop.
                    if (m_continueLogging && m_queue.Count == 0)
                    {
                        Monitor.Wait(m_queue);
                    }

                    if (m_queue.Count > 0)
                    {
                        logMessage = m_queue.Dequeue();
                    }
                }

                if (logMessage != null)
				{
					List<ILogWriter> writers;
					lock (m_writers) 
					{
						// A copy is used so writers can be added or removed while a message is
						// being written.
						writers = new List<ILogWriter>(m_writers);
					}

					foreach (ILogWriter writer in writers)
					{
						writer.Write(logMessage);
					}
				}
			}
			while (m_continueLogging || logMessage != null);
		}
		#endregion
	}
};
