// The host example: does the phone's part. Usage: dotnet run --project host -- <server address>
// (or set BELNETIX_SERVER); the app's files go to BELNETIX_DATA, else a folder in the temp path.
using System;
using System.IO;
using Ralvavik.Belnetix;
using Ralvavik.Belnetix.ApiClient;
using StandIn.Platform;
using Xamarin.Forms;

var server = args.Length > 0 ? args[0] : Environment.GetEnvironmentVariable("BELNETIX_SERVER");
if (string.IsNullOrEmpty(server))
{
    Console.Error.WriteLine("Give the server's address: dotnet run --project host -- http://127.0.0.1:5080");
    return 1;
}

PhonePlatform.Init(Environment.GetEnvironmentVariable("BELNETIX_DATA") ?? Path.Combine(Path.GetTempPath(), "belnetix"));
ApiUrlConfig.BaseUrl = server;
MainLoop.Run(async () =>
{
    var app = new App();
    app.SendStart();
    await new TextScreen(Console.In, Console.Out).RunAsync();
});
return 0;
