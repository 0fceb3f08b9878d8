/*
 * Checks that Command equality, including the Partial option, agrees with its hash code and
 * ToString. It also checks that SerialPacket turns a command into a frame and back, and that a
 * frame with a bad checksum is logged and parsed to null.
 */
using Xunit;
using Zentevik.FlexUnit.Ports;

namespace Zentevik.FlexUnit.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Builds a dev command with the given arguments in the given order.
        /// </summary>
        private static Command Make(string function, CommandOptions options, params string[] arguments)
        {
            Command command = new Command("dev", function, options);
            foreach (string argument in arguments) command.Arguments.Add(argument);
            return command;
        }

        [Fact]
        public void EqualityComparesComponentFunctionAndArguments()
        {
            Command command = Make("set", CommandOptions.None, "1", "2");
            Assert.True(command == Make("set", CommandOptions.None, "1", "2"));
            Assert.Equal(command.GetHashCode(), Make("set", CommandOptions.None, "1", "2").GetHashCode());
            Assert.True(command != Make("set", CommandOptions.None, "1"));
            Assert.True(command != Make("set", CommandOptions.None, "1", "2", "3"));
            // Arguments are compared case-sensitively.
            Assert.True(Make("set", CommandOptions.None, "a") != Make("set", CommandOptions.None, "A"));
            Assert.True(command != Make("get", CommandOptions.None, "1", "2"));
            Assert.True(new Command("dev", "set") != new Command("bus", "set"));
            // The operators take null on either side without throwing.
            Assert.True(command != null && null != command);
            Assert.Equal("dev,set,1,2", command.ToString());
        }

        [Fact]
        public void PartialMatchesTheArgumentsItBeginsWithFromEitherSide()
        {
            Command partial = Make("set", CommandOptions.Partial, "1");
            Command full = Make("set", CommandOptions.None, "1", "2");
            // The partial's arguments (1) begin the full's (1, 2), so they are equal from either
            // side; the hash uses only component and function, so it agrees too.
            Assert.True(partial == full);
            Assert.True(full == partial);
            Assert.Equal(partial.GetHashCode(), full.GetHashCode());

            Command other = Make("set", CommandOptions.None, "2", "1");
            // Order matters: the arguments 2, 1 do not begin with 1.
            Assert.True(partial != other && other != partial);
            Command longer = Make("set", CommandOptions.Partial, "1", "2", "3");
            // longer's 1, 2, 3 do not begin full's 1, 2; full's do begin longer's, but full is not
            // Partial, so neither side matches.
            Assert.True(longer != full && full != longer);
            // Two Partial commands match when one's arguments begin the other's: 1, 2, 3 starts
            // with 1.
            Assert.True(longer == partial && partial == longer);
        }
    }

    public class SerialPacketTests
    {
        [Fact]
        public void ComposeThenParseGivesTheCommandBack()
        {
            Command command = new Command("serial", "status");
            command.Arguments.Add("1");
            // The expected frame is ToString in brackets, then a bar and a checksum, ending in a
            // carriage return.
            string frame = SerialPacket.Compose(command, true);
            Assert.Equal("[serial,status,1|05AD]\r", frame);
            Command parsed = SerialPacket.Parse(frame);
            Assert.True(parsed == command);
            Assert.Equal(new[] { "1" }, parsed.Arguments);
        }

        [Fact]
        public void FrameWithWrongChecksumParsesToNull()
        {
            using (FlexSession session = new FlexSession(null))
            {
                // This is the frame above with only its checksum changed.
                Assert.Null(SerialPacket.Parse("[serial,status,1|05AE]\r"));
                Assert.Contains(session.Log.Flush(), line => line.Contains("invalid checksum"));
            }
        }
    }
}
