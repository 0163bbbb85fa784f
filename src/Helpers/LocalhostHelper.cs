using System;
using Ralvavik.Belnetix.ApiClient;

namespace Ralvavik.Belnetix.Helpers
{
    public static class LocalhostHelper
    {
        /// <summary>
        /// The server builds picture and file addresses from its own host name, which is
        /// "localhost" on a development server; the phone reaches that server at the API address
        /// instead. Such an address gets the API address's scheme, host and port; any other text
        /// is returned unchanged.
        /// </summary>
        public static string ChangeLocalHost(this string url)
        {
            if (string.IsNullOrEmpty(url)
                || !Uri.TryCreate(url, UriKind.Absolute, out var uri)
                || !uri.IsLoopback
                || !Uri.TryCreate(ApiUrlConfig.BaseUrl, UriKind.Absolute, out var apiUri))
            {
                return url;
            }

            return new UriBuilder(uri) { Scheme = apiUri.Scheme, Host = apiUri.Host, Port = apiUri.Port }.Uri.AbsoluteUri;
        }
    }
}
