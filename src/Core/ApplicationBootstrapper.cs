using Abp;
using Abp.Modules;

namespace Ralvavik.Belnetix.Core
{
    /// <summary>
    /// Holds the Abp bootstrapper, whose container resolves the services and view models.
    /// </summary>
    public static class ApplicationBootstrapper
    {
        public static AbpBootstrapper AbpBootstrapper { get; private set; }

        public static void InitializeIfNeeds<TStartupModule>() where TStartupModule : AbpModule
        {
            if (AbpBootstrapper != null)
            {
                return;
            }

            AbpBootstrapper = AbpBootstrapper.Create<TStartupModule>();
            AbpBootstrapper.Initialize();
        }
    }
}
