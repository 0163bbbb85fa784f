namespace Ralvavik.Belnetix.Models.Common
{
    /// <summary>
    /// A file picked or photographed on the phone, before it is uploaded.
    /// </summary>
    public class UploadAttachmentModel
    {
        public byte[] Bytes { get; set; }

        public string FileName { get; set; }

        /// <summary>
        /// An attachment file type (FileType.Image, FileType.Video, ...).
        /// </summary>
        public int Type { get; set; }
    }
}
