namespace Ralvavik.Belnetix.Attachment.Dto
{
    /// <summary>
    /// Values of <see cref="GetAttachmentOutputDto.FileType"/>.
    /// </summary>
    public static class FileType
    {
        public const int Image = 1;

        public const int Video = 2;

        public const int File = 3;
    }
}
