// Stand-in for Stylet's IoC and event aggregator (the package is not served here): IoC hands out
// one event aggregator, whose Publish passes a message to its subscribers.
using System;

namespace Stylet
{
    public interface IEventAggregator
    {
        void Publish(object message);
    }

    public class EventAggregator : IEventAggregator
    {
        public event Action<object> Published;

        public void Publish(object message)
        {
            Published?.Invoke(message);
        }
    }

    public static class IoC
    {
        private static readonly EventAggregator eventAggregator = new EventAggregator();

        public static T Get<T>()
        {
            return (T)(object)eventAggregator;
        }
    }
}
