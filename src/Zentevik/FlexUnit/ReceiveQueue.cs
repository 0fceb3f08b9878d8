/*
 * Buffers commands raised by a port's CommandReceived event and lets a caller wait up to a timeout
 * for the oldest one. The handler and Receive share the queue under one lock and signal through
 * Monitor.Pulse.
 */
using System;
using System.Collections.Generic;
using System.Threading;


using Zentevik.FlexUnit;

namespace Zentevik.FlexUnit
{

    public class ReceiveQueue
    {


        private object m_queueLock = new object();

        private Queue<Command> m_queue = new Queue<Command>();



        public ReceiveQueue(Port port)
        {
            port.CommandReceived += new EventHandler<CommandEventArgs>(ProcessCommandReceivedEvent);
        }



        /// <summary>
        /// Returns the oldest queued command, or null if none arrived before the timeout; a timeout
        /// of 0 returns at once.
        /// </summary>
        public Command Receive(int timeout)
        {
            Command command = null;

            lock (m_queueLock)
            {
                if (m_queue.Count == 0)
                {
                    // Wait releases the lock while blocked so the handler can enqueue. The count
                    // is checked again afterwards because Wait also returns on timeout.
                    System.Threading.Monitor.Wait(m_queueLock, timeout);
                }
                if (m_queue.Count > 0)
                {
                    command = m_queue.Dequeue();
                }
            }

            return command;
        }

        private void ProcessCommandReceivedEvent(object sender, CommandEventArgs e)
        {
            lock (m_queueLock)
            {
                m_queue.Enqueue(e.Command);
                // Pulse wakes one waiting receiver.
                Monitor.Pulse(m_queueLock);
            }
        }

    }

}
