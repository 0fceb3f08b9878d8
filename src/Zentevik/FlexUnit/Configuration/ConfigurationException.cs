namespace Zentevik.FlexUnit.Configuration
{
    /// <summary>
    /// Thrown when the test configuration cannot be loaded.
    /// </summary>
    public class ConfigurationException : FlexUnitException
    {
        public ConfigurationException(string message) : base(message)
        {
        }
    }
}
