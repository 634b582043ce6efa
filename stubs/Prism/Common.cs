// Stand-in for Prism.Core (Prism.Common): only the members this tree calls.
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace Prism.Common
{
    /// <summary>Key/value parameters passed to navigation targets and dialogs.</summary>
    public interface IParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        int Count { get; }
        IEnumerable<string> Keys { get; }
        T GetValue<T>(string key);
        IEnumerable<T> GetValues<T>(string key);
        bool TryGetValue<T>(string key, out T value);
        object this[string key] { get; }
    }

    /// <summary>An ordered list of parameters; a key may stand more than once.</summary>
    public abstract class ParametersBase : IParameters
    {
        private readonly List<KeyValuePair<string, object>> _entries = new();

        protected ParametersBase() { }

        /// <summary>Reads "?a=1&amp;b=2" (or "a=1&amp;b=2").</summary>
        protected ParametersBase(string query)
        {
            if (string.IsNullOrWhiteSpace(query)) return;
            foreach (var pair in query.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var at = pair.IndexOf('=');
                var key = Uri.UnescapeDataString(at < 0 ? pair : pair[..at]);
                var value = at < 0 ? "" : Uri.UnescapeDataString(pair[(at + 1)..]);
                _entries.Add(new KeyValuePair<string, object>(key, value));
            }
        }

        public object this[string key]
        {
            get
            {
                foreach (var e in _entries)
                    if (string.Equals(e.Key, key, StringComparison.Ordinal)) return e.Value;
                return null;
            }
        }

        public int Count => _entries.Count;
        public IEnumerable<string> Keys => _entries.Select(e => e.Key);

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        public bool ContainsKey(string key) => _entries.Any(e => string.Equals(e.Key, key, StringComparison.Ordinal));

        /// <summary>
        /// When an entry's value cannot be converted, this stub skips it, looks on through later
        /// entries with the same key, and gives default if none converts; the extension GetValue
        /// below works the same way. Prism's GetValue instead stops at the first entry whose key
        /// matches and throws InvalidCastException if that value cannot be converted.
        /// </summary>
        public T GetValue<T>(string key)
        {
            foreach (var e in _entries)
                if (string.Equals(e.Key, key, StringComparison.Ordinal) && ParametersExtensions.TryConvert(e.Value, out T value))
                    return value;
            return default;
        }

        public IEnumerable<T> GetValues<T>(string key)
        {
            var values = new List<T>();
            foreach (var e in _entries)
                if (string.Equals(e.Key, key, StringComparison.Ordinal) && ParametersExtensions.TryConvert(e.Value, out T value))
                    values.Add(value);
            return values;
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var e in _entries)
                if (string.Equals(e.Key, key, StringComparison.Ordinal) && ParametersExtensions.TryConvert(e.Value, out value))
                    return true;
            value = default;
            return false;
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString()
            => _entries.Count == 0 ? "" : "?" + string.Join("&", _entries.Select(e =>
                Uri.EscapeDataString(e.Key) + "=" + Uri.EscapeDataString(e.Value?.ToString() ?? "")));
    }

    public static class ParametersExtensions
    {
        public static T GetValue<T>(this IEnumerable<KeyValuePair<string, object>> parameters, string key)
        {
            foreach (var e in parameters)
                if (string.Equals(e.Key, key, StringComparison.Ordinal) && TryConvert(e.Value, out T value))
                    return value;
            return default;
        }

        public static bool TryGetValue<T>(this IEnumerable<KeyValuePair<string, object>> parameters, string key, out T value)
        {
            foreach (var e in parameters)
                if (string.Equals(e.Key, key, StringComparison.Ordinal) && TryConvert(e.Value, out value))
                    return true;
            value = default;
            return false;
        }

        public static IEnumerable<T> GetValues<T>(this IEnumerable<KeyValuePair<string, object>> parameters, string key)
        {
            var values = new List<T>();
            foreach (var e in parameters)
                if (string.Equals(e.Key, key, StringComparison.Ordinal) && TryConvert(e.Value, out T value))
                    values.Add(value);
            return values;
        }

        public static bool ContainsKey(this IEnumerable<KeyValuePair<string, object>> parameters, string key)
            => parameters.Any(e => string.Equals(e.Key, key, StringComparison.Ordinal));

        // A value given as a string (from a query) is converted to the asked type.
        internal static bool TryConvert<T>(object source, out T value)
        {
            if (source is T typed) { value = typed; return true; }
            if (source == null)
            {
                value = default;
                return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
            }
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            try
            {
                if (target.IsEnum && source is string s) { value = (T)Enum.Parse(target, s); return true; }
                var converter = TypeDescriptor.GetConverter(target);
                if (source is string text && converter.CanConvertFrom(typeof(string)))
                {
                    value = (T)converter.ConvertFrom(null, CultureInfo.InvariantCulture, text);
                    return true;
                }
                if (source is IConvertible)
                {
                    value = (T)Convert.ChangeType(source, target, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception) { }
            value = default;
            return false;
        }
    }
}
