/*
 * Each derived proxy only names a server method and picks a verb. The helpers here prefix the
 * service route and forward the call to AbpApiClient. The untyped Post, Put and Delete helpers
 * request object and drop whatever result comes back, so they finish once the server answers
 * without error. There is no untyped GetAsync and no typed DeleteAsync; a caller needing a delete
 * result calls ApiClient directly.
 */
using System.Threading.Tasks;
using Abp.Dependency;
using Ralvavik.Belnetix.Core.Dependency;

namespace Ralvavik.Belnetix.ApiClient
{
    /// <summary>
    /// Base of the proxies: Proxy{Name}AppService calls api/services/app/{Name}/{Method}.
    /// </summary>
    public abstract class ProxyAppServiceBase : ITransientDependency
    {
        /// <summary>
        /// Resolved from the container on every access rather than held in a field.
        /// </summary>
        protected AbpApiClient ApiClient => DependencyResolver.Resolve<AbpApiClient>();

        protected string ServiceUrl
        {
            get
            {
                // The container may hand out a subclass of the proxy; the name comes from the proxy.
                var type = GetType();
                while (!type.Name.EndsWith("AppService"))
                {
                    type = type.BaseType;
                }

                var name = type.Name;
                // The prefix and suffix are cut by length, not checked, so proxy class names must
                // start with "Proxy". Example: "ProxyMessageListAppService" has 26 characters, and
                // 26 − 5 − 10 = 11 characters taken from index 5 give "MessageList".
                name = name.Substring("Proxy".Length, name.Length - "Proxy".Length - "AppService".Length);
                return "api/services/app/" + name + "/";
            }
        }

        protected Task<T> GetAsync<T>(string method, object input = null)
        {
            return ApiClient.GetAsync<T>(ServiceUrl + method, input);
        }

        protected Task<T> PostAsync<T>(string method, object input = null)
        {
            return ApiClient.PostAsync<T>(ServiceUrl + method, input);
        }

        protected Task PostAsync(string method, object input = null)
        {
            return ApiClient.PostAsync<object>(ServiceUrl + method, input);
        }

        protected Task<T> PutAsync<T>(string method, object input = null)
        {
            return ApiClient.PutAsync<T>(ServiceUrl + method, input);
        }

        protected Task PutAsync(string method, object input = null)
        {
            return ApiClient.PutAsync<object>(ServiceUrl + method, input);
        }

        protected Task DeleteAsync(string method, object input = null)
        {
            return ApiClient.DeleteAsync<object>(ServiceUrl + method, input);
        }
    }
}
