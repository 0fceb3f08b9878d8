using System.Collections.Generic;

namespace Zentevik.FlexUnit
{
    /// <summary>
    /// Ordered chain of hooks run for each sent and received command in the order they were added.
    /// </summary>
    public class CommandHook
    {
        private LinkedList<CommandHookDelegate> delegatesHook = new LinkedList<CommandHookDelegate>();

        /// <summary>
        /// Add a new CommandHookDelegate to the hooks chain.
        /// </summary>
        public static CommandHook operator +(CommandHook chain, CommandHookDelegate delegateHook)
        {
            chain.delegatesHook.AddLast(delegateHook);
            return chain;
        }

        /// <summary>
        /// Removes a CommandHookDelegate from the hooks chain.
        /// </summary>
        public static CommandHook operator -(CommandHook chain, CommandHookDelegate delegateHook)
        {
            // Removes only the first matching occurrence.
            chain.delegatesHook.Remove(delegateHook);
            return chain;
        }

        /// <summary>
        /// Removes all CommandHookDelegates from the list.
        /// </summary>
        internal void Clear()
        {
            delegatesHook.Clear();
        }

        /// <summary>
        /// Invokes all its delegates.
        /// </summary>
        internal void Invoke(Command cmd, Port port)
        {
            foreach (CommandHookDelegate hook in delegatesHook)
            {
                // An exception in one hook stops the later hooks and reaches the caller of
                // Flex.Send or Flex.Receive.
                hook(cmd, port);
            }
        }
    }
}
