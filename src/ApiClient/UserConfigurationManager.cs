using System.Threading.Tasks;
using Abp.Web.Models.AbpUserConfiguration;
using Ralvavik.Belnetix.Core;
using Ralvavik.Belnetix.Core.Dependency;

namespace Ralvavik.Belnetix.ApiClient
{
    /// <summary>
    /// Loads the user configuration (permissions, settings, features, texts and the custom values
    /// such as the registration status) into the application context.
    /// </summary>
    public static class UserConfigurationManager
    {
        private static IApplicationContext ApplicationContext => DependencyResolver.Resolve<IApplicationContext>();

        /// <summary>
        /// Null until the container is up and the configuration is loaded.
        /// </summary>
        public static AbpUserConfigurationDto Configuration => ApplicationBootstrapper.AbpBootstrapper == null ? null : ApplicationContext.Configuration;

        public static async Task GetAsync()
        {
            var apiClient = DependencyResolver.Resolve<AbpApiClient>();
            ApplicationContext.Configuration = await apiClient.GetAsync<AbpUserConfigurationDto>("AbpUserConfiguration/GetAll");
        }

        public static async Task GetIfNeedsAsync()
        {
            if (Configuration == null)
            {
                await GetAsync();
            }
        }

        /// <summary>
        /// The registration status and group membership come with the configuration, so it is
        /// loaded again.
        /// </summary>
        public static Task UpdateUserRegistrationInfo()
        {
            return GetAsync();
        }
    }
}
