using System;
using System.Collections.Generic;
using FlexUnit.Logging;
using FlexUnit.Logging.LogWriters;
using Zentevik.FlexUnit.Configuration;
using Zentevik.FlexUnit.Ports;



namespace Zentevik.FlexUnit
{
    /// <summary>
    /// Static class for commuicating with hardware components/devices.
    /// </summary>
    public static class Flex
    {
        /// <summary>
        /// Relative path, so the file is looked up from the process working directory by the
        /// parameterless SetUp overloads and by Reset.
        /// </summary>
        private const string BASE_CONFIG = "test.flexconfig";

        public static PortFactory PortFactory
        {
            get
            {
                return portFactory;
            }
            set
            {
                portFactory = value;
            }
        }


        /// <summary>
        /// Replaced by SetUp and set to null by TearDown, so Log and Port fail between TearDown and
        /// the next SetUp.
        /// </summary>
        public static Logger Logger
        {
            get
            {
                return logger;
            }
            set
            {
                logger = value;
            }
        }

        /// <summary>
        /// The default receive timeout.
        /// </summary>
        public static int DefaultTimeout
        {
            get
            {
                return defaultTimeout;
            }
            set
            {
                defaultTimeout = value;
            }
        }

        /// <summary>
        /// Port package that is used by default when invoking <see cref="Send(Command)"/> and <see cref="Receive()"/>
        /// </summary>
        public static Port DefaultPort
        {
            get
            {
                return defaultPort;
            }
            set
            {
                defaultPort = value;
            }
        }

        /// <summary>
        /// Enables filtering of all RCP commands that are sent to the hardware framework.
        /// </summary>
        /// <example>
        /// <code>
        /// Flex.CommandFilter += delegate(Command command, Port port)
        /// {
        ///     if (command.Component=="serial") return FilterResult.Block;
        ///     return FilterResult.Pass;
        /// }
        /// </code>
        /// </example>
        public static CommandFilter CommandFilter
        {
            // Returns the single shared chain; "+=" works because the chain's operator mutates and
            // returns that same instance.
            get
            {
                return chainFilters;
            }
            // The setter ignores its value, so "Flex.CommandFilter += d" only adds d to the
            // existing chain and the chain can't be swapped.
            set
            {
            }
        }




        /// <summary>
        /// Enables the ability to check all incoming (and outgoing) RCP commands. This is handy if you want to tweak hardware from UT test cases.
        /// </summary>
        public static CommandHook CommandHook
        {
            get
            {
                return chainHooks;
            }
            // Ignores the assigned value for the same reason as CommandFilter: "+=" mutates the
            // shared chain in place.
            set
            {
            }
        }

        private static Dictionary<string, Port> ports = new Dictionary<string, Port>();
        private static Dictionary<string, ReceiveQueue> queues = new Dictionary<string, ReceiveQueue>();

        /// <summary>
        /// Static initializers run in textual order, but DEFAULT_TIMEOUT is a const and is inlined,
        /// so this is 1000 regardless of declaration order.
        /// </summary>
        private static int defaultTimeout = DEFAULT_TIMEOUT;

        private static CommandFilter chainFilters = new CommandFilter();
        private static CommandHook chainHooks = new CommandHook();

        private static Port defaultPort;

        private static Logger logger;
        private static PortLogger portLogger;

        private static PortFactory portFactory = new PortFactory();

        private static bool enableReceive = false;

        private static TestConfiguration configuration = null;

        private const int DEFAULT_TIMEOUT = 1000;


        #region Send API

        /// <summary>
        /// Sends the specified RCP command to the default port.
        /// </summary>
        /// <param name="command">The command to send.</param>
        public static void Send(Command command)
        {
            // DefaultPort is null when the configuration names no default port, and that throws
            // here.
            Send(command, DefaultPort);
        }

        /// <summary>
        /// Sends the specified RCP command to the specified port.
        /// </summary>
        /// <param name="command">The command to send.</param>
        public static void Send(Command command, Port port)
        {
            // A blocked command is not sent, so its port is not opened and nothing is logged.
            if (CommandFilter.Filter(command, port) == FilterResult.Block)
            {
                return;
            }
            CommandHook.Invoke(command, port);

            // The port is opened lazily, so a port closed after being added is reopened on the
            // next send.
            if (!port.IsOpen())
            {
                port.Open();
            }
            port.Send(command);
        }

