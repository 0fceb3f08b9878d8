namespace Zentevik.FlexUnit.Configuration
{
    /// <summary>
    /// Thrown for a configuration item that is malformed, unknown or defined twice.
    /// </summary>
    public class InvalidConfigurationItemException : ConfigurationException
    {
        public InvalidConfigurationItemException(string message) : base(message)
        {
        }

        /// <summary>
        /// The message names the file and the line where the item was found.
        /// </summary>
        public InvalidConfigurationItemException(string message, string path, int line)
            : base(string.Format("{0} in {1}, line {2}", message, path, line))
        {
        }
    }
}
