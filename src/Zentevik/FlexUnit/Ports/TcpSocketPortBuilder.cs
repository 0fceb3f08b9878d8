/*
 * Builds a TcpSocketPort from a URI whose host and port are the connect target. An optional
 * timeout query value in milliseconds overrides the default of 3000.
 */
using System;
using System.Collections.Generic;

namespace Zentevik.FlexUnit.Ports
{
    public class TcpSocketPortBuilder : PortBuilder
    {
        public override Port CreatePort(Uri uri, string name)
        {
            Dictionary<string, string> values = ParseQuery(uri);

            int timeout = 3000; // Milliseconds.
            if (values.ContainsKey("timeout"))
            {
                // A value of 0 makes TcpSocketPort connect without a time limit. A non-numeric
                // value throws FormatException.
                timeout = int.Parse(values["timeout"]);
            }
			
			return new TcpSocketPort(name, uri, timeout);
        }

        private static Dictionary<string, string> ParseQuery(Uri uri)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();

            if (uri.Query != "")
            {
                // Substring(1) strips the leading '?', so "?timeout=500&x" gives timeout "500" and
                // x "".
                string[] parameters = uri.Query.Substring(1).Split('&');
                foreach (string parameter in parameters)
                {
                    if (parameter.Contains("="))
                    {
                        string[] parameterparts = parameter.Split('=');
                        // Only the first two parts are used, so "a=b=c" stores "b", and keys are
                        // matched case-sensitively.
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
