// Stand-in for the backend: the routes the app calls and the wrapping of their answers.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Abp.Authorization;
using Abp.UI;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace StandIn.Server
{
    public static class ServerApp
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver { NamingStrategy = new CamelCaseNamingStrategy { ProcessDictionaryKeys = false } }
        };

        public static WebApplication Build(string[] args, Store store)
        {
            var app = WebApplication.CreateBuilder(args).Build();
            app.MapMethods("api/services/app/{service}/{method}", new[] { "GET", "POST", "PUT", "DELETE" },
                context => Answer(context, store, session => CallAppService(context, session)));
            app.MapMethods("api/TokenAuth/{method}", new[] { "GET", "POST" }, context => Answer(context, store, async session =>
                await Invoke(new TokenAuthController(store, session), (string)context.Request.RouteValues["method"], await ReadInput(context))));
            app.MapGet("AbpUserConfiguration/GetAll", context => Answer(context, store, session => Task.FromResult<object>(UserConfiguration.Get(store, session))));
            app.MapGet("files/{id}", context => Files.Serve(context, store));
            app.MapGet("calendar/{token}.ics", context => CalendarFeed.Serve(context, store));
            app.MapPost("Profile/UploadProfilePicture", context => Answer(context, store, session => Files.Upload(context, store, session)));
            app.MapPost("Attachment/UploadAttachment", context => Answer(context, store, session => UploadedAttachment.Upload(context, store, session)));
            return app;
        }

        /// <summary>
        /// Runs the call under the store's lock and writes { result, success, error }; a refused
        /// session answers 401, any other failure 500 with the message.
        /// </summary>
        private static async Task Answer(HttpContext context, Store store, Func<Session, Task<object>> call)
        {
            object body;
            try
            {
                var session = Session.From(context.Request, store);
                object result;
                await store.Lock.WaitAsync();
                try
                {
                    result = await call(session);
                }
                finally
                {
                    store.Lock.Release();
                }

                // ABP's wrapped answers also carry an __abp flag set to true and a targetUrl,
                // which this body leaves out.
                body = new { result, success = true, error = (object)null, unAuthorizedRequest = false };
            }
            catch (Exception exception)
            {
                exception = exception is TargetInvocationException && exception.InnerException != null ? exception.InnerException : exception;
                var unauthorized = exception is AbpAuthorizationException;
                // This stub answers every AbpAuthorizationException with 401, whereas ABP by
                // default uses 401 only when nobody is signed in and 403 otherwise.
                context.Response.StatusCode = unauthorized ? 401 : 500;
                var details = (exception as UserFriendlyException)?.Details;
                // ABP by default replaces the message of an exception that is not user-friendly
                // with a generic internal-error text, while this stub passes the message on.
                var message = exception is UserFriendlyException || unauthorized ? exception.Message : "An internal error occurred: " + exception.Message;
                body = new { result = (object)null, success = false, error = new { message, details }, unAuthorizedRequest = unauthorized };
            }

            context.Response.ContentType = "application/json";
            await context.Response.WriteAsync(JsonConvert.SerializeObject(body, JsonSettings));
        }

        /// <summary>
        /// Finds {service}AppService among this program's classes and calls the method, the input
        /// coming from the query string (GET, DELETE) or the JSON body (POST, PUT).
        /// </summary>
        private static async Task<object> CallAppService(HttpContext context, Session session)
        {
            var serviceName = (string)context.Request.RouteValues["service"] + "AppService";
            var type = typeof(ServerApp).Assembly.GetTypes().FirstOrDefault(t => t.Name.Equals(serviceName, StringComparison.OrdinalIgnoreCase) && !t.IsAbstract);
            if (type == null)
            {
                throw new UserFriendlyException("There is no service called " + serviceName);
            }

            var service = (AppServiceBase)Activator.CreateInstance(type);
            service.Store = session.Store;
            service.Session = session;
            return await Invoke(service, (string)context.Request.RouteValues["method"], await ReadInput(context));
        }

        private static async Task<JToken> ReadInput(HttpContext context)
        {
            if (HttpMethods.IsGet(context.Request.Method) || HttpMethods.IsDelete(context.Request.Method))
            {
                var query = new JObject();
                foreach (var pair in context.Request.Query)
                {
                    query[pair.Key] = pair.Value.Count > 1 ? new JArray(pair.Value.ToArray()) : (JToken)pair.Value.ToString();
                }

                return query;
            }

            var text = await new StreamReader(context.Request.Body).ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JToken.Parse(text);
        }

        /// <summary>A list sent in a query string with one item arrives as a plain value.</summary>
        private static void WrapLists(Type type, JObject input)
        {
            foreach (var property in type.GetProperties().Where(p => p.PropertyType != typeof(string) && typeof(System.Collections.IEnumerable).IsAssignableFrom(p.PropertyType)))
            {
                var pair = input.Properties().FirstOrDefault(x => x.Name.Equals(property.Name, StringComparison.OrdinalIgnoreCase));
                if (pair != null && pair.Value is JValue value && value.Type != JTokenType.Null)
                {
                    pair.Value = new JArray(value);
                }
            }
        }

        /// <summary>
        /// One complex parameter (or a list sent as the whole body) takes the whole input;
        /// otherwise each parameter takes the input's property of its name.
        /// </summary>
        public static async Task<object> Invoke(object target, string methodName, JToken body)
        {
            var method = target.GetType().GetMethods().FirstOrDefault(m => m.Name.Equals(methodName, StringComparison.OrdinalIgnoreCase));
            if (method == null)
            {
                throw new UserFriendlyException("There is no method called " + methodName);
            }

            var parameters = method.GetParameters();
            var input = body as JObject ?? new JObject();
            if (parameters.Length == 1)
            {
                WrapLists(parameters[0].ParameterType, input);
            }

            var arguments = parameters.Select(p =>
            {
                var single = parameters.Length == 1 && p.ParameterType.IsClass && p.ParameterType != typeof(string);
                var token = body is JArray || single ? body : input.GetValue(p.Name, StringComparison.OrdinalIgnoreCase);
                if (token == null || token.Type == JTokenType.Null)
                {
                    return p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null;
                }

                if (!single && token is JArray && !p.ParameterType.IsArray && !typeof(System.Collections.IEnumerable).IsAssignableFrom(p.ParameterType))
                {
                    token = token.First;
                }

                return token.ToObject(p.ParameterType);
            }).ToArray();

            var returned = method.Invoke(target, arguments);
            if (returned is Task task)
            {
                await task;
                return method.ReturnType.IsGenericType ? task.GetType().GetProperty("Result").GetValue(task) : null;
            }

            return returned;
        }
    }
}
