// Stand-in for the backend's external sign-in (api/TokenAuth/...Heutink): the provider is a plain
// stand-in whose code is the email address of the account it signed in.
using System;
using System.Collections.Generic;
using System.Linq;
using Ralvavik.Belnetix.Moo;

namespace StandIn.Server
{
    public partial class Store
    {
        /// <summary>The provider's email address by the cache key of a pending school choice.</summary>
        public Dictionary<string, string> ExternalSignIns { get; } = new Dictionary<string, string>();
    }

    public partial class TokenAuthController
    {
        public MooExternalLoginProviderInfoModel GetExternalAuthenticationProviderHeutink()
        {
            return new MooExternalLoginProviderInfoModel
            {
                ClientId = "belnetix-app",
                LoginUrl = _session.BaseUrl + "external/signin",
                TokenUrl = _session.BaseUrl + "external/token"
            };
        }

        /// <summary>
        /// Signs in the provider's account at its only school; with accounts at several schools it
        /// lists them to choose from, with none it answers TenantUnknown.
        /// </summary>
        public MooExternalAuthenticateResultModel ExternalAuthenticateHeutinkOrganisation(MooExternalAuthenticateModel model)
        {
            var users = ExternalUsers(model.ProviderAccessCode);
            if (users.Count != 1)
            {
                return users.Count == 0 ? new MooExternalAuthenticateResultModel { TenantUnknown = true } : ChooseSchool(model.ProviderAccessCode, users);
            }

            return SignIn(users[0]);
        }

        /// <summary>Signs in at the school chosen from the list that the cache key stands for.</summary>
        public MooExternalAuthenticateResultModel ExternalAuthenticateHeutink(MooExternalAuthenticateModel model)
        {
            _store.ExternalSignIns.TryGetValue(model.CacheKey ?? "", out var email);
            var user = ExternalUsers(email).FirstOrDefault(u => OrganisationKey(u.TenantId.Value) == model.ChosenOrganisationKey);
            if (user == null)
            {
                return new MooExternalAuthenticateResultModel { TenantUnknown = true };
            }

            _store.ExternalSignIns.Remove(model.CacheKey);
            return SignIn(user);
        }

        private List<User> ExternalUsers(string email)
        {
            return _store.Users.Where(u => !string.IsNullOrEmpty(email) && string.Equals(u.EmailAddress, email, StringComparison.OrdinalIgnoreCase)
                && _store.Tenants.Any(t => t.Id == u.TenantId && t.IsActive)).ToList();
        }

        private MooExternalAuthenticateResultModel ChooseSchool(string email, List<User> users)
        {
            var cacheKey = Guid.NewGuid().ToString("N");
            _store.ExternalSignIns[cacheKey] = email;
            return new MooExternalAuthenticateResultModel
            {
                CacheKey = cacheKey,
                Organisations = users.Select(u => new MooOrganisationModel
                {
                    Key = OrganisationKey(u.TenantId.Value),
                    Name = _store.Tenants.First(t => t.Id == u.TenantId).Name
                }).ToList()
            };
        }

        private MooExternalAuthenticateResultModel SignIn(User user)
        {
            var tokens = (dynamic)IssueTokens(user);
            return new MooExternalAuthenticateResultModel { AccessToken = tokens.accessToken, RefreshToken = tokens.refreshToken };
        }

        private static Guid OrganisationKey(int tenantId)
        {
            return new Guid(tenantId, 0, 0, new byte[8]);
        }
    }
}
