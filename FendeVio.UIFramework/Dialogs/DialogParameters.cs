using System;
using System.Collections.Generic;

namespace FendeVio.UIFramework.Dialogs
{
    /// <summary>
    /// Named values handed to a dialog's view model. A missing key reads as null (or the type's
    /// default through GetValue).
    /// </summary>
    public class DialogParameters
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public object this[string key]
        {
            get => values.TryGetValue(key, out var value) ? value : null;
            set => values[key] = value;
        }

        public DialogParameters Add(string key, object value)
        {
            values[key] = value;
            return this;
        }

        public bool ContainsKey(string key) => values.ContainsKey(key);

        /// <summary>
        /// The value under key as T: default(T) when the key is missing or holds null; a value of
        /// another convertible type is converted; anything else throws InvalidCastException.
        /// </summary>
        public T GetValue<T>(string key)
        {
            if (!values.TryGetValue(key, out var value) || value == null)
                return default(T);

            if (value is T typed)
                return typed;

            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                return (T)Convert.ChangeType(value, target);

            return (T)value;
        }
    }
}
