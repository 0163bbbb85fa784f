// Stand-in for the Xamarin.Auth package: the external sign-in page is the text screen (StandIn.Screen), where the redirect URL the provider would hand back is typed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using StandIn;
using Xamarin.Auth;

namespace Xamarin.Auth
{
    public class Account
    {
        public Account(string username, IDictionary<string, string> properties)
        {
            Username = username;
            Properties = new Dictionary<string, string>(properties);
        }

        public string Username { get; set; }

        public Dictionary<string, string> Properties { get; }
    }

    public class AuthenticatorCompletedEventArgs : EventArgs
    {
        public AuthenticatorCompletedEventArgs(Account account)
        {
            Account = account;
        }

        public bool IsAuthenticated => Account != null;

        public Account Account { get; }
    }

    public class OAuth2Authenticator
    {
        private readonly string _state = Guid.NewGuid().ToString("N");

        public OAuth2Authenticator(string clientId, string clientSecret, string scope, Uri authorizeUrl, Uri redirectUrl, Uri accessTokenUrl)
        {
            ClientId = clientId;
            Scope = scope;
            AuthorizeUrl = authorizeUrl;
            RedirectUrl = redirectUrl;
            AccessTokenUrl = accessTokenUrl;
        }

        public string ClientId { get; }
        public string Scope { get; }
        public Uri AuthorizeUrl { get; }
        public Uri RedirectUrl { get; }
        public Uri AccessTokenUrl { get; }

        public event EventHandler<AuthenticatorCompletedEventArgs> Completed;

        public Dictionary<string, string> CreateRequestQueryParameters(IDictionary<string, string> customQueryParameters = null)
        {
            var parameters = new Dictionary<string, string>
            {
                { "client_id", ClientId },
                { "redirect_uri", RedirectUrl.OriginalString },
                { "response_type", "code" },
                { "scope", Scope },
                { "state", _state }
            };
            foreach (var parameter in customQueryParameters ?? new Dictionary<string, string>())
            {
                parameters[parameter.Key] = parameter.Value;
            }

            return parameters;
        }

        /// <summary>
        /// The provider's redirect arrived: its query values become the account's properties.
        /// </summary>
        public void OnPageLoading(Uri url)
        {
            var query = HttpUtility.ParseQueryString(url.Query);
            var properties = query.AllKeys.Where(k => k != null).ToDictionary(k => k, k => query[k]);
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(new Account(null, properties)));
        }

        public void OnCancelled()
        {
            Completed?.Invoke(this, new AuthenticatorCompletedEventArgs(null));
        }
    }
}

namespace Xamarin.Auth.Presenters
{
    public class OAuthLoginPresenter
    {
        /// <summary>
        /// Raised with the redirect URL after Completed, as the phone's redirect handler would
        /// hand it to the app; the platform stand-in hooks it.
        /// </summary>
        public static Action<Uri> Redirected;

        public void Login(OAuth2Authenticator authenticator)
        {
            _ = LoginAsync(authenticator);
        }

        /// <summary>
        /// Shows the sign-in address and takes the redirect URL, or only the code, that the
        /// provider would send back; a blank answer cancels.
        /// </summary>
        private static async Task LoginAsync(OAuth2Authenticator authenticator)
        {
            var query = string.Join("&", authenticator.CreateRequestQueryParameters().Select(p => $"{p.Key}={Uri.EscapeDataString(p.Value ?? "")}"));
            var answer = (await Screen.Ask($"[sign-in] {authenticator.AuthorizeUrl}?{query}\n  type the redirect URL ({authenticator.RedirectUrl}?code=...) or the code (blank to cancel)"))?.Trim();
            if (string.IsNullOrEmpty(answer))
            {
                authenticator.OnCancelled();
                return;
            }

            if (!Uri.TryCreate(answer, UriKind.Absolute, out var url))
            {
                url = new Uri($"{authenticator.RedirectUrl.OriginalString}?code={Uri.EscapeDataString(answer)}");
            }

            authenticator.OnPageLoading(url);
            Redirected?.Invoke(url);
        }
    }
}
