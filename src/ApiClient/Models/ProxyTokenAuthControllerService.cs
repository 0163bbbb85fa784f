/*
 * Wraps the external sign-in endpoints under api/TokenAuth. Unlike the app-service proxies, these
 * paths are written out in full and sent through the injected AbpApiClient. They therefore carry
 * the current tenant header and any stored bearer token, like every other call, and their results
 * come back unwrapped from the server's envelope.
 */
using System.Threading.Tasks;
using Abp.Dependency;
using Ralvavik.Belnetix.Moo;

namespace Ralvavik.Belnetix.ApiClient.Models
{
    /// <summary>
    /// The token endpoints of the external sign-in provider.
    /// </summary>
    public class ProxyTokenAuthControllerService : ITransientDependency
    {
        private readonly AbpApiClient _apiClient;

        public ProxyTokenAuthControllerService(AbpApiClient apiClient)
        {
            _apiClient = apiClient;
        }

        public Task<MooExternalLoginProviderInfoModel> GetExternalAuthenticationProviderHeutink()
        {
            // A GET with no input, so no query string is added.
            return _apiClient.GetAsync<MooExternalLoginProviderInfoModel>("api/TokenAuth/GetExternalAuthenticationProviderHeutink");
        }

        public Task<MooExternalAuthenticateResultModel> ExternalAuthenticateHeutinkOrganisation(MooExternalAuthenticateModel model)
        {
            // The two authenticate calls differ only in endpoint; both post the model as a JSON
            // body.
            return _apiClient.PostAsync<MooExternalAuthenticateResultModel>("api/TokenAuth/ExternalAuthenticateHeutinkOrganisation", model);
        }

        public Task<MooExternalAuthenticateResultModel> ExternalAuthenticateHeutink(MooExternalAuthenticateModel model)
        {
            return _apiClient.PostAsync<MooExternalAuthenticateResultModel>("api/TokenAuth/ExternalAuthenticateHeutink", model);
        }
    }
}
