namespace Ralvavik.Belnetix.Localization
{
    /// <summary>
    /// The app's own texts. The app ships no translation files, so a key is shown as it is.
    /// </summary>
    public static class LocalTranslationHelper
    {
        public static string Localize(string key)
        {
            return key;
        }
    }
}
