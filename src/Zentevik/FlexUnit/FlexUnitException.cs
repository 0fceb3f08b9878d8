using System;

namespace Zentevik.FlexUnit
{
    /// <summary>
    /// Base of the errors that FlexUnit reports itself.
    /// </summary>
    public class FlexUnitException : Exception
    {
        public FlexUnitException(string message) : base(message)
        {
        }
    }
}
