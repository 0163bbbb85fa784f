using System;
using System.Collections.Generic;

namespace Ralvavik.Belnetix.Moo
{
    /// <summary>
    /// What the app needs to open the external provider's sign-in page.
    /// </summary>
    public class MooExternalLoginProviderInfoModel
    {
        public string ClientId { get; set; }

        public string LoginUrl { get; set; }

        public string TokenUrl { get; set; }
    }

    public class MooExternalAuthenticateModel
    {
        public string AuthProvider { get; set; }

        public string ProviderAccessCode { get; set; }

        public string ReturnUrl { get; set; }

        public bool SingleSignIn { get; set; }

        public bool IsOriginWebportal { get; set; }

        /// <summary>
        /// Set on the second call, with the school chosen from <see cref="MooExternalAuthenticateResultModel.Organisations"/>.
        /// </summary>
        public string CacheKey { get; set; }

        public Guid? ChosenOrganisationKey { get; set; }
    }

    public class MooExternalAuthenticateResultModel
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }

        public bool TenantUnknown { get; set; }

        /// <summary>
        /// Not null when the user must choose a school first.
        /// </summary>
        public List<MooOrganisationModel> Organisations { get; set; }

        public string CacheKey { get; set; }
    }

    public class MooOrganisationModel
    {
        public Guid Key { get; set; }

        public string Name { get; set; }
    }
}
