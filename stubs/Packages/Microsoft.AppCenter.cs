// Stand-in for the Microsoft.AppCenter, .Analytics and .Crashes packages: nothing is sent; each call writes one debug line.
using System;
using StandIn;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        /// <summary>
        /// appSecret is never read, so a missing or wrong secret goes unnoticed; the services named
        /// are only listed.
        /// </summary>
        public static void Start(string appSecret, params Type[] services)
        {
            Debug.WriteLine($"[appcenter] start {string.Join(", ", services.Select(s => s.Name))}");
        }

        public static void SetUserId(string userId)
        {
            Debug.WriteLine($"[appcenter] user {userId}");
        }

        internal static string Format(IDictionary<string, string> properties) =>
            properties == null ? "" : string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}"));
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            Debug.WriteLine($"[appcenter] event {name} {AppCenter.Format(properties)}");
        }
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Screen.Print($"[error] {exception.GetType().Name}: {exception.Message} {AppCenter.Format(properties)}");
        }
    }
}
