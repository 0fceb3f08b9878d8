/*
 * Checks the logger's level filter and message ids, and the two levels that cannot carry a
 * message. It also checks how file writers name their files and lay out their lines, and the
 * system logger that Flex.SetUp installs. The system test points Mono's event log at a temporary
 * folder through an environment variable and reads the entries back through EventLog.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using FlexUnit.Logging;
using FlexUnit.Logging.LogWriters;
using Xunit;
using Zentevik.FlexUnit.Configuration;

namespace Zentevik.FlexUnit.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void WarningLevelPassesErrorsAndWarningsThenDisposeClosesTheWriters()
        {
            CollectingWriter writer = new CollectingWriter();
            Logger logger = new Logger();
            // At Warning level, only error and warning messages pass, whether they come through
            // Error, Warning or Log.
            logger.LogLevel = LogLevel.Warning;
            logger.AddWriter(writer);
            logger.Error("e1");
            logger.Info("i");
            logger.Warning("w");
            logger.Debug("d");
            logger.Log(LogLevel.Error, "e2");
            // Dispose closes the added writer, so "closed" comes last.
            logger.Dispose();

            Assert.Equal(new[] { "e1", "w", "e2", "closed" }, writer.Lines);
            // The three written messages carry ids 0, 1 and 2, with no gaps left by the filtered
            // Info and Debug.
            Assert.Equal(new[] { 0, 1, 2 }, writer.Ids);
        }

        [Fact]
        public void NoneAndAllAreNoMessageLevels()
        {
            Logger logger = new Logger();
            try
            {
                // Log rejects None and All with ArgumentException.
                Assert.Throws<ArgumentException>(() => logger.Log(LogLevel.None, "x"));
                Assert.Throws<ArgumentException>(() => logger.Log(LogLevel.All, "x"));
            }
            finally
            {
                logger.Dispose();
            }
        }

        [Fact]
        public void FileWritersOnOnePathGetStampedNamesAndTabbedLines()
        {
            using (TempFolder folder = new TempFolder())
            {
                string path = Path.Combine(folder.Path, "bench.log");
                // Both writers must open within one second to share a stamp.
                while (DateTime.Now.Millisecond > 700) Thread.Sleep(10);
                // The stamp is built in the same form the file names are expected to carry.
                string stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);
                Logger logger = new Logger();
                FileLogWriter first = new FileLogWriter(path);
                // A second writer on the same path gets _1 before the extension instead of sharing
                // the first file.
                FileLogWriter second = new FileLogWriter(path);
                logger.AddWriter(first);
                logger.Info("hello");
                logger.Dispose();
                // second was never added to the logger, so Dispose does not close it and it is
                // closed here by hand.
                second.Close();

                Assert.Equal(Path.Combine(folder.Path, "bench_" + stamp + ".log"), first.FileName);
                Assert.Equal(Path.Combine(folder.Path, "bench_" + stamp + "_1.log"), second.FileName);
                // Each line is a date, a time with milliseconds and the message, separated by
                // tabs.
                string[] fields = Assert.Single(File.ReadAllLines(first.FileName)).Split('\t');
                Assert.Equal(3, fields.Length);
                // ParseExact throws, failing the test, unless the first two fields have exactly
                // this form.
                DateTime.ParseExact(fields[0] + " " + fields[1], "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
                Assert.Equal("hello", fields[2]);
            }
        }

        [Fact]
        public void SystemLoggerWritesUnderTheSingleSourceFlexUnit()
        {
            using (TempFolder folder = new TempFolder())
            {
                // The local: prefix followed by a folder sends Mono's event log to files in that
                // folder instead of the system's log.
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder.Path);
                try
                {
                    Flex.SetUp(new TestConfiguration { Loggers = LoggerTypes.System });
                    try
                    {
                        Flex.Log("first");
                        Flex.Log("second");
                    }
                    finally
                    {
                        Flex.TearDown();
                    }

                    // The entries are read after TearDown, once the logger has written and closed.
                    EventLogEntry[] entries = new EventLog("Application").Entries.Cast<EventLogEntry>().ToArray();
                    Assert.Equal(new[] { "FlexUnit", "FlexUnit" }, entries.Select(entry => entry.Source));
                    // Each message starts with its id and a dash, followed by the tag and the text
                    // that the writers receive.
                    Assert.Equal(new[] { "0 - # UserMessage #\tfirst", "1 - # UserMessage #\tsecond" },
                        entries.Select(entry => entry.Message));
                }
                finally
                {
                    // The variable is cleared so later code uses the default event log.
                    Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
                }
            }
        }
    }
}
