using System.Globalization;
using Ralvavik.Belnetix.ApiClient;

namespace Ralvavik.Belnetix.Localization
{
    /// <summary>
    /// Translates a key with the localization values of the user configuration; a key with no
    /// value there is shown as it is.
    /// </summary>
    public static class L
    {
        public static string Localize(string text)
        {
            var sources = UserConfigurationManager.Configuration?.Localization?.Values;
            if (text == null || sources == null)
            {
                return text;
            }

            foreach (var source in sources.Values)
            {
                if (source != null && source.TryGetValue(text, out var value) && value != null)
                {
                    return value;
                }
            }

            return text;
        }

        public static string Localize(string text, params object[] args)
        {
            var localized = Localize(text);
            return args == null || args.Length == 0 ? localized : string.Format(CultureInfo.CurrentCulture, localized, args);
        }
    }
}
