/*
 * Connects a port to a harness class loaded into a separate application domain.
 * AssemblyPortBuilder takes the assembly path and a class query parameter from the URI.
 * AssemblyHandler creates the domain, starts the harness with its DataReceived callback, and
 * forwards outgoing text to it. Incoming text is buffered until a carriage return and passed to
 * SerialPacket.Parse, and each parsed command reaches the port's CommandReceived event.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Remoting;
using System.Security.Policy;

namespace Zentevik.FlexUnit.Ports
{
	public class AssemblyPort : Port
	{
		private AssemblyHandler assemblyHandler;
		public AssemblyPort(string name, string assemblyName, string className) : base(name)
		{
			assemblyHandler = new AssemblyHandler(assemblyName, className, CommandReceivedFromAssembly);
		}

		public override void Open()
		{
		}

		/// <summary>
		/// Always true: the harness is started in the constructor, so Open has nothing to do.
		/// </summary>
		public override bool IsOpen()
		{
			return true;
		}

		public override void Close()
		{
			assemblyHandler.Close();
		}

		public override void Send(Command command)
		{
			// Sends the composed text first, then raises CommandSent.
			Send(SerialPacket.Compose(command, true));
			OnCommandSent(command);
		}

		public void Send(string data)
		{
			assemblyHandler.Send(data);
		}

		#region private methods
		private void CommandReceivedFromAssembly(Command cmd)
		{
			OnCommandReceived(cmd);
		}
		#endregion
	}

	/// <summary>
	/// Derives from MarshalByRefObject, so the DataReceived callback handed to the other domain
	/// calls back into this object.
	/// </summary>
	public class AssemblyHandler : MarshalByRefObject
	{
		#region private variables
		private AppDomain domain;
		private IAssemblyConnection connection;
		private CommandReceived receiveFunction;
		private string bufCommand = "";
		#endregion

		public AssemblyHandler(string assemblyName, string className, CommandReceived commandReceivedFunction)
		{
			receiveFunction = commandReceivedFunction;
			domain = AppDomain.CreateDomain("Testharness", null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				ObjectHandle oh = domain.CreateInstance(assemblyName, className);
				connection = (IAssemblyConnection) oh.Unwrap();
				connection.Start(DataReceived);
			}
			catch
			{
				// A harness that fails to load or start has its domain unloaded before the error
				// goes on.
				AppDomain.Unload(domain);
				throw;
			}
		}

		public void Close()
		{
			connection.Stop();
			connection = null;
			// The harness is stopped before its domain is unloaded.
			AppDomain.Unload(domain);
			domain = null;
		}

		public void Send(string data)
		{
			connection.Send(data);
		}

		public void DataReceived(string s)
		{
			if (s.Length > 0)
			{
				bufCommand += s;
				
				int pos;
				// Handles every complete line in the buffer; text after the last carriage return
				// waits for the next call. For "xx[AB]\r[C", pos is 6, command is "xx[AB]\r" and
				// "[C" stays buffered.
				while ((pos = bufCommand.IndexOf('\r')) != -1)
				{
					// extract the first command
					string command = bufCommand.Substring(0, pos+1);
					bufCommand = bufCommand.Substring(pos+1);

					// check if it is a complete command
					int startIndex = command.LastIndexOf('[');
					if (startIndex != -1)
					{
						int endIndex = command.IndexOf(']', startIndex);
						// Accepts the line only when the ']' after the last '[' sits just before
						// the carriage return. In the example, endIndex 5 equals 7 - 2, so
						// "[AB]\r" goes to Parse.
						if (endIndex == (command.Length - 2))
						{
							Command response = SerialPacket.Parse(command.Substring(startIndex, pos - startIndex + 1));
							if (response != null)
							{
								receiveFunction(response);
							}
						}
					}
				}
			}
		}

		public delegate void CommandReceived(Command cmd);
	}

	public class AssemblyPortBuilder : PortBuilder
	{
		
		public override Port CreatePort(Uri uri, string name)
		{
			Dictionary<string, string> properties = ParseQuery(uri);
			// A missing class parameter makes the dictionary indexer throw KeyNotFoundException.
			return new AssemblyPort(name, uri.AbsolutePath, properties["class"]);
		}
		
		private static Dictionary<string, string> ParseQuery(Uri uri)
		{
			Dictionary<string, string> properties = new Dictionary<string, string>();
			if(uri.Query != "")
			{
				// Skips the leading '?'. A repeated key keeps its last value, and a key without
				// '=' maps to an empty string.
				string[] parameters = uri.Query.Substring(1).Split('&');

				foreach (string s in parameters)
				{
					if (s.Contains("="))
					{
						string[] kvp = s.Split('=');
						properties[kvp[0]] = kvp[1];
					}
					else
					{
						properties[s] = "";
					}
				}
			}
			return properties;
		}
	}
}
