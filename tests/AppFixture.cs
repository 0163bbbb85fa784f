using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Microsoft.AspNetCore.Builder;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Dependency;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.Services.Storage;
using Ralvavik.Belnetix.ViewModels;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.Timeline;
using StandIn;
using StandIn.Platform;
using StandIn.Server;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Ralvavik.Belnetix.Tests
{
    [CollectionDefinition("App")]
    public class AppCollection : ICollectionFixture<AppFixture>
    {
    }

    /// <summary>
    /// The server replacement on a free port of this machine with a fresh store, and the app on
    /// the phone stand-in pointed at it. Dialogs print into Printed and take their answers from
    /// Answers.
    /// </summary>
    public class AppFixture : IAsyncLifetime
    {
        private WebApplication _server;
        private string _dataFolder;
        private readonly TaskCompletionSource<bool> _closed = new TaskCompletionSource<bool>();

        public Store Store { get; private set; }

        public List<string> Printed { get; } = new List<string>();

        public Queue<string> Answers { get; } = new Queue<string>();

        public async Task InitializeAsync()
        {
            Store = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var url = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            _server = ServerApp.Build(new[] { "--urls", url }, Store);
            await _server.StartAsync();

            _dataFolder = Path.Combine(Path.GetTempPath(), "belnetix-tests-" + Guid.NewGuid().ToString("N"));
            PhonePlatform.Init(_dataFolder);

            // The app runs on one main thread, as on the phone and in the host; the tests hand
            // their taps to it and look at the screen there.
            var loopStarted = new TaskCompletionSource<bool>();
            new Thread(() => MainLoop.Run(() =>
            {
                loopStarted.SetResult(true);
                return _closed.Task;
            })) { IsBackground = true }.Start();
            await loopStarted.Task;
            ApiUrlConfig.BaseUrl = url;
            Screen.Print = line =>
            {
                lock (Printed)
                {
                    Printed.Add(line);
                }
            };
            Screen.Ask = prompt =>
            {
                Screen.Print(prompt);
                return Task.FromResult(Answers.Count > 0 ? Answers.Dequeue() : "");
            };
        }

        public async Task DisposeAsync()
        {
            _closed.SetResult(true);
            await _server.StopAsync();
            Directory.Delete(_dataFolder, true);
        }

        /// <summary>Starts a new app; with forget, nothing stored by an earlier one is kept.</summary>
        public async Task<App> StartAppAsync(bool forget = true)
        {
            if (forget)
            {
                File.Delete(Path.Combine(_dataFolder, "properties.json"));
            }

            var app = OnMainThread(() => new App());

            // The pages of the app started before are gone with it, as on a phone that closes the
            // app, even those a test went past without looking at them.
            var navigation = DependencyResolver.Resolve<INavigationService>();
            navigation.ViewModels.ForEach(viewModel => viewModel.PageRemoved());
            navigation.ViewModels.Clear();

            var context = DependencyResolver.Resolve<IApplicationContext>();
            context.ClearLoginInfo();
            context.SetAsHost();
            context.Configuration = null;
            DependencyResolver.Resolve<IAccessTokenManager>().Logout();
            if (forget)
            {
                DependencyResolver.Resolve<IDataStorageService>().DataStorageUsers = new List<DataStorageUser>();
            }

            Printed.Clear();
            Answers.Clear();
            await OnMainThreadAsync(app.StartAsync);
            return app;
        }

        /// <summary>The page the user sees.</summary>
        public Page Top => OnMainThread(TextScreen.TopPage);

        public T ViewModel<T>() where T : class
        {
            return (T)Top.BindingContext;
        }

        /// <summary>Runs a command as a tap would, and waits until it is done.</summary>
        public Task Run(ICommand command, object parameter = null)
        {
            return OnMainThreadAsync(() => ((AsyncCommandWithErrorTracking)command).ExecuteAsync(parameter));
        }

        /// <summary>
        /// Waits up to ten seconds for what the app does in the background, looking each time the
        /// app has been quiet for a moment, as the host does before it shows the screen.
        /// </summary>
        public async Task Until(Func<bool> condition)
        {
            var loop = MainLoop.Current;
            var end = DateTime.UtcNow.AddSeconds(10);
            do
            {
                do
                {
                    await Task.Delay(20);
                }
                while (DateTime.UtcNow < end && !TextScreen.IsQuiet(loop, TimeSpan.FromMilliseconds(100)));
            }
            while (!OnMainThread(condition) && DateTime.UtcNow < end);

            Assert.True(OnMainThread(condition), "the app did not get there in time");
        }

        private static T OnMainThread<T>(Func<T> work)
        {
            var result = default(T);
            Exception error = null;
            MainLoop.Current.Send(_ =>
            {
                try
                {
                    result = work();
                }
                catch (Exception exception)
                {
                    error = exception;
                }
            }, null);
            if (error != null)
            {
                ExceptionDispatchInfo.Throw(error);
            }

            return result;
        }

        private static Task OnMainThreadAsync(Func<Task> work)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            MainLoop.Current.Post(async _ =>
            {
                try
                {
                    await work();
                    done.SetResult(true);
                }
                catch (Exception exception)
                {
                    done.SetException(exception);
                }
            }, null);
            return done.Task;
        }

        /// <summary>Signs in through the login screen as the user would.</summary>
        public async Task SignInAsync(string school, string user, string password, bool parent = true)
        {
            await StartAppAsync();
            var login = ViewModel<LoginViewModel>();
            await Run(parent ? login.GoToParentLoginViewCommand : login.GoToStaffLoginViewCommand);
            await Run(login.GoToTenancyViewCommand);
            login.TenancyName = school;
            await Run(login.GoToLoginViewCommand);
            login.UserName = user;
            login.Password = password;
            await Run(login.LoginUserCommand);
        }

        /// <summary>Adds a stored carer account from the side menu and waits until it is the current one.</summary>
        public async Task AddSecondAccountAsync(string school, string user)
        {
            Answers.Enqueue("2");
            await Run(Menu.AddAccountCommand);
            await Until(() => Top is LocalAccountView);
            var add = ViewModel<LocalAccountViewModel>();
            add.TenancyName = school;
            add.UserName = user;
            add.Password = "Carer123!";
            await Run(add.SaveUserCommand);
            await Until(() => Top is TimelineView && Menu.AccountsMenuItems.Count == 2);
        }

        /// <summary>The side menu's view model of the signed-in app.</summary>
        public MainViewModel Menu => (MainViewModel)((NavigationPage)Application.Current.MainPage).Navigation.NavigationStack.OfType<MasterDetailPage>().Last().BindingContext;

        /// <summary>Chooses the menu item that shows the view, and waits until it is shown.</summary>
        public async Task OpenFromMenuAsync(Type viewType)
        {
            var item = Menu.MainMenuItems.Concat(Menu.SubMenuItems).First(i => i.ViewType == viewType);
            await Run(Menu.MenuItemSelectedCommand, item);
            await Until(() => Top.GetType() == viewType);
        }

        /// <summary>Runs the action with the server out of reach, as on a phone that lost its connection.</summary>
        public async Task OfflineAsync(Func<Task> action)
        {
            var server = ApiUrlConfig.BaseUrl;
            var closed = new TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            ApiUrlConfig.BaseUrl = "http://" + closed.LocalEndpoint + "/";
            closed.Stop();
            try
            {
                await action();
            }
            finally
            {
                ApiUrlConfig.BaseUrl = server;
            }
        }

        /// <summary>
        /// Runs the action while De Regenboog's image limit is 0 MB, lowered since the app read it,
        /// so the server refuses every image uploaded meanwhile.
        /// </summary>
        public async Task WithImagesRefusedAsync(Func<Task> action)
        {
            var settings = Store.Tenants.Single(t => t.TenancyName == "regenboog").Settings;
            settings["App.TenantManagement.ImageUploadLimit"] = "0";
            try
            {
                await action();
            }
            finally
            {
                settings.Remove("App.TenantManagement.ImageUploadLimit");
            }
        }

        public bool Saw(string text)
        {
            lock (Printed)
            {
                return Printed.Any(p => p.Contains(text));
            }
        }
    }
}
