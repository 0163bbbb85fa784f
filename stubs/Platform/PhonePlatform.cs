// Stand-in for what the Android or iOS project gives Xamarin.Forms: platform services, device
// info, system resources and the saving of the application's properties (a JSON file in the
// data folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace StandIn.Platform
{
    public static class PhonePlatform
    {
        /// <summary>Where the app's files and saved properties live.</summary>
        public static string DataFolder { get; private set; }

        public static void Init(string dataFolder)
        {
            DataFolder = dataFolder;
            Directory.CreateDirectory(dataFolder);
            Environment.SetEnvironmentVariable("BELNETIX_DATA", dataFolder);
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneDeviceInfo();
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResourcesProvider());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile());
            PlatformDependencies.Register();
        }

        private class PhoneDeviceInfo : DeviceInfo
        {
            /// <summary>
            /// Screen sizes are fixed, 360 by 640 at a scale of 3 giving 1080 by 1920 pixels; the
            /// platform reads them from the device.
            /// </summary>
            public override Size PixelScreenSize => new Size(1080, 1920);

            public override Size ScaledScreenSize => new Size(360, 640);

            public override double ScalingFactor => 3;
        }

        private class SystemResourcesProvider : ISystemResourcesProvider
        {
            public IResourceDictionary GetSystemResources()
            {
                // An empty dictionary, so system style keys find nothing here; the platform's
                // provider supplies the Device.Styles entries.
                return new ResourceDictionary();
            }
        }

        private class PropertiesFile : IDeserializer
        {
            private static string Path => System.IO.Path.Combine(DataFolder, "properties.json");

            public Task<IDictionary<string, object>> DeserializePropertiesAsync()
            {
                // Newtonsoft gives a whole number back as long and an object as JObject, so a cast
                // to the saved type can fail; the platform keeps the saved types.
                IDictionary<string, object> properties = File.Exists(Path)
                    ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(Path))
                    : new Dictionary<string, object>();
                return Task.FromResult(properties);
            }

            public Task SerializePropertiesAsync(IDictionary<string, object> properties)
            {
                File.WriteAllText(Path, JsonConvert.SerializeObject(properties));
                return Task.CompletedTask;
            }
        }

        private class PlatformServices : IPlatformServices
        {
            public bool IsInvokeRequired => MainLoop.Current != null && !MainLoop.Current.IsOnLoop;

            /// <summary>
            /// Always Light, whatever the system setting.
            /// </summary>
            public OSAppTheme RequestedTheme => OSAppTheme.Light;

            public string RuntimePlatform => Device.Android;

            public void BeginInvokeOnMainThread(Action action)
            {
                // With no loop the action runs at once on the calling thread; the platform always
                // queues it for the UI thread.
                if (MainLoop.Current == null)
                {
                    action();
                    return;
                }

                MainLoop.Current.Post(_ => action(), null);
            }

            public Ticker CreateTicker()
            {
                return new TimerTicker();
            }

            public Assembly[] GetAssemblies()
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }

            public string GetHash(string input)
            {
                return GetMD5Hash(input);
            }

            public string GetMD5Hash(string input)
            {
                using (var md5 = MD5.Create())
                {
                    return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(input)).Select(b => b.ToString("x2")));
                }
            }

            public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
            {
                return size == NamedSize.Large ? 22 : size == NamedSize.Small || size == NamedSize.Micro ? 12 : 16;
            }

            public Color GetNamedColor(string name)
            {
                return Color.Default;
            }

            public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
            {
                using (var client = new HttpClient())
                {
                    return new MemoryStream(await client.GetByteArrayAsync(uri, cancellationToken));
                }
            }

            public IIsolatedStorageFile GetUserStoreForApplication()
            {
                return new IsolatedStorage();
            }

            public void OpenUriAction(Uri uri)
            {
                StandIn.Screen.Print("[browser] " + uri);
            }

            public void StartTimer(TimeSpan interval, Func<bool> callback)
            {
                Timer timer = null;
                timer = new Timer(_ => BeginInvokeOnMainThread(() =>
                {
                    if (!callback())
                    {
                        timer.Dispose();
                    }
                }), null, interval, interval);
            }

            public void QuitApplication()
            {
                Environment.Exit(0);
            }

            public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
            {
                // Every view measures 100 by 20, whatever the constraints.
                return new SizeRequest(new Size(100, 20));
            }
        }

        /// <summary>The app's private storage (Forms keeps its image cache there): a folder.</summary>
        private class IsolatedStorage : IIsolatedStorageFile
        {
            private static string Full(string path) => Path.Combine(DataFolder, "isolated", path);

            public Task CreateDirectoryAsync(string path)
            {
                Directory.CreateDirectory(Full(path));
                return Task.CompletedTask;
            }

            public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(Full(path)));

            public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(Full(path)));

            public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(Full(path))));

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);

            public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Full(path)));
                return Task.FromResult<Stream>(new FileStream(Full(path), mode, access, share));
            }
        }

        private class TimerTicker : Ticker
        {
            private Timer _timer;

            protected override void EnableTimer()
            {
                _timer = new Timer(_ => Device.BeginInvokeOnMainThread(() => SendSignals()), null, 16, 16);
            }

            protected override void DisableTimer()
            {
                _timer?.Dispose();
                _timer = null;
            }
        }
    }
}
