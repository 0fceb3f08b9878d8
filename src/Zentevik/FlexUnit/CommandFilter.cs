using System.Collections.Generic;
 
namespace Zentevik.FlexUnit
{
    /// <summary>
    /// Ordered chain that stops at the first filter returning Block.
    /// </summary>
    public class CommandFilter
    {
        private LinkedList<CommandFilterDelegate> delegatesFilter = new LinkedList<CommandFilterDelegate>();

        /// <summary>
        /// Add a new CommandFilterDelegate to the filters chain.
        /// </summary>
        public static CommandFilter operator +(CommandFilter chain, CommandFilterDelegate delegateFilter)
        {
            // The same delegate may be added twice and will then run twice.
            chain.delegatesFilter.AddLast(delegateFilter);
            return chain;
        }

        /// <summary>
        /// Removes a CommandFilterDelegate from the filters chain.
        /// </summary>
        public static CommandFilter operator -(CommandFilter chain, CommandFilterDelegate delegateFilter)
        {
            // LinkedList.Remove drops only the first matching entry, so a delegate added twice
            // must be removed twice.
            chain.delegatesFilter.Remove(delegateFilter);
            return chain;
        }

        /// <summary>
        /// Removes all CommandFilterDelegates from the list.
        /// </summary>
        public void Clear()
        {
            delegatesFilter.Clear();
        }
        
        /// <summary>
        /// Tries to invoke its delegates.
        /// </summary>
        public FilterResult Filter(Command cmd, Port port)
        {
            // Filters run in the order they were added; an empty chain always passes.
            foreach (CommandFilterDelegate delegateFilter in delegatesFilter) 
            {
                if (delegateFilter(cmd, port) == FilterResult.Block)
                {
                    return FilterResult.Block;
                }               
            }
            
            return FilterResult.Pass;
        }
    }
}
