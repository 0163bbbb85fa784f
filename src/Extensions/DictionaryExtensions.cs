using System.Collections.Generic;

namespace Ralvavik.Belnetix.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Reads a flag from the configuration's custom values, which arrive as booleans or as
        /// text; a missing or unreadable value is false.
        /// </summary>
        public static bool GetBoolValue(this IDictionary<string, object> values, string key)
        {
            return values != null
                   && values.TryGetValue(key, out var value)
                   && value != null
                   && bool.TryParse(value.ToString(), out var result)
                   && result;
        }
    }
}
