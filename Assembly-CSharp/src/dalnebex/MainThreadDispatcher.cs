using System;
using System.Collections.Concurrent;

namespace dalnebex
{
    /// <summary>
    /// Carries work from the socket threads to the main thread, where Unity objects may be
    /// touched: Enqueue from any thread, DispatchAll on the main thread.
    /// </summary>
    public static class MainThreadDispatcher
    {
        static readonly ConcurrentQueue<Action> actions = new ConcurrentQueue<Action>();

        public static void Enqueue(Action action)
        {
            actions.Enqueue(action);
        }

        public static void DispatchAll()
        {
            while (actions.TryDequeue(out var action))
                action();
        }
    }
}
