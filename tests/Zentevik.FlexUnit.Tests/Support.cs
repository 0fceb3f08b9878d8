using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using FlexUnit.Logging;
using Xunit;
using Zentevik.FlexUnit.Configuration;

// Flex is static, so its tests must not run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zentevik.FlexUnit.Tests
{
    /// <summary>
    /// Keeps what a logger writes; Close adds the line "closed".
    /// </summary>
    class CollectingWriter : ILogWriter
    {
        public readonly List<string> Lines = new List<string>();
        public readonly List<int> Ids = new List<int>();

        public void Write(LogMessage message)
        {
            lock (Lines)
            {
                Lines.Add(message.Message);
                Ids.Add(message.Id);
            }
        }

        public void Close()
        {
            lock (Lines) Lines.Add("closed");
        }

        /// <summary>
        /// The logger writes on its own thread: logs a marker and returns the lines before it.
        /// </summary>
        public List<string> Flush()
        {
            string marker = "marker " + Guid.NewGuid();
            Flex.Log(marker);
            for (int i = 0; i < 100; ++i)
            {
                lock (Lines)
                {
                    int index = Lines.IndexOf("# UserMessage #\t" + marker);
                    if (index >= 0) return Lines.GetRange(0, index);
                }
                Thread.Sleep(20);
            }
            throw new TimeoutException("The logger wrote nothing.");
        }
    }

    /// <summary>
    /// Sets Flex up with the given ports ("NAME=URI") and receiving on; Dispose tears it down.
    /// </summary>
    class FlexSession : IDisposable
    {
        public readonly CollectingWriter Log = new CollectingWriter();

        public FlexSession(string defaultPort, params string[] ports)
        {
            TestConfiguration configuration = new TestConfiguration();
            foreach (string port in ports)
            {
                string[] pair = port.Split(new char[] { '=' }, 2);
                configuration.Ports[pair[0]] = pair[1];
            }
            configuration.DefaultPort = defaultPort;
            configuration.Timeout = 300;
            try
            {
                Flex.SetUp(configuration, true);
            }
            catch
            {
                Flex.TearDown();
                throw;
            }
            Flex.Logger.AddWriter(Log);
        }

        public void Dispose()
        {
            Flex.TearDown();
        }
    }

    /// <summary>
    /// A temporary folder, deleted on Dispose.
    /// </summary>
    class TempFolder : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
        }

        public string Write(string name, params string[] lines)
        {
            string path = System.IO.Path.Combine(Path, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
