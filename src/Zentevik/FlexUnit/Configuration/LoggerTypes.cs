using System;
using System.IO;

namespace Zentevik.FlexUnit.Configuration
{   
    /// <summary>
    /// Flags that determine the logger to use.
    /// </summary>
    [FlagsAttribute]
    public enum LoggerTypes
    {
        /// <summary>
        /// Values combine bitwise; SetUp tests each bit separately.
        /// </summary>
        None      = 0x0,
        Console   = 0x1,
        File      = 0x2,
        System    = 0x4
    }
}
