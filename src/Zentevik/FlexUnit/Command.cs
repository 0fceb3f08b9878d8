using System;
using System.Collections.Generic;

namespace Zentevik.FlexUnit
{
    /// <summary>
    /// A Flex protocol command: a component, a function and its arguments.
    /// </summary>
    public class Command
    {
        private string component;
        private string function;
        private CommandOptions options;
        private List<string> arguments = new List<string>();

        public Command(string component, string function) : this(component, function, CommandOptions.None)
        {
        }

        public Command(string component, string function, CommandOptions options)
        {
            this.component = component;
            this.function = function;
            this.options = options;
        }

        public string Component
        {
            get { return component; }
        }

        public string Function
        {
            get { return function; }
        }

        public CommandOptions Options
        {
            get { return options; }
        }

        /// <summary>
        /// The arguments in frame order; starts empty.
        /// </summary>
        public IList<string> Arguments
        {
            get { return arguments; }
        }

        /// <summary>
        /// The frame body as SerialPacket.Compose writes it, without brackets and checksum.
        /// </summary>
        public override string ToString()
        {
            return component + "," + function + (arguments.Count > 0 ? "," + string.Join(",", arguments) : "");
        }

        /// <summary>
        /// Equal when component, function and arguments are equal. A Partial command also
        /// equals every command whose arguments begin with its own, whichever side it is on.
        /// </summary>
        public override bool Equals(object obj)
        {
            Command other = obj as Command;
            if (ReferenceEquals(other, null) ||
                !string.Equals(component, other.component, StringComparison.Ordinal) ||
                !string.Equals(function, other.function, StringComparison.Ordinal))
            {
                return false;
            }
            if (StartsWith(other.arguments, arguments))
            {
                return other.arguments.Count == arguments.Count || (options & CommandOptions.Partial) != 0;
            }
            return (other.options & CommandOptions.Partial) != 0 && StartsWith(arguments, other.arguments);
        }

        /// <summary>
        /// Built from component and function only, so partially equal commands hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (component + "," + function).GetHashCode();
        }

        public static bool operator ==(Command a, Command b)
        {
            if (ReferenceEquals(a, null)) return ReferenceEquals(b, null);
            return a.Equals(b);
        }

        public static bool operator !=(Command a, Command b)
        {
            return !(a == b);
        }

        private static bool StartsWith(List<string> list, List<string> prefix)
        {
            if (prefix.Count > list.Count) return false;
            for (int i = 0; i < prefix.Count; ++i)
            {
                if (!string.Equals(list[i], prefix[i], StringComparison.Ordinal)) return false;
            }
            return true;
        }
    }
}
