namespace Storybook
{
    /// <summary>
    /// A listener of an EventPublisher: a method taking the event's arguments.
    /// </summary>
    public delegate void ListenerMethod();
    public delegate void ListenerMethod<T>(T arg);
    public delegate void ListenerMethod<T1, T2>(T1 arg1, T2 arg2);
    public delegate void ListenerMethod<T1, T2, T3>(T1 arg1, T2 arg2, T3 arg3);
}