        #endregion

        #region Receive API

        public static Command Receive(Port port, int timeout)
        {
            // A queue exists only if SetUp ran with enableReceive true; otherwise the dictionary
            // lookup throws KeyNotFoundException. A null result means the timeout expired with
            // nothing queued.
            Command command = queues[port.Name].Receive(timeout);
            if (command != null)
            {
                // Hooks run on the receiving test thread, and only for commands actually dequeued.
                CommandHook.Invoke(command, port);
            }
            return command;
        }

        public static Command Receive(Port port)
        {
            return Receive(port, DefaultTimeout);
        }

        public static Command Receive(int timeout)
        {
            return Receive(DefaultPort, timeout);
        }

        public static Command Receive()
        {
            return Receive(DefaultPort, DefaultTimeout);
        }

        #endregion  

        /// <summary>
        /// Adds the specified port.
        /// </summary>
        /// <param name="port">The port instance.</param>
        public static void AddPort(Port port)
        {
            // Throws ArgumentException if a port with the same name is already added.
            ports.Add(port.Name, port);

            if (enableReceive)
            {
                // The queue must subscribe before Open so no command arriving right after opening
                // is missed.
                queues.Add(port.Name, new ReceiveQueue(port));            
            }

            // Requires SetUp to have created portLogger; AddPort before SetUp throws.
            portLogger.RegisterPort(port);

            if (!port.IsOpen())
            {
                port.Open();
            }
        }

        /// <summary>
        /// Removes the specified port, if it exists.
        /// </summary>
        /// <param name="port">The port instance to remove.</param>
        public static void RemovePort(Port port)
        {
            // Does not close the port and does not detach the queue or logger handlers from its
            // events.
            ports.Remove(port.Name);
            queues.Remove(port.Name);
        }

        private static void ClosePorts()
        {
            // Closes the ports before clearing the map; removing them first would leave the
            // devices open.
            foreach (Port port in ports.Values)
            {
                port.Close();
            }
            ports.Clear();
            queues.Clear();
        }

        /// <summary>
        /// Gets the port with the given name, creating it from the ports declared
        /// in the test configuration if it was not added yet.
        /// </summary>
        /// <param name="name">The name of the port</param>
        /// <returns>The opened Port object with the given name</returns>
        /// <exception>Throws a Zentevik.FlexUnit.FlexUnitException if no port with the given name is known</exception>
        public static Port Port(string name)
        {
            Port port;
            if (!ports.TryGetValue(name, out port))
            {
                // Requires SetUp, since configuration is null until then.
                if (!configuration.Ports.ContainsKey(name))
                {
                    throw new FlexUnitException("Cannot find port: " + name);
                }

                logger.Log(LogLevel.Info, String.Format("{0}\tCreate\t{1}", name, configuration.Ports[name]));

                port = portFactory.CreatePort(new Uri(configuration.Ports[name]), name);
                
                AddPort(port);
            }

            if (!port.IsOpen())
            {
                port.Open();
            }

            return port;
        }

        public static IList<Port> Ports()
        {
            // A copy, so callers may iterate it while ports are added or removed.
            return new List<Port>(ports.Values);
        }

        /// <summary>
        /// Sets-up all FlexUnit modules.
        /// </summary>
        public static void SetUp()
        {
            TestConfiguration testConfiguration = new TestConfiguration(BASE_CONFIG);
            SetUp(testConfiguration);
        }

        /// <summary>
        /// Sets-up all FlexUnit modules.
        /// </summary>
        /// <param name="enableReceive">Enables asynchronous receiving on all ports.</param>
        public static void SetUp(bool enableReceive)
        {
            TestConfiguration testConfiguration = new TestConfiguration(BASE_CONFIG);
            SetUp(testConfiguration, enableReceive);
        }

        /// <summary>
        /// Sets-up all FlexUnit modules.
        /// </summary>
        /// <param name="testConfiguration">The test configuration to configure FlexUnit.</param>
        public static void SetUp(TestConfiguration testConfiguration)
        {
            SetUp(testConfiguration, false);
        }

