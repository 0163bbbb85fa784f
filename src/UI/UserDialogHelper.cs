/*
 * Shows alert and confirmation dialogs through the shared UserDialogs instance. The message text
 * is resolved by the private Localize switch according to the chosen LocalizationSource, which
 * defaults to RemoteTranslation. Titles and button captions always go through L.Localize, whatever
 * source the message uses. Warn, Error and Success differ only in their title key and do not wait
 * for the dialog to close, while Confirmation returns the task of the user's choice.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Ralvavik.Belnetix.Localization;
using static Ralvavik.Belnetix.Localization.L;

namespace Ralvavik.Belnetix.UI
{
    public static class UserDialogHelper
    {
        public static void Warn(string localizationKeyOrMessage, LocalizationSource localizationSource = LocalizationSource.RemoteTranslation)
        {
            UserDialogs.Instance.Alert(Localize(localizationKeyOrMessage, localizationSource), L.Localize("Warning"));
        }

        public static Task<bool> Confirmation(string localizationKeyOrMessage, LocalizationSource localizationSource = LocalizationSource.RemoteTranslation)
        {
            // The task completes with true when the user taps the Yes button and false when they
            // tap Cancel.
            return UserDialogs.Instance.ConfirmAsync(Localize(localizationKeyOrMessage, localizationSource), L.Localize("Warning"), L.Localize("Yes"), L.Localize("Cancel"));
        }

        public static void Error(string localizationKeyOrMessage, LocalizationSource localizationSource = LocalizationSource.RemoteTranslation)
        {
            UserDialogs.Instance.Alert(Localize(localizationKeyOrMessage, localizationSource), L.Localize("Error"));
        }

        public static void Success(string localizationKeyOrMessage, LocalizationSource localizationSource = LocalizationSource.RemoteTranslation)
        {
            UserDialogs.Instance.Alert(Localize(localizationKeyOrMessage, localizationSource), L.Localize("Success"));
        }

        /// <summary>
        /// RemoteTranslation uses L, LocalTranslation uses LocalTranslationHelper, and
        /// NoTranslation or any unlisted enum value returns the input unchanged. So a message that
        /// is already literal text must be passed with NoTranslation to avoid being treated as a
        /// key.
        /// </summary>
        private static string Localize(string localizationKeyOrMessage, LocalizationSource localizationSource = LocalizationSource.RemoteTranslation)
        {
            switch (localizationSource)
            {
                case LocalizationSource.RemoteTranslation:
                    return L.Localize(localizationKeyOrMessage);
                case LocalizationSource.LocalTranslation:
                    return LocalTranslationHelper.Localize(localizationKeyOrMessage);
                case LocalizationSource.NoTranslation:
                    return localizationKeyOrMessage;
                default:
                    return localizationKeyOrMessage;
            }
        }
    }
}
