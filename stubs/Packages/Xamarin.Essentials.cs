// Stand-in for the device calls of Xamarin.Essentials that the app makes: they print what they would open, ask for files at the text screen (StandIn.Screen) and describe this machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using StandIn;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri)
        {
            Screen.Print($"[browser] {uri}");
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri) => OpenAsync(uri.ToString());
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Screen.Print($"[launcher] {uri}");
            return Task.CompletedTask;
        }
    }

    public static class Clipboard
    {
        private static string _text;

        public static bool HasText => !string.IsNullOrEmpty(_text);

        public static Task SetTextAsync(string text)
        {
            _text = text;
            Screen.Print("[clipboard] " + text);
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(_text);
    }

    public class ShareTextRequest
    {
        public string Text { get; set; }
    }

    public static class Share
    {
        public static Task RequestAsync(ShareTextRequest request)
        {
            Screen.Print($"[share] {request.Text}");
            return Task.CompletedTask;
        }
    }

    public class EmailMessage
    {
        public List<string> To { get; set; }
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Screen.Print($"[email] to {string.Join(", ", message.To ?? new List<string>())}");
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        /// <summary>
        /// Any number, even a blank one, is only printed; the real dialer throws
        /// ArgumentNullException for a blank number.
        /// </summary>
        public static void Open(string number)
        {
            Screen.Print($"[phone] {number}");
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform UWP { get; } = new DevicePlatform("UWP");

        public static DevicePlatform Create(string name) => new DevicePlatform(name);

        public bool Equals(DevicePlatform other) => _name == other._name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? "";
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    /// <summary>
    /// Describes the machine the app runs on; the platform is the phone it stands in for, as
    /// in the platform stand-in.
    /// </summary>
    public static class DeviceInfo
    {
        private const string VendorFile = "/sys/class/dmi/id/sys_vendor";

        public static DevicePlatform Platform { get; } = DevicePlatform.Android;

        public static string Model => Environment.MachineName;

        public static string Manufacturer => File.Exists(VendorFile) ? File.ReadAllText(VendorFile).Trim() : "unknown";

        public static string VersionString => Environment.OSVersion.Version.ToString();
    }

    public static class VersionTracking
    {
        /// <summary>
        /// The entry assembly's version in three parts, as a phone app shows it.
        /// </summary>
        public static string CurrentVersion => (Assembly.GetEntryAssembly()?.GetName().Version ?? new Version(0, 0, 0)).ToString(3);
    }

    public class FilePickerFileType
    {
        public FilePickerFileType(IDictionary<DevicePlatform, IEnumerable<string>> fileTypes)
        {
            FileTypes = fileTypes;
        }

        public IDictionary<DevicePlatform, IEnumerable<string>> FileTypes { get; }
    }

    public class PickOptions
    {
        public FilePickerFileType FileTypes { get; set; }

        public string PickerTitle { get; set; }
    }

    public class FileResult
    {
        /// <summary>
        /// This fixed table replaces the platform's type lookup, so any other extension gets
        /// application/octet-stream.
        /// </summary>
        private static readonly Dictionary<string, string> ContentTypes = new Dictionary<string, string>
        {
            { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".png", "image/png" }, { ".gif", "image/gif" },
            { ".mp4", "video/mp4" }, { ".mov", "video/quicktime" }, { ".pdf", "application/pdf" }, { ".txt", "text/plain" },
            { ".doc", "application/msword" }, { ".docx", "application/vnd.openxmlformats-officedocument.wordprocessingml.document" }
        };

        public FileResult(string fullPath)
        {
            FullPath = fullPath;
            FileName = Path.GetFileName(fullPath);
            ContentType = ContentTypes.TryGetValue(Path.GetExtension(fullPath).ToLowerInvariant(), out var type) ? type : "application/octet-stream";
        }

        public string FullPath { get; }

        public string FileName { get; }

        public string ContentType { get; }

        public Task<Stream> OpenReadAsync() => Task.FromResult<Stream>(File.OpenRead(FullPath));
    }

    public static class FilePicker
    {
        /// <summary>
        /// Asks for a file path on this machine; a blank answer, or a path with no file, is a
        /// cancelled picker (null).
        /// </summary>
        public static async Task<FileResult> PickAsync(PickOptions options = null)
        {
            // options.FileTypes is never read, so any existing file is returned, whereas the real
            // picker lets the user choose only files of those types.
            var answer = (await Screen.Ask($"[file] {options?.PickerTitle ?? "Pick a file"}: type a file path (blank to cancel)"))?.Trim();
            return string.IsNullOrEmpty(answer) || !File.Exists(answer) ? null : new FileResult(Path.GetFullPath(answer));
        }
    }

    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Granted
    }

    /// <summary>
    /// Nobody is asked on this machine: every permission is granted.
    /// </summary>
    public static class Permissions
    {
        public abstract class BasePermission
        {
        }

        public class Camera : BasePermission
        {
        }

        public class Photos : BasePermission
        {
        }

        public class StorageRead : BasePermission
        {
        }

        public class StorageWrite : BasePermission
        {
        }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            return Task.FromResult(PermissionStatus.Granted);
        }
    }
}
