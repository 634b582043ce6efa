/*
 * Stores untyped values by key in a static dictionary, so every instance shares one store for the
 * life of the process. Get returns a stored value of the asked type, otherwise tries
 * Convert.ChangeType and falls back to defaultValue.
 */
using System;
using System.Collections.Generic;

namespace FendeVio.Core.Services
{
    public class SessionSettings
    {
        private static readonly Dictionary<string, object?> _settings = new Dictionary<string, object?>();

        public T? Get<T>(string key, T? defaultValue = default)
        {
            if (_settings.TryGetValue(key, out object? value))
            {
                // A stored int 5 read as double goes through ChangeType and gives 5.0; a stored
                // "abc" read as int fails and gives defaultValue.
                if (value is T typedValue)
                {
                    return typedValue;
                }

                try
                {
                    return (T?)Convert.ChangeType(value, typeof(T));
                }
                catch
                {
                    // A stored null also ends here for non-nullable value types, because
                    // ChangeType cannot convert it.
                    return defaultValue;
                }
            }

            return defaultValue;
        }

        public void Set<T>(string key, T? value) => _settings[key] = value;

        public bool Remove(string key) => _settings.Remove(key);

        public bool Contains(string key) => _settings.ContainsKey(key);

        public void Clear() => _settings.Clear();

        public int Count => _settings.Count;
    }
}
