/*
 * Checks the static Flex front end with dummy ports. A sent command comes back, and both
 * directions are logged as port name, direction and command body, separated by tabs. Unknown port
 * names or URI schemes throw, command filters stop commands before they reach the port, and the
 * command hook sees both directions.
 */
using System.Collections.Generic;
using Xunit;

namespace Zentevik.FlexUnit.Tests
{
    public class FlexTests
    {
        [Fact]
        public void DummyPortEchoesWhatIsSentAndLogsBoth()
        {
            using (FlexSession session = new FlexSession("D", "D=dummy:"))
            {
                Flex.Send(new Command("serial", "status"));

                // Receive takes the echo from the default port, D.
                Assert.True(Flex.Receive() == new Command("serial", "status"));
                List<string> lines = session.Log.Flush();
                Assert.Contains("D\tSend\tserial,status", lines);
                Assert.Contains("D\tReceive\tserial,status", lines);
            }
        }

        [Fact]
        public void UnknownPortNameOrSchemeThrows()
        {
            // X is configured but has an unknown gopher scheme, so the failure comes only when the
            // port is asked for.
            using (new FlexSession(null, "X=gopher://bench"))
            {
                Assert.Throws<FlexUnitException>(() => Flex.Port("Missing"));
                Assert.Throws<FlexUnitException>(() => Flex.Port("X"));
            }
        }

        [Fact]
        public void FiltersBlockCommandsBeforeTheyAreSent()
        {
            using (FlexSession session = new FlexSession("D", "D=dummy:"))
            {
                // Two filters are added, and a command blocked by either one is not sent.
                Flex.CommandFilter += (command, port) =>
                    command.Component == "serial" ? FilterResult.Block : FilterResult.Pass;
                Flex.CommandFilter += (command, port) =>
                    command.Function == "reset" ? FilterResult.Block : FilterResult.Pass;

                // The port is closed first, so the test can see that a blocked send does not
                // reopen it.
                Flex.DefaultPort.Close();
                Flex.Send(new Command("serial", "powerOn"));
                Assert.False(Flex.DefaultPort.IsOpen());
                // Nothing was sent, so nothing is echoed and Receive returns null.
                Assert.Null(Flex.Receive());
                Flex.Send(new Command("dev", "reset"));
                Assert.Null(Flex.Receive());

                Flex.Send(new Command("dev", "powerOn"));
                Assert.True(Flex.Receive() == new Command("dev", "powerOn"));
                // Of the three commands, only the one that passed shows up in the port's Send and
                // Receive lines.
                Assert.Equal(new[] { "D\tSend\tdev,powerOn", "D\tReceive\tdev,powerOn" },
                    session.Log.Flush().FindAll(line => line.StartsWith("D\tSend") || line.StartsWith("D\tReceive")));
            }
        }

        [Fact]
        public void HookSeesTheSentCommandAndItsEcho()
        {
            using (new FlexSession("D", "D=dummy:"))
            {
                List<string> seen = new List<string>();
                Flex.CommandHook += (command, port) => seen.Add(port.Name + ":" + command);

                Flex.Send(new Command("dev", "ping"));
                // The hook fires on the send; the echo is seen only once Receive is called.
                Assert.Equal(new[] { "D:dev,ping" }, seen);
                Flex.Receive();
                Assert.Equal(new[] { "D:dev,ping", "D:dev,ping" }, seen);
            }
        }
    }
}
