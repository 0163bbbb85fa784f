/*
 * Describes one attachment as returned to the client. It carries its stored binary id, file
 * details, display and download URLs, size in bytes, and a Success flag with a Reason for the
 * outcome.
 */
using System;
using Abp.Application.Services.Dto;

namespace Ralvavik.Belnetix.Attachment.Dto
{
    public class GetAttachmentOutputDto : EntityDto<long>
    {
        /// <summary>
        /// Nullable, so an attachment may come without a stored binary object.
        /// </summary>
        public Guid? BinaryObjectId { get; set; }

        public string Description { get; set; }

        public string Filename { get; set; }

        public string FileIcon { get; set; }

        public int FileType { get; set; }

        public string Src { get; set; }

        public string Thumb { get; set; }

        public string VideoThumbnailUrl { get; set; }

        public string DownloadUrl { get; set; }

        public long Bytes { get; set; }

        public bool ToAdd { get; set; }

        public bool AffectsVideoLimit { get; set; }

        public bool Success { get; set; }

        public string Reason { get; set; }
    }
}
