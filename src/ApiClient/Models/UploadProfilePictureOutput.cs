namespace Ralvavik.Belnetix.ApiClient.Models
{
    public class UploadProfilePictureOutput
    {
        /// <summary>The server's name for the uploaded file, to make it the profile picture.</summary>
        public string FileName { get; set; }
    }
}
