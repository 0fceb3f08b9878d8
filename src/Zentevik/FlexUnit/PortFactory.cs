/*
 * Maps URI schemes to port builders and creates a named port by passing the URI to the builder
 * registered for its scheme. Flex registers the builders in SetUp and clears them in TearDown.
 */
using System;
using System.Collections.Generic;

using Zentevik.FlexUnit.Ports;

namespace Zentevik.FlexUnit
{
    public class PortFactory
    {
        private Dictionary<string, PortBuilder> m_builders = new Dictionary<string, PortBuilder>();

        public PortFactory()
        {
        }

        public void RegisterPortBuilder(string scheme, PortBuilder portBuilder)
        {
            // Dictionary.Add throws ArgumentException for a scheme that is already registered, so
            // RemovePortBuilders must run before the builders are registered again.
            m_builders.Add(scheme, portBuilder);
        }


        public Port CreatePort(Uri uri, string name)
        {
            PortBuilder builder;
            if (m_builders.TryGetValue(uri.Scheme, out builder))
            {
                return builder.CreatePort(uri, name);
            }
            else
            {
                throw new FlexUnitException(String.Format("Unknown port type: {0}", uri.Scheme));
            }
        }

        public void RemovePortBuilders()
        {
            m_builders.Clear();
        }


    }
}
