/*
 * Checks CommandHistory, which records the commands received on the session's ports while it is
 * recording. The tests cover waits that end when a matching command arrives or is already
 * recorded, and timeouts with their message. They also cover searches by command and by port, and
 * the recording states with the log lines they write. Every session uses dummy ports, which echo
 * each sent command back, so sending a command is enough to have it received and recorded.
 */
using System;
using System.Threading;
using Xunit;

namespace Zentevik.FlexUnit.Tests
{
    public class CommandHistoryTests
    {
        private static readonly Command Ready = new Command("dev", "ready");
        private static readonly Command Status = new Command("dev", "status");

        [Fact]
        public void CommandArrivingDuringTheWaitEndsIt()
        {
            using (new FlexSession("D", "D=dummy:"))
            {
                CommandHistory history = CommandHistory.StartNew();
                // The command arrives 300 ms after the wait starts, well inside its 3000 ms limit;
                // a new Command equal to Ready is enough to match.
                Thread sender = new Thread(() => { Thread.Sleep(300); Flex.Send(new Command("dev", "ready")); });
                sender.Start();

                history.WaitForCommand(Ready, 3000);

                // Join lets the send finish before the session is torn down.
                sender.Join();
            }
        }

        [Fact]
        public void RecordedCommandEndsTheWaitAtOnceAndMissingOnesTimeOut()
        {
            using (new FlexSession("D", "D=dummy:"))
            {
                CommandHistory history = CommandHistory.StartNew();
                Flex.Send(Ready);

                // A limit of 0 still passes, because Ready is already recorded.
                history.WaitForCommand(Ready, 0);
                // Neither Status nor bus,idle is ever sent, so waiting for either one runs out
                // after 200 ms.
                TimeoutException e = Assert.Throws<TimeoutException>(() =>
                    history.WaitForAnyCommand(new[] { Status, new Command("bus", "idle") }, 200));
                // The message lists the candidates by their ToString, separated by a comma and a
                // space, followed by the limit in ms.
                Assert.Equal("WaitForCommand(AnyOf<dev,status, bus,idle>, 200ms) timed out.", e.Message);
            }
        }

        [Fact]
        public void HistoryBuiltFromAnArrayOfCommandsCanBeSearched()
        {
            using (new FlexSession("D", "D=dummy:"))
            {
                // A history can also be made from given entries; the nulls show that only the
                // command matters to the search and the wait.
                CommandHistory history = new CommandHistory(new[]
                {
                    new CommandHistory.ReceivedCommand(null, Ready, null),
                    new CommandHistory.ReceivedCommand(null, Status, null)
                });

                // IndexOf counts from 0 in the given order, so Status is at 1.
                Assert.Equal(1, history.IndexOf(Status));
                history.WaitForCommand(Status, 0);
            }
        }

        [Fact]
        public void SubsetAndIndexOfMatchByCommandAndByPort()
        {
            // A is the default port, and B is reached only by naming it.
            using (new FlexSession("A", "A=dummy:", "B=dummy:"))
            {
                Port a = Flex.Port("A");
                Port b = Flex.Port("B");
                CommandHistory history = CommandHistory.StartNew();
                Flex.Send(Ready, a);
                Flex.Send(Status, b);
                Flex.Send(Ready, b);

                // Ready went to both A and B, so it matches twice.
                Assert.Equal(2, history.Subset(Ready).Count);
                // A subset by port keeps the order of arrival: on B, Status came before Ready.
                Assert.Equal(new[] { Status, Ready }, CommandHistory.ExtractCommands(history.Subset(b)));
                Assert.Same(b, Assert.Single(history.Subset(b, Ready)).Port);
                Assert.Equal(1, history.IndexOf(Status));
                // IndexOf gives -1 when no recorded command matches.
                Assert.Equal(-1, history.IndexOf(new Command("dev", "reset")));
            }
        }

        [Fact]
        public void RecordingStatesAndTheirLogLines()
        {
            using (FlexSession session = new FlexSession("D", "D=dummy:"))
            {
                // With logging disabled, this history writes nothing to the log; the logged
                // history below uses the parameterless constructor.
                CommandHistory history = new CommandHistory(CommandHistory.HistoryLogging.Disabled);
                // Stopping before any start throws, and so does starting twice.
                Assert.Throws<FlexUnitException>(() => history.StopRecording());
                history.StartRecording();
                Assert.Throws<FlexUnitException>(() => history.StartRecording());
                Flex.Send(Ready);
                history.StopRecording();
                // This is sent after the stop, so it is not recorded.
                Flex.Send(Status);
                Assert.Single(history.ReceivedCommands);

                // Resume keeps what is already recorded, so Status joins Ready and the count
                // becomes 2.
                history.ResumeRecording();
                Flex.Send(Status);
                Assert.Equal(2, history.ReceivedCommands.Count);
                history.StopRecording();
                // Restart begins again with an empty list.
                history.RestartRecording();
                Assert.Empty(history.ReceivedCommands);

                CommandHistory logged = new CommandHistory();
                logged.StartRecording();
                logged.StopRecording();
                logged.Clear();
                // Only lines starting with CommandHistory are compared, so the session's other
                // lines don't matter.
                Assert.Equal(new[] { "CommandHistory\tStart", "CommandHistory\tStop", "CommandHistory\tClear" },
                    session.Log.Flush().FindAll(line => line.StartsWith("CommandHistory")));
            }
        }
    }
}
