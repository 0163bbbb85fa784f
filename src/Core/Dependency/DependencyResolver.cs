/*
 * Gives static access to the ABP container held by the application bootstrapper. Each call reads
 * the bootstrapper anew, so it works only after that bootstrapper exists.
 */
using System;
using Abp.Dependency;

namespace Ralvavik.Belnetix.Core.Dependency
{
    public static class DependencyResolver
    {
        public static IIocManager IocManager => ApplicationBootstrapper.AbpBootstrapper.IocManager;

        public static T Resolve<T>()
        {
            return IocManager.Resolve<T>();
        }

        public static object Resolve(Type type)
        {
            return IocManager.Resolve(type);
        }
    }
}
