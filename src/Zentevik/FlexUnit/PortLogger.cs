/*
 * Subscribes to a port's sent and received events and logs each command at Info level. Each entry
 * is a tab-separated line of port name, direction and command text.
 */
using System;

using FlexUnit.Logging;
using Zentevik.FlexUnit.Ports;

namespace Zentevik.FlexUnit
{
    public class PortLogger
    {
        private Logger m_logger;

        public PortLogger(Logger logger)
        {
            m_logger = logger;
        }

        /// <summary>
        /// Each call adds another pair of handlers, so registering the same port twice logs each of
        /// its commands twice.
        /// </summary>
        public void RegisterPort(Port port)
        {
            port.CommandReceived += new EventHandler<CommandEventArgs>(ProcessCommandReceivedEvent);
            port.CommandSent += new EventHandler<CommandEventArgs>(ProcessCommandSentEvent);
        }

        private void ProcessCommandReceivedEvent(object sender, CommandEventArgs e)
        {
            // The cast expects the raising Port as sender; any other sender type throws
            // InvalidCastException.
            Port port = (Port)sender;
            m_logger.Log(LogLevel.Info, String.Format("{0}\tReceive\t{1}", port.Name, e.Command));
        }

        private void ProcessCommandSentEvent(object sender, CommandEventArgs e)
        {
            Port port = (Port)sender;
            m_logger.Log(LogLevel.Info, String.Format("{0}\tSend\t{1}", port.Name, e.Command));
        }

    }
}
