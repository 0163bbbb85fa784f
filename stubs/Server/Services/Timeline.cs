// Stand-in for the backend: timeline posts, their comments, likes and sign-up requests, the
// uploaded attachments and the group membership requests the timeline announces.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Abp.UI;
using Microsoft.AspNetCore.Http;
using Ralvavik.Belnetix.Attachment.Dto;
using Ralvavik.Belnetix.PrivacySettings.Dto;
using AttachmentType = Ralvavik.Belnetix.Attachment.Dto.FileType;

namespace StandIn.Server
{
    public partial class Store
    {
        /// <summary>Messages a school shows each user once, on the timeline.</summary>
        public List<FlashMessage> FlashMessages { get; set; } = new List<FlashMessage>();

        public List<Post> Posts { get; set; } = new List<Post>();

        public List<UploadedAttachment> UploadedAttachments { get; set; } = new List<UploadedAttachment>();

        /// <summary>A user's request to join a group: Pending, Approved or Declined.</summary>
        public List<GroupRequest> GroupRequests { get; set; } = new List<GroupRequest>();
    }

    public partial class User
    {
        /// <summary>The user's (or, for a pupil, the carer's) answers to the privacy questions.</summary>
        public List<UserPrivacySettingsDto> PrivacySettings { get; set; } = new List<UserPrivacySettingsDto>();
    }

    public class Post
    {
        public long Id { get; set; }

        public int? TenantId { get; set; }

        public long AuthorId { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public List<long> GroupIds { get; set; } = new List<long>();

        public List<long> AttachmentIds { get; set; } = new List<long>();

        public bool IsConcept { get; set; }

        public bool IsUrgent { get; set; }

        public bool CommentsEnabled { get; set; }

        public bool ShowOnIntegratedWebsite { get; set; }

        public bool IsDeleted { get; set; }

        public DateTime CreationTime { get; set; }

        public DateTime? PublishTime { get; set; }

        /// <summary>End of the sign-up period.</summary>
        public DateTime? ExpirationDate { get; set; }

        public List<long> LikedBy { get; set; } = new List<long>();

        public List<PostComment> Comments { get; set; } = new List<PostComment>();

        public List<PostSignUpRequest> SignUpRequests { get; set; } = new List<PostSignUpRequest>();

        /// <summary>The time the timeline sorts and pages by.</summary>
        public DateTime PostingTime => PublishTime ?? CreationTime;
    }

    public class PostComment
    {
        public long Id { get; set; }

        public long UserId { get; set; }

        public string Content { get; set; }

        public DateTime CreationTime { get; set; }
    }

    public class PostSignUpRequest
    {
        public long Id { get; set; }

        public string Request { get; set; }

        public int? MaximumSignUps { get; set; }

        /// <summary>Whether everyone sees how many signed up, or only the author.</summary>
        public bool Share { get; set; }

        /// <summary>User id to choice: 1 yes, 2 no, 3 maybe.</summary>
        public Dictionary<long, int> Answers { get; set; } = new Dictionary<long, int>();

        public int Count(int choice) => Answers.Values.Count(c => c == choice);
    }

    public class GroupRequest
    {
        public long GroupId { get; set; }

        public long UserId { get; set; }

        public string Status { get; set; }
    }

    public class UploadedAttachment
    {
        public long Id { get; set; }

        public int? TenantId { get; set; }

        public long UserId { get; set; }

        /// <summary>Id of the bytes among the stored files.</summary>
        public string FileId { get; set; }

        public string Filename { get; set; }

        public int FileType { get; set; }

        public long Bytes { get; set; }

        public GetAttachmentOutputDto ToDto(Session session)
        {
            var url = Files.Url(session, FileId);
            return new GetAttachmentOutputDto
            {
                Id = Id,
                Filename = Filename,
                Description = Path.GetFileNameWithoutExtension(Filename),
                FileType = FileType,
                FileIcon = FileType == AttachmentType.Image ? "fa fa-file-image" : FileType == AttachmentType.Video ? "fa fa-file-video" : "fa fa-file",
                Src = url,
                Thumb = FileType == AttachmentType.Image ? url : null,
                DownloadUrl = url,
                Bytes = Bytes,
                AffectsVideoLimit = FileType == AttachmentType.Video,
                Success = true
            };
        }

        /// <summary>
        /// Stores the multipart field "file" as an attachment; a file over the school's limit for
        /// its kind comes back unsaved with Success false and the reason.
        /// </summary>
        public static async Task<object> Upload(HttpContext context, Store store, Session session)
        {
            var user = session.RequireUser();
            var file = context.Request.Form.Files.GetFile("file") ?? throw new UserFriendlyException("No file was sent.");
            var extension = Path.GetExtension(file.FileName).ToLowerInvariant();
            var type = new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".heic" }.Contains(extension) ? AttachmentType.Image
                : new[] { ".mp4", ".mov", ".avi", ".m4v" }.Contains(extension) ? AttachmentType.Video
                : AttachmentType.File;
            var limitName = type == AttachmentType.Image ? "ImageUploadLimit" : type == AttachmentType.Video ? "VideoUploadLimit" : "FileUploadLimit";
            if (int.TryParse(store.Setting(user.TenantId, "App.TenantManagement." + limitName), out var megabytes) && file.Length > megabytes * 1024L * 1024L)
            {
                return new GetAttachmentOutputDto { Filename = file.FileName, FileType = type, Success = false, Reason = file.FileName + " is larger than the limit of " + megabytes + " MB." };
            }

            using (var stream = new MemoryStream())
            {
                await file.CopyToAsync(stream);
                var attachment = new UploadedAttachment
                {
                    Id = store.NextId(),
                    TenantId = user.TenantId,
                    UserId = user.Id,
                    FileId = Files.Add(store, file.FileName, stream.ToArray()),
                    Filename = file.FileName,
                    FileType = type,
                    Bytes = stream.Length
                };
                store.UploadedAttachments.Add(attachment);
                return attachment.ToDto(session);
            }
        }
    }

    public class FlashMessage
    {
        public int TenantId { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public List<long> SeenBy { get; set; } = new List<long>();
    }
}
