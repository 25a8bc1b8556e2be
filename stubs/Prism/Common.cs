// Stand-in for Prism.Common of Prism 8 (Prism.Core): ParametersBase, the key/value store behind
// dialog and navigation parameters.
namespace Prism.Common
{
    /// <summary>
    /// Values by key (case-sensitive); a missing key or a value of another type reads as default.
    /// </summary>
    public abstract class ParametersBase
    {
        private readonly Dictionary<string, object> _entries = new Dictionary<string, object>();

        public void Add(string key, object value)
        {
            _entries.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return _entries.ContainsKey(key);
        }

        public T GetValue<T>(string key)
        {
            TryGetValue(key, out T value);
            return value;
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            if (_entries.TryGetValue(key, out var entry) && entry is T typed)
            {
                value = typed;
                return true;
            }
            value = default;
            return false;
        }
    }
}
