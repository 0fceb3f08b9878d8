using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Zentevik.FlexUnit.Configuration
{
  /// <summary>
  /// Defines the FlexUnit test configuration data.
  /// </summary>
  public class TestConfiguration
  {
    /// <summary>
    /// Defines configuration file keywords.
    /// </summary>
    private const string KEYWORD_INCLUDE = "Include";

    /// <summary>
    /// Defines configuration file item keys.
    /// </summary>
    private const string KEY_PORT        = "Port";
    /// <summary>
    /// The switch in Parse matches these keys case-sensitively.
    /// </summary>
    private const string KEY_TIMEOUT     = "Timeout";
    private const string KEY_DEFAULTPORT = "DefaultPort";
    private const string KEY_LOGGING     = "Logging";

    /// <summary>
    /// The configuration file items in unparsed form.
    /// </summary>
    private Dictionary<string, string> entries = new Dictionary<string, string>();

    /// <summary>
    /// The configuration file ports items.
    /// </summary>
    private Dictionary<string, string> ports = new Dictionary<string, string>();

    /// <summary>
    /// The timeout to use when waiting for a command.
    /// </summary>
    private int? timeout = null;

    /// <summary>
    /// The name of the default port.
    /// </summary>
    private string defaultPort;

    /// <summary>
    /// The configured loggers.
    /// </summary>
    private LoggerTypes loggers;

    /// <summary>
    /// Initializes an empty test configuration.
    /// </summary>
    public TestConfiguration()
    {
    }

    /// <summary>
    /// Initializes a new instance of the TestConfiguration class.
    /// </summary>
    /// <param name="path">The path of the file from which to load the configuration.</param>
    public TestConfiguration(string path)
    {
      // All files, including includes, are read into one entry table before anything is parsed. A
      // duplicate key anywhere fails during reading.
      ReadFile(path);
      Parse();
    }
    
    /// <summary>
    /// Gets the contents of the configuration's port item, indexed by port name.
    /// </summary>
    public Dictionary<string, string> Ports
    {
      get { return ports; }
      set { ports = value; }
    }

    /// <summary>
    /// Gets the contents of the configuration's timeout item.
    /// </summary>
    public int? Timeout
    {
      get { return timeout; }
      set { timeout = value; }
    }

    /// <summary>
    /// Gets the name of the default port. This is the port that is used when
    /// the test is run independent of the Flex verification environment.
    /// </summary>
    public string DefaultPort
    {
      get { return defaultPort; }
      set { defaultPort = value; }
    }

    /// <summary>
    /// Gets the configured loggers.
    /// </summary>
    public LoggerTypes Loggers
    {
      get { return loggers; }
      set { loggers = value; }
    }

    /// <summary>
    /// Reads the specified file.
    /// </summary>
    /// <param name="path">The path to the file of the file to read.</param>
    /// <exception cref="FlexUnitException">Thrown in case of an error.</exception>
    private void ReadFile(string path)
    {
      // Included files are resolved relative to the directory of this file
      string basePath = Path.GetDirectoryName(path);

      StreamReader sr;

      // Open the config file for reading. The using closes it on every path, also when a repeated
      // name or a failed include throws.
      using (sr = new StreamReader(path))
      if (sr != null)
      {
        // Parse the entries into name-value pairs.
        int lineCount = 0;

        for (string line;
          (line = sr.ReadLine()) != null;
          )
        {
          ++lineCount;
          // Trimming lets indented comments and Include lines be recognised.
          line = line.Trim();

          // Ignore empty rows and comments.
          if ((line.Length == 0) || line.StartsWith("#", StringComparison.Ordinal))
          {
            continue;
          }

          // Any line starting with "Include" is an include. For example, "Include common.cfg"
          // reads common.cfg.
          if ( line.StartsWith( KEYWORD_INCLUDE, StringComparison.Ordinal ) )
          {
            Include( line.Substring( KEYWORD_INCLUDE.Length ).Trim(), basePath );
            continue;
          }

          // Parse out the name and value.
          string[] pair = line.Split(new char[] { '=' }, 2);

          string name  = pair[0].Trim();
          string value;

          if (pair.Length < 2)
          {
            // A line without '=' defines its name with an empty value.
            value = "";
          }
          else
          {
            value = pair[1].Trim();
          }

          try
          {
            // Names are unique across the main file and all includes. The error reports the file
            // and line where the repeat was found.
            entries.Add(name, value);
          }
          catch (ArgumentException)
          {
            throw new InvalidConfigurationItemException(
              "Redefinition of configuration item \"" + name + "\"",
              path,
              lineCount);
          }
        }
      }
    }

    /// <summary>
    /// Include an external param file
    /// </summary>
    /// <param name="pathInclude">The next path to read</param>
    /// <param name="pathBase">The directory that a relative include path is based on</param>
    private void Include( string pathInclude, string pathBase )
    {
      // An absolute path is read directly, a relative one
      // is resolved against the including file's directory
      if ( Path.IsPathRooted( pathInclude ) )
      {
        ReadFile( pathInclude );
      }
      else
      {
        ReadFile( Path.Combine( pathBase, pathInclude ) );
      }
    }

    /// <summary>
    /// Parses the test configuration's raw items.
    /// </summary>
    /// <exception cref="FlexUnitException">Thrown in case of an error.</exception>
    private void Parse()
    {
      foreach (KeyValuePair<string, string> entry in entries)
      {
        string itemKey   = entry.Key;
        string itemValue = entry.Value;
        string itemId    = null;

        // Parse out the ID, if present.
        int subscriptStart = itemKey.IndexOf("[", StringComparison.Ordinal);
        // A '[' at position 0 is not treated as a subscript, so such a key falls through to the
        // invalid-item error.
        if (subscriptStart > 0)
        {
          if (! itemKey.EndsWith("]", StringComparison.Ordinal))
          {
            throw new InvalidConfigurationItemException(
              "Malformed configuration item \"" + itemKey + "\"");
          }
          // For "Port[A]", the length is 7 and '[' is at index 4, so the substring (5, 1) gives
          // "A". Spaces inside the brackets are trimmed.
          itemId = itemKey.Substring(subscriptStart + 1,
                                      itemKey.Length - subscriptStart - 2).Trim();
          // The text before '[' is not trimmed, so "Port [A]" yields the key "Port " and is
          // rejected.
          itemKey = itemKey.Substring(0, subscriptStart);
        }

        // Parse out the item value.
        switch (itemKey)
        {
          case KEY_PORT:
            if (itemId == null)
            {
              throw new InvalidConfigurationItemException(
                "Malformed configuration item \"" + itemKey + "\"");
            }
            // "Port[A]" and "Port[ A ]" are different entries with the same ID, so the one
            // enumerated last wins.
            ports[itemId] = itemValue;
            break;
          case KEY_TIMEOUT:
            // We use 'uint' here to ensure we don't end up negative, and a checked cast so a value
            // above int.MaxValue throws OverflowException instead of wrapping
            timeout = checked((int) uint.Parse(itemValue, CultureInfo.InvariantCulture));
            break;
          case KEY_DEFAULTPORT:
            defaultPort = itemValue;
            break;
          case KEY_LOGGING:
            // Resets first, so the result holds only the names listed on this line.
            loggers = LoggerTypes.None;

            // An empty value splits into one empty name, which Enum.Parse rejects, so Logging must
            // name at least one logger.
            string[] logUnits = itemValue.Split(',');

            foreach (string logUnit in logUnits)
            {
              try
              {
                loggers |= (LoggerTypes) Enum.Parse(typeof(LoggerTypes), logUnit);
              }
              catch (ArgumentException)
              {
                throw new ConfigurationException(itemValue + " is not a valid logger");
              }
            }
            break;
          default:
            // Unknown keys are errors, so a misspelt key stops loading instead of being ignored.
            throw new InvalidConfigurationItemException(
              "Invalid configuration item \"" + itemKey + "\"");
        }
      }
    }
  }
}
