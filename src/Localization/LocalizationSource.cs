namespace Ralvavik.Belnetix.Localization
{
    /// <summary>
    /// Where a text is translated: the server's localization values, the app's own texts, or not
    /// at all.
    /// </summary>
    public enum LocalizationSource
    {
        RemoteTranslation,
        LocalTranslation,
        NoTranslation
    }
}
