/*
 * Builds a SerialPort from a URI. The URI path is the device path and an optional baudrate query
 * value overrides the default of 9600.
 */
using System;
using System.Collections.Generic;

namespace Zentevik.FlexUnit.Ports
{
    public class SerialPortBuilder : PortBuilder
    {
        public override Port CreatePort(Uri uri, string name)
        {
            Dictionary<string, string> values = ParseQuery(uri);


            int baudRate = 9600;
            if (values.ContainsKey("baudrate"))
            {
                // int.Parse throws FormatException for a non-numeric value and OverflowException
                // for one outside the int range.
                baudRate = int.Parse(values["baudrate"]);
            }
			
			return new SerialPort(name, uri.AbsolutePath, baudRate);
        }

        private static Dictionary<string, string> ParseQuery(Uri uri)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();

            // Query is empty when the URI has none. Otherwise Substring(1) strips the leading '?',
            // so "?baudrate=115200&x" gives baudrate "115200" and x "".
            if (uri.Query != "")
            {
                string[] parameters = uri.Query.Substring(1).Split('&');
                foreach (string parameter in parameters)
                {
                    if (parameter.Contains("="))
                    {
                        string[] parameterparts = parameter.Split('=');
                        // Only the first two parts are used, so "a=b=c" stores "b". Keys are
                        // matched case-sensitively, and a later duplicate overwrites an earlier
                        // one.
                        values[parameterparts[0]] = parameterparts[1];
                    }
                    else
                    {
                        values[parameter] = "";
                    }
                }
            }

            return values;
        }
    }
}
