using System;
using System.Globalization;

using Zentevik.FlexUnit;
using Zentevik.FlexUnit.Ports;


namespace Zentevik.FlexUnit.Ports
{
    /// <summary>
    /// Helper class containing functionality to compose and serialize Flex Protocol commands.
    /// </summary>
    public static class SerialPacket
	{
        private const string CMD_START = "[";
        private const string CMD_END = "]\r";
        private const string CMD_SEPARATOR = ",";


        /// <summary>
        /// Returns a composition of the current component, function and given arguments.
        /// </summary>
        /// <returns>A serialized command, which can be directly used over a SerialPort.</returns>
        public static string Compose(Command cmd, bool fAppendChecksum) 
        {
            // Arguments containing "," or "|" are not escaped, so they split into extra fields on
            // Parse.
            string strCommand = cmd.Component + CMD_SEPARATOR + cmd.Function;

            foreach (string argument in cmd.Arguments)
            {
                strCommand += CMD_SEPARATOR + argument;
            }

            if (fAppendChecksum)
            {                
                // The checksum covers only the text between the brackets, without the brackets or
                // the "|".
                int checksum = Checksum(strCommand);
                // Always four upper-case hex digits, e.g. "a,b" sums 97+44+98 = 239, giving
                // "[a,b|00EF]\r".
                strCommand += string.Format(CultureInfo.InvariantCulture, "|{0:X4}", checksum);
            }

            return CMD_START + strCommand + CMD_END;
        }


        /// <summary>
        /// Parses a given string into a FlexUnit command and returns it. The string
        /// must start with "[" and end with "]\r"; an optional checksum after "|" is verified.
        /// </summary>
        /// <param name="str">Input string in Flex Protocol format.</param>
        /// <returns>A FlexUnit Command object, or null if nothing could be parsed.</returns>
        public static Command Parse(string str)
        {
            Command cmd = null;

            if (str.StartsWith(CMD_START, StringComparison.Ordinal) &&
                str.EndsWith(CMD_END, StringComparison.Ordinal))
            {
                // Strips "[" and "]\r", so "[a,b|00EF]\r" becomes "a,b|00EF".
                str = str.Substring(CMD_START.Length, str.Length - CMD_START.Length - CMD_END.Length);

                // Extract checksum.
                int idx = str.IndexOf('|');
                // A frame without "|" is accepted without checking.
                if (idx != -1)
                {
                    string stringChecksum = str.Substring(idx + 1);

                    // Parse checksum.
                    ushort checksum;
                    // HexNumber accepts no "0x" prefix; a value that isn't hex or exceeds FFFF
                    // rejects the frame.
                    if (!ushort.TryParse(stringChecksum, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out checksum))
                    {
                        return null;
                    }

                    // Remove checksum from string.
                    str = str.Substring(0, idx);

                    // Determine actual checksum of data.
                    ushort actualChecksum = Checksum(str);

                    if (actualChecksum != checksum)
                    {
                        Flex.Log(String.Format("Could not parse command due to invalid checksum! Message: \"{0}\"", str));
                        return null;
                    }
                }

                // 1st argument = component.
                // 2nd argument = function.
                // 3rd-nth argument = arguments.
                string[] parts = str.Split(new string[] { CMD_SEPARATOR }, StringSplitOptions.None);

                // Fewer than two fields yields null; empty fields such as "a,,b" are kept as empty
                // strings.
                if (parts.Length >= 2)
                {
                    cmd = new Command(parts[0], parts[1]);
                    for (int i = 2; i < parts.Length; i++)
                    {
                        cmd.Arguments.Add(parts[i]);
                    }

                } 
            }

            return cmd;
        }


        /// <summary>
        /// Compute the checksum of a string.
        /// </summary>
        /// <param name="s">String from which checksum must be calculated.</param>
        /// <returns>Calculated checksum as unsigned short; the sum of the characters wraps around above 65535.</returns>
        private static ushort Checksum(string s)
        {
            int checksum = 0;
            foreach (char c in s)
            {
                // Masking each step wraps at 16 bits, so the sum is taken modulo 65536.
                checksum = ((checksum + c) &  0xFFFF);
            }
            return (ushort)checksum;
        }

	}


}
