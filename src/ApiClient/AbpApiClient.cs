/*
 * Every server call in the client goes through one shared HttpClient here. The public verbs either
 * build a query string (GET, DELETE) or a JSON or multipart body (POST, PUT, file upload), then
 * hand it to SendAsync. SendAsync joins the path to ApiUrlConfig.BaseUrl and adds the tenant
 * header. Unless it is a sign-in, it also adds the bearer token from IAccessTokenManager. It then
 * reads the whole reply as text and treats it as the JSON envelope. The client is static, so every
 * instance and every call share its connections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Abp.Authorization;
using Abp.Dependency;
using Abp.Extensions;
using Abp.UI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ralvavik.Belnetix.Core.Dependency;

namespace Ralvavik.Belnetix.ApiClient
{
    /// <summary>
    /// Sends requests to the server with the bearer token and the tenant header, and unwraps the
    /// server's { result, success, error } answer. An error answer is thrown: a refused token as
    /// AbpAuthorizationException, anything else as UserFriendlyException with the server's message
    /// and details.
    /// </summary>
    public class AbpApiClient : ISingletonDependency
    {
        /// <summary>
        /// Shared by all callers. Per-request settings such as tenant and token go on each
        /// HttpRequestMessage and never on this client, so concurrent calls do not see each other's
        /// headers.
        /// </summary>
        private static readonly HttpClient HttpClient = new HttpClient();

        /// <summary>
        /// Supplies the tenant whenever a call does not name one.
        /// </summary>
        private readonly IApplicationContext _applicationContext;

        public AbpApiClient(IApplicationContext applicationContext)
        {
            _applicationContext = applicationContext;
        }

        public Task<T> GetAsync<T>(string path, object input = null)
        {
            // The input becomes the query string. For example, GetAsync<T>("a/B", new { id = 5 })
            // requests "a/B?id=5". Null input adds nothing.
            return SendAsync<T>(HttpMethod.Get, path + ToQueryString(input), null);
        }

        public Task<T> DeleteAsync<T>(string path, object input = null)
        {
            // As with GetAsync, the input travels in the query string and the request has no body.
            return SendAsync<T>(HttpMethod.Delete, path + ToQueryString(input), null);
        }

        public Task<T> PostAsync<T>(string path, object input = null)
        {
            // The input is sent as a JSON body. Null input still sends "{}".
            return SendAsync<T>(HttpMethod.Post, path, ToJsonContent(input));
        }

        /// <summary>A sign-in: sent to the given school, without the current session's token.</summary>
        public Task<T> AuthenticateAsync<T>(string path, object input, int? tenantId)
        {
            // withToken false sends no bearer token, whatever the token manager holds. A null
            // tenantId does not mean host: SendAsync then falls back to the current tenant.
            return SendAsync<T>(HttpMethod.Post, path, ToJsonContent(input), tenantId, false);
        }

        public Task<T> PutAsync<T>(string path, object input = null)
        {
            return SendAsync<T>(HttpMethod.Put, path, ToJsonContent(input));
        }

        public Task<T> PostFileAsync<T>(string path, Stream stream, string fileName)
        {
            var content = new MultipartFormDataContent();
            // The stream is posted as one form part named "file" and is read only while the
            // request is sent. The caller must therefore keep it open until the task completes.
            content.Add(new StreamContent(stream), "file", fileName);
            return SendAsync<T>(HttpMethod.Post, path, content);
        }

        private async Task<T> SendAsync<T>(HttpMethod method, string path, HttpContent content, int? tenantId = null, bool withToken = true)
        {
            // EnsureEndsWith and TrimStart leave exactly one slash at the join. A base of "x" or
            // "x/" with a path of "/y" or "y" always gives "x/y".
            var request = new HttpRequestMessage(method, ApiUrlConfig.BaseUrl.EnsureEndsWith('/') + path.TrimStart('/'))
            {
                Content = content
            };

            // An explicit tenantId wins; otherwise the current tenant's is used. With no current
            // tenant, no tenant header is sent.
            tenantId = tenantId ?? _applicationContext.CurrentTenant?.TenantId;
            if (tenantId.HasValue)
            {
                request.Headers.Add("Abp.TenantId", tenantId.Value.ToString());
            }

            // The manager is resolved on each call. When it returns null, or withToken is false,
            // the request carries no Authorization header.
            var accessToken = withToken ? DependencyResolver.Resolve<IAccessTokenManager>().GetAccessToken() : null;
            if (accessToken != null)
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            }

            using (var response = await HttpClient.SendAsync(request))
            {
                // The body is read before any status check, so error replies can be parsed as well
                // as successful ones.
                var body = await response.Content.ReadAsStringAsync();
                // An empty body becomes an empty object. A success then yields default(T), and a
                // failure falls back to the reason phrase. A body that is not a JSON object makes
                // JObject.Parse throw a JsonReaderException instead of the exceptions below.
                var answer = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
                // A missing success field counts as success; only an explicit false fails a 2xx
                // reply.
                if (response.IsSuccessStatusCode && answer.Value<bool?>("success") != false)
                {
                    var result = answer["result"];
                    // A missing or JSON null result gives default(T): null for classes and
                    // nullable types such as long?, and false for bool.
                    return result == null || result.Type == JTokenType.Null ? default(T) : result.ToObject<T>();
                }

                // Reached on a non-2xx status or on success:false. The error object may be absent;
                // a bare 500, for example, gives its reason phrase and null details.
                var error = answer["error"] as JObject;
                var message = error?.Value<string>("message") ?? response.ReasonPhrase;
                // Only HTTP 401 maps to AbpAuthorizationException. A 200 reply with success:false
                // always ends in UserFriendlyException.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    throw new AbpAuthorizationException(message);
                }

                throw new UserFriendlyException(message, error?.Value<string>("details"));
            }
        }

        private static HttpContent ToJsonContent(object input)
        {
            // Null input is sent as "{}" rather than as an empty body.
            return new StringContent(input == null ? "{}" : JsonConvert.SerializeObject(input), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// The input's properties as a query string; a list gives one pair per item.
        /// </summary>
        private static string ToQueryString(object input)
        {
            if (input == null)
            {
                return string.Empty;
            }

            var pairs = new List<string>();
            // The input must serialize to a JSON object, such as a DTO or an anonymous type. A
            // bare list or a primitive makes JObject.FromObject throw here.
            foreach (var property in JObject.FromObject(input).Properties())
            {
                // Example: new { ids = new[] { 3, 4 }, name = "a b" } gives
                // "?ids=3&ids=4&name=a%20b".
                var values = property.Value is JArray array ? array.ToList() : new List<JToken> { property.Value };
                // Null values and null list items are skipped, so an input whose values are all
                // null adds no "?" at all.
                foreach (var value in values.Where(v => v.Type != JTokenType.Null))
                {
                    // Dates are written in the round-trip "o" format, which keeps fractions of a
                    // second.
                    var text = value.Type == JTokenType.Date ? value.ToObject<DateTime>().ToString("o") : value.ToString();
                    pairs.Add(Uri.EscapeDataString(property.Name) + "=" + Uri.EscapeDataString(text));
                }
            }

            return pairs.Count == 0 ? string.Empty : "?" + string.Join("&", pairs);
        }
    }
}
