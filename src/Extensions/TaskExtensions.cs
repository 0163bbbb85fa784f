using System.Threading.Tasks;
using AsyncAwaitBestPractices;
using Microsoft.AppCenter.Crashes;

namespace Ralvavik.Belnetix.Extensions
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Starts the task without awaiting it; an exception it ends with is reported to crash
        /// tracking instead of being lost.
        /// </summary>
        public static void SafeFireAndForgetWithErrorTracking(this Task task)
        {
            task.SafeFireAndForget(exception => Crashes.TrackError(exception));
        }
    }
}
