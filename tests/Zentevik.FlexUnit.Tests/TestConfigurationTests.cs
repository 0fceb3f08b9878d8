/*
 * Checks that TestConfiguration parses flexconfig files written into a temporary folder, including
 * nested Include files, and that bad input raises FlexUnitException types. Each test writes files
 * through the TempFolder, builds the configuration from the top-level path, then checks parsed
 * values or the thrown exception.
 */
using System;
using System.IO;
using Xunit;
using Zentevik.FlexUnit.Configuration;

namespace Zentevik.FlexUnit.Tests
{
    public class TestConfigurationTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own folder, released
        /// in Dispose.
        /// </summary>
        private readonly TempFolder folder = new TempFolder();

        public void Dispose()
        {
            folder.Dispose();
        }

        [Fact]
        public void ReadsItemsAndRelativeInclude()
        {
            Directory.CreateDirectory(Path.Combine(folder.Path, "bench"));
            // The included file sits under bench, so "bench/ports.flexconfig" resolves relative to
            // test.flexconfig's folder.
            folder.Write("bench/ports.flexconfig", "Port[Dev] = tcp://127.0.0.1:7001?timeout=500");
            // The leading # line and the indented Include show that comment lines and leading
            // spaces are accepted.
            string path = folder.Write("test.flexconfig",
                "# the bench", "Port[Loop] = dummy:", "DefaultPort = Loop", "Timeout = 250",
                "Logging = Console,File", "  Include bench/ports.flexconfig");

            TestConfiguration configuration = new TestConfiguration(path);

            Assert.Equal("dummy:", configuration.Ports["Loop"]);
            Assert.Equal("tcp://127.0.0.1:7001?timeout=500", configuration.Ports["Dev"]);
            Assert.Equal("Loop", configuration.DefaultPort);
            Assert.Equal(250, configuration.Timeout);
            Assert.Equal(LoggerTypes.Console | LoggerTypes.File, configuration.Loggers);
        }

        [Fact]
        public void RepeatedItemNamesTheFileAndLine()
        {
            folder.Write("included.flexconfig", "# again", "Timeout = 5");
            string path = folder.Write("test.flexconfig", "Timeout = 1", "Include included.flexconfig");

            InvalidConfigurationItemException e =
                Assert.Throws<InvalidConfigurationItemException>(() => new TestConfiguration(path));

            Assert.Contains("\"Timeout\"", e.Message);
            Assert.Contains("included.flexconfig, line 2", e.Message);
        }

        [Theory]
        [InlineData("Logging = Console,Printer", typeof(ConfigurationException))]
        [InlineData("Colour = red", typeof(InvalidConfigurationItemException))]
        [InlineData("Port = dummy:", typeof(InvalidConfigurationItemException))]
        public void InvalidItemIsAFlexUnitException(string line, Type expected)
        {
            string path = folder.Write("test.flexconfig", line);

            // ThrowsAny accepts any subclass, and IsType then requires the exact expected type.
            FlexUnitException e = Assert.ThrowsAny<FlexUnitException>(() => new TestConfiguration(path));

            Assert.IsType(expected, e);
        }
    }
}
