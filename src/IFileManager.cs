using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ralvavik.Belnetix
{
    /// <summary>
    /// File work that needs the phone; the platform project registers the implementation in
    /// Xamarin.Forms' DependencyService.
    /// </summary>
    public interface IFileManager
    {
        /// <summary>
        /// Opens the phone's media picker. The picked files come back later as a MessagingCenter
        /// message from the App with a List&lt;UploadAttachmentModel&gt;, under the key of the
        /// location (MessagingCenterKeys.SelectedFilesFromIntentForTimeline, ...ForMessages or
        /// ...ForFeedback), framed by FileSelectionStarted and FileSelectionEnded.
        /// </summary>
        void SelectMultipleMedia(AddAttachmentLocationEnum location);

        /// <summary>
        /// The file types that may be attached, in the form the file picker takes.
        /// </summary>
        IEnumerable<string> GetAllowedFileExtensions();

        /// <summary>
        /// The folder name, under the app's local storage, that downloaded attachments go to.
        /// </summary>
        string DownloadLocation();

        /// <summary>
        /// Opens a file of that folder in the phone's viewer for its type.
        /// </summary>
        void OpenFile(string folderName, string fileName);

        /// <summary>
        /// Saves a downloaded image or video to the phone's gallery and opens it.
        /// </summary>
        Task SaveAndOpenMedia(byte[] bytes, string fileName, bool isImage);
    }

    /// <summary>
    /// Where picked media are to be attached; decides the message the picked files are sent with.
    /// </summary>
    public enum AddAttachmentLocationEnum
    {
        Timeline,
        TimelineVideos,
        Message,
        Problem
    }
}