        /// <summary>
        /// Sets-up all FlexUnit modules.
        /// </summary>
        /// <param name="testConfiguration">The test configuration to configure FlexUnit.</param>
        /// <param name="enableReceive">Enables asynchronous receiving on all ports.</param>
        public static void SetUp(TestConfiguration testConfiguration, bool enableReceive)
        {
            // Must be set before any port is created below, because AddPort reads it to decide
            // whether to create a receive queue.
            Flex.enableReceive = enableReceive;
            configuration = testConfiguration;

            logger = new Logger();
            portLogger = new PortLogger(logger);

            if ((testConfiguration.Loggers & LoggerTypes.Console) != 0)
            {
                logger.AddWriter(new ConsoleLogWriter());
            }

            if ((testConfiguration.Loggers & LoggerTypes.File) != 0)
            {
                logger.AddWriter(new FileLogWriter());
            }

            if ((testConfiguration.Loggers & LoggerTypes.System) != 0)
            {
                logger.AddWriter(new SystemEventLogWriter());
            }            


            // Timeout is nullable; a missing value restores 1000 ms instead of keeping a value
            // left over from an earlier SetUp.
            if (testConfiguration.Timeout != null) 
            {
                defaultTimeout = (int)testConfiguration.Timeout;
            }
            else 
            {
                defaultTimeout = DEFAULT_TIMEOUT;
            }

            // RegisterPortBuilder uses Dictionary.Add, so a second SetUp without TearDown throws
            // on the duplicate scheme.
            portFactory.RegisterPortBuilder("dummy", new DummyPortBuilder());
            portFactory.RegisterPortBuilder("comm", new SerialPortBuilder());
            portFactory.RegisterPortBuilder("assembly", new AssemblyPortBuilder());
            PortFactory.RegisterPortBuilder("tcp", new TcpSocketPortBuilder());

            // Must come after the builders are registered, because Port(name) may create the port
            // through the factory.
            if (testConfiguration.DefaultPort != null)
            {
                defaultPort = Port(testConfiguration.DefaultPort);
            }
            else
            {
                defaultPort = null;
            }

            // Filters and hooks added before SetUp are dropped, so tests register them afterwards.
            chainFilters.Clear();
            chainHooks.Clear();
        }

        /// <summary>
        /// Tears-down the FlexUnit test framework.
        /// </summary>
        /// <remarks>
        /// <para>Closes all the opened ports by invoking Close on them.</para>
        /// </remarks>
        public static void TearDown()
        {
            // Close all opened ports.
            ClosePorts();

            // Close all opened logging output.
            logger.Close();
            // Reset depends on SetUp creating a fresh logger, since this one is closed and
            // released here.
            logger = null;

            // Remove all configured port builders.
            portFactory.RemovePortBuilders();
        }
            

        /// <summary>
        /// Resets the FlexUnit test framework. This allows the test scripts to reload all
        /// data from the test configuration.
        /// </summary>
        public static void Reset()
        {
            TearDown();
            // Reloads test.flexconfig only; a configuration passed to an earlier SetUp and the
            // enableReceive flag are not kept.
            SetUp();
        }

        /// <summary>
        /// Logs specified message to the currently used logger(s).
        /// </summary>
        /// <param name="message">The message that needs to appear in the log.</param>
        /// <example>
        /// <code>
        /// [TestFixture]
        /// public class ValidatorTests
        /// {
        ///     private Validator validator;   
        ///
        ///     [SetUp]
        ///	    public void SetUp()
        ///	    {
        ///		    validator = new Validator();
        ///	    }
        /// 	
        ///	    [Test]
        ///	    public void Validate()
        ///	    {
        ///		    Flex.Send(new Command("serial", "requestStatus"));
        ///		    Command command = Flex.Receive();
        ///		    Assert.That(validator.Validate(command[0]));
        ///		
        /// 	    // Do something in the hardware framework
        ///		    Flex.Send(new Command("serial", "powerOn"));
        /// 	
        /// 	    // Log something
        ///		    Flex.Log("Splitting... Yeah!!");
        /// 	
        ///		    Flex.Send(new Command("serial", "requestStatus"));
        ///		    command = command = Flex.Receive();
        ///		    Assert.That(validator.Validate(command[1]));
        ///	    }
        /// }
        /// </code>
        /// </example>
        public static void Log(string message) 
        {
            logger.Log(LogLevel.Info, String.Format("{0}\t{1}", "# UserMessage #", message));
        }
    }
}
