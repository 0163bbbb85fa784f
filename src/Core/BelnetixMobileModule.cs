using System.Reflection;
using Abp.AutoMapper;
using Abp.Modules;
using Ralvavik.Belnetix.ApiClient.Models;

namespace Ralvavik.Belnetix.Core
{
    /// <summary>
    /// Registers this assembly's services, proxies and view models by Abp's conventions.
    /// </summary>
    [DependsOn(typeof(AbpAutoMapperModule))]
    public class BelnetixMobileModule : AbpModule
    {
        public override void Initialize()
        {
            IocManager.RegisterAssemblyByConvention(typeof(BelnetixMobileModule).GetTypeInfo().Assembly);

            // One sign-in model, shared by the login screen, the account service and the token
            // manager.
            IocManager.Register<AbpAuthenticateModel>();
        }
    }
}
