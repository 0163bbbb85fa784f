using System.Threading.Tasks;
using Abp.Dependency;
using Ralvavik.Belnetix.ApiClient.Models;
using Ralvavik.Belnetix.Authorization.Accounts.Dto;

namespace Ralvavik.Belnetix.ApiClient
{
    /// <summary>
    /// Gets tokens from the server's token endpoints. A login only returns its result: the account
    /// service keeps it once the sign-in is finished.
    /// </summary>
    public class AccessTokenManager : IAccessTokenManager, ISingletonDependency
    {
        private readonly AbpApiClient _apiClient;
        private readonly AbpAuthenticateModel _authenticateModel;
        private readonly IApplicationContext _applicationContext;

        public AccessTokenManager(AbpApiClient apiClient, AbpAuthenticateModel authenticateModel, IApplicationContext applicationContext)
        {
            _apiClient = apiClient;
            _authenticateModel = authenticateModel;
            _applicationContext = applicationContext;
        }

        public AbpAuthenticateResultModel AuthenticateResult { get; set; }

        public bool IsUserLoggedIn => AuthenticateResult?.AccessToken != null;

        public string GetAccessToken()
        {
            return AuthenticateResult?.AccessToken;
        }

        /// <summary>
        /// Signs in at the school the model names (a reset link's), else at the chosen school. The
        /// model's school holds for that one sign-in.
        /// </summary>
        public Task<AbpAuthenticateResultModel> LoginAsync()
        {
            var tenantId = _authenticateModel.TenantId ?? _applicationContext.CurrentTenant?.TenantId;
            _authenticateModel.TenantId = null;
            return _apiClient.AuthenticateAsync<AbpAuthenticateResultModel>("api/TokenAuth/Authenticate", _authenticateModel, tenantId);
        }

        public Task<AbpAuthenticateResultModel> ConfirmationLinkLoginAsync(ActivateEmailInput input)
        {
            return _apiClient.AuthenticateAsync<AbpAuthenticateResultModel>("api/TokenAuth/ConfirmationLinkAuthenticate", input, null);
        }

        public void Logout()
        {
            AuthenticateResult = null;
        }
    }
}
