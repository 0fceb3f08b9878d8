using System;

namespace Zentevik.FlexUnit
{
    /// <summary>
    /// Flags that determine command behavior
    /// </summary>
    [Flags]
    public enum CommandOptions
    {
        /// <summary>
        /// No command specific behavior
        /// </summary>
        None = 0x0,

        /// <summary>
        /// Bit value, combinable with other options.
        /// </summary>
        Partial = 0x01
    }
}
