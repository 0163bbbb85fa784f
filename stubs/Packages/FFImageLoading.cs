// Stand-in for the FFImageLoading, FFImageLoading.Forms and FFImageLoading.Transformations packages: plain Forms images, no cache, no re-encoding.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }

    /// <summary>
    /// A queued image load: the stream factory and the asked size.
    /// </summary>
    public class TaskParameter
    {
        internal TaskParameter(Func<CancellationToken, Task<Stream>> stream)
        {
            Stream = stream;
        }

        internal Func<CancellationToken, Task<Stream>> Stream { get; }

        public TaskParameter DownSample(int width = 0, int height = 0)
        {
            return this;
        }
    }
}

namespace FFImageLoading
{
    public class ImageService
    {
        public static ImageService Instance { get; } = new ImageService();

        public TaskParameter LoadStream(Func<CancellationToken, Task<Stream>> stream) => new TaskParameter(stream);
    }

    public static class TaskParameterExtensions
    {
        /// <summary>
        /// No image codec is at hand here, so the bytes come back as loaded, neither downsampled
        /// nor re-encoded.
        /// </summary>
        public static async Task<Stream> AsJPGStreamAsync(this TaskParameter parameters, int quality = 90)
        {
            var copy = new MemoryStream();
            using (var source = await parameters.Stream(CancellationToken.None))
            {
                await source.CopyToAsync(copy);
            }

            copy.Position = 0;
            return copy;
        }
    }
}

namespace FFImageLoading.Forms
{
    /// <summary>
    /// An image given by URL (http or data URL); the text screen shows it as that URL.
    /// </summary>
    public class DataUrlImageSource : ImageSource
    {
        public DataUrlImageSource(string dataUrl)
        {
            DataUrl = dataUrl;
        }

        public string DataUrl { get; }

        public override string ToString() => DataUrl;
    }

    public class CachedImage : Image
    {
        public List<ITransformation> Transformations { get; set; } = new List<ITransformation>();

        public bool DownsampleToViewSize { get; set; }

        public ImageSource LoadingPlaceholder { get; set; }

        public ImageSource ErrorPlaceholder { get; set; }
    }
}

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
    }
}
