using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Zentevik.FlexUnit 
{
  /// <summary>
  /// Command history is comprised of any commands that are etched into memory. These will be commands each with its associated 
  /// port. The command history can also be instantiated to receive logging messages to output when starting or stopping the 
  /// history recording.
  /// </summary>
  public class CommandHistory
  {
    //
    // Private data
    //

    // Private object providing exclusive access for receivedCommands
    private object receivedCommandsLock = new object();

    /// <summary>
    /// Private collection of receive commands that the command history contains
    /// </summary>
    private List<ReceivedCommand> receivedCommands = new List<ReceivedCommand>();

    /// <summary>
    /// Private count of Clear calls, so a waiting thread knows to scan the history from the start
    /// </summary>
    private int clearCount = 0;

    /// <summary>
    /// Private member indicating whether the command history is recording commands from all ports
    /// </summary>
    private bool isRecording = false;

    /// <summary>
    /// Private list of ports that the command history records on
    /// </summary>
    private List<Port> ports;

    /// <summary>
    /// Private member defining whether start, stop and clear operations are logged
    /// </summary>
    private HistoryLogging historyLogging;
    
    /// <summary>
    /// Private member logging message type
    /// </summary>
    private enum HistoryOperation
    {
      /// <summary>
      /// The enum names are written into the log text as they stand, so renaming a member changes
      /// the logged message.
      /// </summary>
      None  = 0,
      Start = 1,
      Stop  = 2,
      Clear = 3
    }

    //
    // Public data
    //

    /// <summary>
    /// Logging state of the command history that defines if we should log start and stop or not at all
    /// </summary>
    public enum HistoryLogging
    {
      Enabled  = 0,
      Disabled = 1
    }

    /// <summary>
    /// Public class allows storage of the port and the command received in an atomic object
    /// </summary>
    public class ReceivedCommand
    {
      /// <summary>
      /// A null port, command or time acts as a wildcard in Equals, so an instance with null fields
      /// can serve as a search pattern.
      /// </summary>
      private Port _port;
      private Command _command;
      private DateTime? _timeReceived;
      
      //
      // Public data members
      //

      /// <summary>
      /// Public constructor
      /// </summary>
      /// <param name="port">port the command is received on</param>
      /// <param name="command">command received</param>
      /// <param name="timeReceived">time the command was received</param>
      public ReceivedCommand(Port port,
                             Command command,
                             DateTime? timeReceived)
      {
        _port = port;
        _command = command;
        _timeReceived = timeReceived;
      }

      /// <summary>
      /// Change the return of ToString to return "port:command", basically used for logging purpose
      /// </summary>
      /// <returns>String representation of the command</returns>
      public override string ToString()
      {
        if (this.Port != null)
        {
            return this.Port.Name + ":" + this.Command.ToString();
        }
        else
        {
            return this.Command.ToString();
        }
      }

      /// <summary>
      /// Determine of two received commands are equal or not, if the port and time are null, don't include them as comparisons
      /// </summary>
      /// <param name="obj">Received command object to be compared to</param>
      /// <returns>Value indicting if there are equal or not.</returns>
      public override bool Equals(object obj)
      {
        // Null fields on either side are skipped, so this is a pattern match and not transitive.
        // For example, (null, Request, null) equals both (A, Request, t1) and (B, Request, t2),
        // but those two differ from each other.
        if (ReferenceEquals(this, obj)) return true;
        ReceivedCommand command = obj as ReceivedCommand;
        if (command == null) return false;
        if (this.TimeReceived.HasValue &&
            command.TimeReceived.HasValue &&
            this.TimeReceived != command.TimeReceived) return false;
        // Command and Port are compared with their own == operators, not by ReferenceEquals.
        if (this.Command != null && 
            command.Command != null && 
            this.Command != command.Command) return false;
        if (this.Port != null &&
            command.Port != null &&
            Port != command.Port) return false;
        return true;
      }

      /// <summary>
      /// Overriden method to return the default hash code for the object, not supported.
      /// </summary>
      /// <returns></returns>
      public override int GetHashCode()
      {
        // With wildcard equality no hash can agree with Equals, so a ReceivedCommand cannot be
        // used as a Dictionary key or HashSet element.
        throw new NotSupportedException();
      }

      /// <summary>
      /// Public static overloaded equals comparison for the received command object.
      /// </summary>
      /// <param name="a">left side object</param>
      /// <param name="b">right side object</param>
      /// <returns>True if the objects are the same, false otherwise</returns>
      public static bool operator ==(ReceivedCommand a, ReceivedCommand b)
      {
        // Two nulls are equal and a null never equals an instance; otherwise the left operand's
        // Equals decides, with its wildcards.
        if (ReferenceEquals(a, null)) return ReferenceEquals(b, null);
        return a.Equals(b);
      }

      /// <summary>
      /// Public static overloaded unequals comparison for the received command object
      /// </summary>
      /// <param name="a">left side object</param>
      /// <param name="b">right side object</param>
      /// <returns>True if the objects are NOT the same, false otherwise</returns>
      public static bool operator !=(ReceivedCommand a, ReceivedCommand b)
      {
        return !(a == b);
      }

      /// <summary>
      /// Simple get function for the port member variable
      /// </summary>
      /// <value>Port received this command on</value>
      public Port Port
      {
        get
        {
          return _port;
        }
      }

      /// <summary>
      /// Simple get function for the command member variable
      /// </summary>
      /// <value>Command received on the port</value>
      public Command Command
      {
        get
        {
          return _command;
        }
      }

      /// <summary>
      /// Simple get function for the time (date time) received member variable
      /// </summary>
      /// <value>Time (date time) this command was received</value>
      public DateTime? TimeReceived
      {
        get
        {
          return _timeReceived;
        }
      }
    }

    /// <summary>
    /// Public command history variables are the ports as well as the received commands...
    /// </summary>
    public IList<ReceivedCommand> ReceivedCommands
    {
      get
      {
        lock (receivedCommandsLock)
        {
          // Returns a snapshot copied under the lock, so a caller can enumerate it while the event
          // handler keeps adding.
          return new List<ReceivedCommand>(receivedCommands);
        }
      }
    }

    /// <summary>
    /// Public list of ports that the command history is being recorded on
    /// </summary>
    public IList<Port> Ports
    {
      get
      {
        // The port list is only assigned in the constructors, so copying it needs no lock.
        return new List<Port>(ports);
      }
    }
    
    /// <summary>
    /// A public get function for the private member isRecord that defines if history is recording any commands or not.
    /// </summary>
    public bool IsRecording
    {
      get
      {
        return isRecording;
      }
    }

    //
    // Public methods
    //

    /// <summary>
    /// Public constructor that uses the given list of received commands, with history logging disabled
    /// </summary>
    /// <param name="commandList">Command list as a list of received commands</param>
    public CommandHistory(IList<ReceivedCommand> commandList)
    {
      // A List<ReceivedCommand> passed in is kept as the same instance, not copied, so changes
      // made through either reference are seen by both. Any other list is copied.
      receivedCommands = commandList as List<ReceivedCommand> ?? new List<ReceivedCommand>(commandList);
      // Ports are captured once here, and StartRecording subscribes only to this list, so ports
      // that appear later are not recorded.
      ports = new List<Port>(Flex.Ports());
      historyLogging = HistoryLogging.Disabled;
    }

    /// <summary>
    /// Public constructor sets the command history to be recording on all ports with history logging enable or disabled
    /// </summary>
    /// <param name="historyLogging">History logging enabled or disabled</param>
    public CommandHistory() : this(HistoryLogging.Enabled) {}
    public CommandHistory(HistoryLogging historyLogging)
    {
      // Same capture as above; ports added after construction are never subscribed.
      ports = new List<Port>(Flex.Ports());
      this.historyLogging = historyLogging;
    }

    /// <summary>
    /// Public constructor sets the command history to be recording on a list of ports with history logging enable or disabled
    /// </summary>
    /// <param name="ports">Port or list of ports that the history is being recorded on</param>
    public CommandHistory(params Port[] ports) : this(HistoryLogging.Enabled, ports) {}
    public CommandHistory(HistoryLogging historyLogging, params Port[] ports)
    {
      // The params array is copied, so later changes to the caller's array do not change which
      // ports are recorded. With no ports nothing is ever recorded, and every wait times out.
      this.ports = new List<Port>(ports);
      this.historyLogging = historyLogging;
    }

    /// <summary>
    /// Static public method that instantiate a new command history and starts recording on the ports
    /// </summary>
    /// <returns>Newly created recording command history object</returns>
    public static CommandHistory StartNew()
    {
      CommandHistory history = new CommandHistory();
      // Uses the parameterless constructor, so history logging is enabled and a Start entry is
      // logged.
      history.StartRecording();
      return history;
    }

    /// <summary>
    /// Public method clears any old command history and starts recording again
    /// </summary>
    /// <example>
    ///   CommandHistory history =
    ///     new CommandHistory(Port.All);
    /// 
    ///   port.Send(Command.Request);
    ///   port.Send(Command.Reject);
    ///   port.Send(Command.Request);
    ///   port.Send(Command.Reject);
    ///   port.Send(Command.Request);
    ///   port.Send(Command.Reject);
    ///   Assert.AreEqual(6, history.ReceivedCommands.Count);
    /// </example>
    public void RestartRecording()
    {
      // If already recording, StartRecording throws before clearing, so the existing history is
      // kept.
      StartRecording(true);
    }

    /// <summary>
    /// Public method starts recording the command history
    /// </summary>
    /// <example>
    ///   CommandHistory history =
    ///     new CommandHistory(Port.All);
    /// 
    ///   port.Send(Command.Request);
    ///   port.Send(Command.Reject);
    ///   port.Send(Command.Request);
    ///   port.Send(Command.Reject);
    ///   port.Send(Command.Request);
    ///   port.Send(Command.Reject);
    ///   Assert.AreEqual(6, history.ReceivedCommands.Count);
    /// </example>
    public void ResumeRecording()
    {
      // Keeps the commands already recorded and appends new ones after them.
      StartRecording(false);
    }

    /// <summary>
    /// Fully public version of start recording
    /// </summary>
    public void StartRecording()
    {
      StartRecording(false);
    }

    /// <summary>
    /// Private version of start recording, and internal throw
    /// </summary>
    /// <param name="clearHistory">Clear the history before starting to record</param>
    private void StartRecording(bool clearHistory)
    {
      // if currently recordings, throw exception
      if (isRecording)
      {
        // This check comes before subscribing, so the handler is never attached twice and a
        // command is never stored twice.
        throw new FlexUnitException("History is already recording");
      }

      // see if the clearHistory flag is set and clear the history if necessary
      if (clearHistory)
      {
        // Clear also logs its own entry, so the Clear line comes before the Start line.
        Clear();
      }

      // get all of the added port and register for the message
      foreach (Port port in ports)
      {
        // The handler runs on the port's thread and takes the lock, so recording can overlap with
        // readers.
        port.CommandReceived += ReceivedCommandEventHandler;
      }

      // set is recording flag
      isRecording = true;

      // log message
      Log(HistoryOperation.Start);
    }

    /// <summary>
    /// Public function stops recording all commands that are coming in, command history will no longer record
    /// new commands...
    /// </summary>
    /// <example>
    ///   CommandHistory history =
    ///     new CommandHistory(Port.All);
    /// 
    ///   port.Send(Command.Request);
    ///   port.Send(Command.Reject);
    ///   history.StopRecording();
    ///   port.Send(Command.Request);
    ///   port.Send(Command.Reject);
    ///   Assert.AreEqual(2, history.ReceivedCommands.Count);
    /// </example>
    public void StopRecording()
    {
      // if currently not recordings, throw exception
      if (!isRecording)
      {
        // Stopping twice throws instead of logging a second Stop.
        throw new FlexUnitException("History is not recording");
      }

      // get all of the added port and un-register for the message
      foreach (Port port in ports)
      {
        port.CommandReceived -= ReceivedCommandEventHandler;
      }

      // set is recording flag
      isRecording = false;

      // log message
      Log(HistoryOperation.Stop);
    }

    //
    // Use cases indexer type command access
    //

    /// <summary>
    /// Return all receive commands that match the given command
    /// </summary>
    /// <param name="command">Given command to match against</param>
    /// <returns>Subset list of matching commands</returns>
    public IList<ReceivedCommand> Subset(Command command)
    {
      // Port and time are null, so commands from any port and at any time match.
      return Subset(new ReceivedCommand(null, command, null));
    }

    /// <summary>
    /// Return all receive commands that match the given port
    /// </summary>
    /// <param name="port">Given port to match against</param>
    /// <returns>Subset list of matching commands</returns>
    public IList<ReceivedCommand> Subset(Port port)
    {
      return Subset(new ReceivedCommand(port, null, null));
    }

    /// <summary>
    /// Return all receive commands that match the given port and command
    /// </summary>
    /// <param name="port">Given port to match against</param>
    /// <param name="command">Given command to match against</param>
    /// <returns>Subset list of matching commands</returns>
    public IList<ReceivedCommand> Subset(Port port, Command command)
    {
      return Subset(new ReceivedCommand(port, command, null));
    }

    /// <summary>
    /// Gets a sublist of commands that match the given ReceivedCommand
    /// </summary>
    /// <param name="receivedCommand">Given received command to match against</param>
    /// <returns>Subset list of matching commands</returns>
    public IList<ReceivedCommand> Subset(ReceivedCommand receivedCommand)
    {
      lock (receivedCommandsLock)
      {
        // The pattern is the receiver of Equals, but null fields in stored entries also act as
        // wildcards. Order in the history is kept.
        return new List<ReceivedCommand>(receivedCommands.FindAll(receivedCommand.Equals));
      }
    }

    //
    // Use cases list type command access
    //

    /// <summary>
    /// Gets the index of a particular command in the history.
    /// </summary>
    /// <param name="command">The command to find in the history.</param>
    public int IndexOf(Command command)
    {
      // Make a dummy ReceivedCommand to match based on equality.
      ReceivedCommand dummyCommand = new ReceivedCommand(null, command, null);

      lock (receivedCommandsLock)
      {
        // Returns the index of the first match, or -1 when none matches.
        return receivedCommands.FindIndex(dummyCommand.Equals);
      }
    }

    /// <summary>
    /// Clears all saved commands in history
    /// </summary>
    public void Clear()
    {
      lock (receivedCommandsLock)
      {
        // Removes entries even while recording continues; the subscriptions stay in place.
        receivedCommands.Clear();
        ++clearCount;
      }

      // log message
      Log(HistoryOperation.Clear);
    }

    //
    // Matching commands in the history
    //

    /// <summary>
    /// Wait until a particular command is received.
    /// </summary>
    /// <param name="command">The command to wait for.</param>
    /// <exception cref="System.TimeoutException">Thrown when the command isn't received before the timeout expires.</exception>   
    public void WaitForCommand(Command command)
    {
      // A null port means any port, and the timeout comes from Flex.DefaultTimeout.
      WaitForCommand((Port) null, command, Flex.DefaultTimeout);
    }

    /// <summary>
    /// Wait until a particular command is received on a specific port.
    /// </summary>
    /// <param name="port">The port to wait for the command on.</param>
    /// <param name="command">The command to wait for.</param>
    /// <exception cref="System.TimeoutException">Thrown when the command isn't received before the timeout expires.</exception>   
    public void WaitForCommand(Port port, Command command)
    {
      WaitForCommand(port, command, Flex.DefaultTimeout);
    }

    /// <summary>
    /// Wait until a particular command is received.
    /// </summary>
    /// <param name="command">The command to wait for.</param>
    /// <param name="timeoutMs">The number of milliseconds to wait for the command.</param>
    /// <exception cref="System.TimeoutException">Thrown when the command isn't received before the timeout expires.</exception>   
    public void WaitForCommand(Command command, long timeoutMs)
    {
      WaitForCommand((Port) null, command, timeoutMs);
    }

    /// <summary>
    /// Wait until a particular command is received on a specific port.
    /// </summary>
    /// <param name="port">The port to wait for the command on.</param>
    /// <param name="command">The command to wait for.</param>
    /// <param name="timeoutMs">The number of milliseconds to wait for the command.</param>
    /// <exception cref="System.TimeoutException">Thrown when the command isn't received before the timeout expires.</exception>   
    public void WaitForCommand(Port port, Command command, long timeoutMs)
    {
      // A single command is handled as a one-element array, so it gets the same scan and the same
      // message.
      WaitForAnyCommand(port, new Command[] { command }, timeoutMs);
    }

    /// <summary>
    /// Wait until any of a set of commands is received.
    /// </summary>
    /// <param name="commands">An array of commands to wait for.</param>
    /// <exception cref="System.TimeoutException">Thrown when one of the commands isn't received before the timeout expires.</exception>   
    public void WaitForAnyCommand(Command[] commands)
    {
      WaitForAnyCommand((Port) null, commands, Flex.DefaultTimeout);
    }

    /// <summary>
    /// Wait until any of a set of commands is received.
    /// </summary>
    /// <param name="commands">An array of commands to wait for.</param>
    /// <param name="timeoutMs">The number of milliseconds to wait for a command.</param>
    /// <exception cref="System.TimeoutException">Thrown when one of the commands isn't received before the timeout expires.</exception>   
    public void WaitForAnyCommand(Command[] commands, long timeoutMs)
    {
      WaitForAnyCommand((Port) null, commands, timeoutMs);
    }

    /// <summary>
    /// Wait until any of a set of commands is received.
    /// </summary>
    /// <param name="port">The port to wait for the commands on.</param>
    /// <param name="commands">An array of commands to wait for.</param>
    /// <exception cref="System.TimeoutException">Thrown when one of the commands isn't received before the timeout expires.</exception>   
    public void WaitForAnyCommand(Port port, Command[] commands)
    {
      WaitForAnyCommand(port, commands, Flex.DefaultTimeout);
    }

    /// <summary>
    /// Wait until any of a set of commands is received.
    /// </summary>
    /// <param name="port">The port to wait for the commands on.</param>
    /// <param name="commands">An array of commands to wait for.</param>
    /// <param name="timeoutMs">The number of milliseconds to wait for a command.</param>
    /// <exception cref="System.TimeoutException">Thrown when one of the commands isn't received before the timeout expires.</exception>   
    public void WaitForAnyCommand(Port port, Command[] commands, long timeoutMs)
    {
      // Ignore if no commands.
      if (commands.Length == 0) return;

      // One stopwatch spans all wake-ups, so timeoutMs bounds the whole call, not each wait.
      Stopwatch sw = new Stopwatch();
      sw.Start();

      // i persists across waits and starts at 0, so commands recorded before the call also count.
      // A command that has already arrived returns at once.
      for (int i = 0, clears = clearCount;;)
      {
        lock (receivedCommandsLock)
        {
          // Look through all commands to check for a match.
          // Commands are only removed by Clear, so unless a Clear came in
          // between, there's no need to loop through data that's already been checked.
          if (clears != clearCount)
          {
            clears = clearCount;
            i = 0;
          }
          while (i < receivedCommands.Count)
          {
            // Search for a command that's in the commands array.
            foreach (Command command in commands)
            {
              // A null port accepts any port; otherwise the entry's port must match.
              if ((receivedCommands[i].Command == command) &&
                  ((port == null) || (receivedCommands[i].Port == port)))
              {
                // Got a match.
                return;
              }
            }
            ++i;
          }

          // Wait for timeout.
          int msRemaining = (int) (timeoutMs - sw.ElapsedMilliseconds);
          // A zero or negative timeout scans the existing history once and then throws without
          // waiting.
          if (msRemaining > 0)
          {
            // Waiting releases the lock so the handler can add and pulse. After a pulse or a
            // timeout the scan resumes at entry i, the first one not yet checked, and the time
            // left is recomputed.
            Monitor.Wait(receivedCommandsLock, msRemaining);
          }
          else
          {
            // Generate the timeout message.
            string commandList;

            // Special case only one command.
            if (commands.Length == 1)
            {
              // For example, "WaitForCommand(Request, 5000ms) timed out."
              commandList = commands[0].ToString();
            }
            else
            {
              // For example, "AnyOf<Request, Reject>", with a separator before every element
              // except the first.
              commandList = "AnyOf<";
              foreach (Command command in commands)
              {
                if (command != commands[0])
                {
                  commandList += ", ";
                }
                commandList += command.ToString();
              }
              commandList += ">";
            }

            string message =
              string.Format("WaitForCommand({0}, {1}ms) timed out.", commandList, timeoutMs);

            // Leaving the lock block by throwing releases the lock.
            throw new TimeoutException(message);
          }
        }
      }
    }

    //
    // Logging 
    //

    /// <summary>
    /// Private method providing logging operations for each start, stop and clear of the command history recording...
    /// </summary>
    /// <param name="operation">Starting, stopping or clearing the command history</param>
    private void Log(HistoryOperation operation)
    {
      // Disabled logging suppresses the Start, Stop and Clear entries alike.
      if (historyLogging == HistoryLogging.Enabled) {
        Flex.Logger.Info(string.Format("CommandHistory\t{0}", operation.ToString()));
      }
    }

    //
    // Helper methods
    //

    /// <summary>
    /// A static public helper method that grabs a list of commands from a received command
    /// </summary>
    /// <param name="receivedCommands">List of received commands</param>
    /// <returns></returns>
    public static IList<Command> ExtractCommands(IList<ReceivedCommand> receivedCommands)
    {
      // Keeps the input order, and null commands are copied as they are.
      IList<Command> resultCommands = new List<Command>();

      foreach (ReceivedCommand receivedCommand in receivedCommands)
      {
        resultCommands.Add(receivedCommand.Command);
      }

      return resultCommands;
    }

    /// <summary>
    /// Private helper method to handle received events from ports to store in appropriate command history
    /// </summary>
    /// <param name="Sender">Who sent the command event</param>
    /// <param name="e">Command event arguments</param>
    private void ReceivedCommandEventHandler(object Sender, CommandEventArgs e)
    {
      // The time is the local time at which the handler runs. A sender that is not a Port gives a
      // null port, which matches any port filter.
      ReceivedCommand command =
        new ReceivedCommand(Sender as Port,
                            e.Command, DateTime.Now);

      lock (receivedCommandsLock)
      {
        receivedCommands.Add(command);
        // PulseAll is sent while the lock is held, so every thread waiting in WaitForAnyCommand
        // wakes to find the new entry.
        Monitor.PulseAll(receivedCommandsLock);
      }
    }
  }
}
