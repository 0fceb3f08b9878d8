using Zentevik.FlexUnit;

namespace FlexDemo
{
    /// <summary>
    /// Drives a bench the way a test does: the ports come from test.flexconfig in the working
    /// directory, and every command sent and received shows in the log.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Flex.SetUp(true);
            try
            {
                // Nothing for the heater reaches a port.
                Flex.CommandFilter += delegate(Command command, Port port)
                {
                    return command.Component == "heater" ? FilterResult.Block : FilterResult.Pass;
                };

                // The dummy default port echoes each command it is sent.
                Command[] commands =
                {
                    new Command("serial", "status"), new Command("heater", "on"), new Command("serial", "powerOn")
                };
                foreach (Command command in commands)
                {
                    Flex.Send(command);
                    Flex.Log(command + (Flex.Receive() == null ? " was blocked" : " came back"));
                }

                // The history records only the ports that exist when it starts.
                Port device = Flex.Port("Device");
                CommandHistory history = CommandHistory.StartNew();
                Command status = new Command("dev", "status");
                status.Arguments.Add("1");
                Flex.Send(status, device);
                history.WaitForCommand(device, status);

                Flex.Log("Device answered " + status);
            }
            finally
            {
                Flex.TearDown();
            }
        }
    }
}
