using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    /// <summary>
    /// An event whose listeners are registered under a key, so a listener is replaced or removed
    /// by its key rather than by its delegate. Listeners are called in the order they were first
    /// added.
    /// </summary>
    public class KeyedEventProcessor<TArgs>
    {
        private readonly List<KeyValuePair<string, Action<object, TArgs>>> _listeners = new List<KeyValuePair<string, Action<object, TArgs>>>();

        /// <summary>
        /// A listener already registered under key is replaced in place.
        /// </summary>
        public void AddListener(string key, Action<object, TArgs> listener)
        {
            int index = _listeners.FindIndex(x => x.Key == key);
            if (index >= 0)
                _listeners[index] = new KeyValuePair<string, Action<object, TArgs>>(key, listener);
            else
                _listeners.Add(new KeyValuePair<string, Action<object, TArgs>>(key, listener));
        }

        /// <summary>
        /// An unknown key changes nothing.
        /// </summary>
        public void RmvListener(string key)
        {
            _listeners.RemoveAll(x => x.Key == key);
        }

        /// <summary>
        /// Calls every listener with sender and args. The listeners are read first, so a listener
        /// may add or remove listeners while it runs.
        /// </summary>
        public void RaiseEvents(object sender, TArgs args)
        {
            foreach (var listener in _listeners.ToList())
            {
                listener.Value(sender, args);
            }
        }
    }
}
