namespace Common.FSM
{
    /// <summary>
    /// An allowed transition from one state to another.
    /// </summary>
    public sealed class FSMRule<TState>
    {
        public FSMRule(TState from, TState to)
        {
            From = from;
            To = to;
        }

        public TState From { get; }
        public TState To { get; }
    }
}
