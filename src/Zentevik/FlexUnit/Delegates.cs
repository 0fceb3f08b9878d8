using Zentevik.FlexUnit.Ports;

namespace Zentevik.FlexUnit
{
    /// <summary>
    /// Represents the return value of a <see cref="CommandFilterDelegate"/>.
    /// </summary>
    /// <remarks>
    /// This can either be 'block', which halts the RCP command from beeing sent or 'pass', which
    /// lets it through.
    /// </remarks>
    public enum FilterResult
    {
        /// <summary>
        /// Blocks a RCP command from beeing sent to the hardare framework.
        /// </summary>
        Block = 0,

        /// <summary>
        /// Passes a RCP command to be sent to the hardware framework.
        /// </summary>
        Pass = 1
    }





    /// <summary>
    /// Specifies a delegate that can filter a RCP command.
    /// </summary> 
    /// <param name="cmd">The command to be filtered.</param>
    /// <param name="port">The port the command belongs to.</param>
    /// <returns>
    /// Returns <see cref="FilterResult.Block"/> to block the command or <see cref="FilterResult.Pass"/> to let it through.
    /// </returns>
    /// <seealso cref="Flex.CommandFilter"/>
    public delegate FilterResult CommandFilterDelegate(Command cmd, Port port);



    /// <summary>
    /// Specifies a delegate that can catch all outgoing (and incoming) RCP commands.
    /// </summary>
    /// <param name="cmd">The command to catch.</param>
    /// <param name="port">The port the command belongs to.</param>
    /// <seealso cref="Flex.CommandHook"/>
    public delegate void CommandHookDelegate(Command cmd, Port port);
}
