using System;
using Xamarin.Auth;

namespace Ralvavik.Belnetix.Moo
{
    /// <summary>
    /// Holds the sign-in of the external provider while it runs, so that the platform project,
    /// which receives the provider's redirect, can hand it back to the app.
    /// </summary>
    public static class OAuthManager
    {
        public static OAuth2Authenticator Authenticator { get; set; }

        /// <summary>
        /// Raised with the redirect URL, which carries the provider's code.
        /// </summary>
        public static event EventHandler<Uri> OnAuthCompletedEvent;

        /// <summary>
        /// Called by the platform project when the provider redirects back to the app.
        /// </summary>
        public static void OnAuthCompleted(Uri redirectUrl)
        {
            OnAuthCompletedEvent?.Invoke(Authenticator, redirectUrl);
        }
    }
}
