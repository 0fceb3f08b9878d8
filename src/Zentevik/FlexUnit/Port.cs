/*
 * Abstract base for a named connection that sends Commands and raises an event when a command goes
 * out or comes in. Subclasses implement Open, IsOpen, Close and Send, and they call OnCommandSent
 * and OnCommandReceived. An optional translator can rewrite each incoming command before
 * subscribers see it. Each event has its own lock guarding its handler list.
 */
using System;

namespace Zentevik.FlexUnit
{
	public abstract class Port
	{
		/// <summary>
		/// Maps each received command to the command that subscribers receive; it runs on every
		/// incoming command.
		/// </summary>
		public delegate Command CommandTranslationDelegate(Command cmd);
		#region Event handling
		private readonly object m_commandReceivedEventLock = new object();
		private readonly object m_commandSentEventLock = new object();
		private CommandTranslationDelegate m_commandTranslator;
		#region Public Methods
		public event EventHandler<CommandEventArgs> CommandReceived
		{
			add
			{
				lock (m_commandReceivedEventLock)
				{
					m_commandReceived += value;
				}
			}
			remove
			{
				lock (m_commandReceivedEventLock)
				{
					m_commandReceived -= value;
				}
			}
		}

		public CommandTranslationDelegate CommandTranslator
		{
			get => m_commandTranslator; set => m_commandTranslator = value;
		}

		public event EventHandler<CommandEventArgs> CommandSent
		{
			add
			{
				lock (m_commandSentEventLock)
				{
					m_commandSent += value;
				}
			}
			remove
			{
				lock (m_commandSentEventLock)
				{
					m_commandSent -= value;
				}
			}
		}

		public string Name
		{
			get
			{
				return m_name;
			}
		}

		// abstract methods to be implemented by the actual driver
		public abstract void Open();

		public abstract bool IsOpen();

		public abstract void Close();

		public abstract void Send(Command command);
		#endregion

		#region Private Event memebers
		private EventHandler<CommandEventArgs> m_commandReceived;
		private EventHandler<CommandEventArgs> m_commandSent;
		#endregion
		#endregion

		private string m_name;

		public Port(string name)
		{
			m_name = name;
		}

		#region Protected Methods
		protected virtual void OnCommandReceived(Command command)
		{
			CommandEventArgs e;
			EventHandler<CommandEventArgs> commandReceived;
			// The translator runs before the event args are built, so handlers see only the
			// translated command.
			if (CommandTranslator != null)
			{
				command = CommandTranslator(command);
			}
			e = new CommandEventArgs(command);
			// The handler list is copied under the lock and invoked outside it, so a handler may
			// subscribe or unsubscribe without waiting on this lock.
			lock (m_commandReceivedEventLock)
			{
				commandReceived = m_commandReceived;
			}
			if (commandReceived != null)
			{
				commandReceived(this, e);
			}
		}

		protected virtual void OnCommandSent(Command command)
		{
			// Sent commands reach handlers untranslated.
			CommandEventArgs e = new CommandEventArgs(command);
			EventHandler<CommandEventArgs> commandSent;
			lock (m_commandSentEventLock)
			{
				commandSent = m_commandSent;
			}
			if (commandSent != null)
			{
				commandSent(this, e);
			}
		}
		#endregion
	}
}
