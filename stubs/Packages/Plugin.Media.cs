// Stand-in for the Plugin.Media package: the camera and the gallery are a file path typed at the text screen (StandIn.Screen).
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using StandIn;

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice
    {
        Rear,
        Front
    }

    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,
        MaxWidthHeight
    }

    public class StoreCameraMediaOptions
    {
        public CameraDevice DefaultCamera { get; set; }

        public PhotoSize PhotoSize { get; set; }

        public bool? AllowCropping { get; set; }

        public bool SaveMetaData { get; set; }

        public int CompressionQuality { get; set; }

        public int? MaxWidthHeight { get; set; }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose()
        {
        }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    /// <summary>
    /// Every capability is there; each photo is a file on this machine whose path is typed at
    /// the screen. A blank answer, or a path with no file, is a cancelled camera or gallery (null).
    /// </summary>
    public class MediaImplementation
    {
        public bool IsCameraAvailable => true;

        public bool IsTakePhotoSupported => true;

        public bool IsPickPhotoSupported => true;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> PickPhotoAsync() => AskAsync("[gallery] pick a photo: type a file path (blank to cancel)");

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => AskAsync("[camera] take a photo: type a file path (blank to cancel)");

        private static async Task<MediaFile> AskAsync(string prompt)
        {
            var answer = (await Screen.Ask(prompt))?.Trim();
            return string.IsNullOrEmpty(answer) || !File.Exists(answer) ? null : new MediaFile(System.IO.Path.GetFullPath(answer));
        }
    }
}
