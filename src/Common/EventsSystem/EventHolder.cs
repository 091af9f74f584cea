namespace Common.EventsSystem
{
    /// <summary>
    /// One dispatcher per event enum.
    /// </summary>
    public static class EventHolder<TEvent>
    {
        public static EventDispatcher<TEvent> Dispatcher { get; } = new EventDispatcher<TEvent>();
    }
}
