// Stand-in for the backend: feedback and problem reports, kept and mailed to the school.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.UI;
using Ralvavik.Belnetix.feedback;
using Ralvavik.Belnetix.feedback.Dto;

namespace StandIn.Server
{
    public partial class Store
    {
        public List<FeedbackReport> FeedbackReports { get; set; } = new List<FeedbackReport>();
    }

    public class FeedbackReport
    {
        public long Id { get; set; }

        public int? TenantId { get; set; }

        public long UserId { get; set; }

        public string Content { get; set; }

        public List<long> AttachmentIds { get; set; } = new List<long>();

        public bool SendFromMobile { get; set; }

        public long? MobileDeviceId { get; set; }

        public DateTime CreationTime { get; set; }
    }

    public class FeedbackAppService : AppServiceBase, IFeedbackAppService
    {
        public Task SendFeedBack(SendFeedBackInputDto input)
        {
            CheckPermission("Pages.Feedback");
            var user = CurrentUser;
            if (string.IsNullOrWhiteSpace(input.Content))
            {
                throw new UserFriendlyException("Describe the problem first.");
            }

            var attachments = (input.Attachments ?? new List<Ralvavik.Belnetix.Attachment.Dto.GetAttachmentOutputDto>())
                .Select(a => Store.UploadedAttachments.FirstOrDefault(x => x.Id == a.Id && x.TenantId == user.TenantId) ?? throw new UserFriendlyException("One of the images was not uploaded."))
                .ToList();
            var report = new FeedbackReport
            {
                Id = Store.NextId(),
                TenantId = user.TenantId,
                UserId = user.Id,
                Content = input.Content,
                AttachmentIds = attachments.Select(a => a.Id).ToList(),
                SendFromMobile = input.SendFromMobile,
                MobileDeviceId = input.MobileDeviceId,
                CreationTime = DateTime.UtcNow
            };
            Store.FeedbackReports.Add(report);

            var tenant = Store.Tenants.First(t => t.Id == user.TenantId);
            var to = tenant.Contact?.Email ?? Store.Users.FirstOrDefault(u => u.TenantId == tenant.Id && u.IsAdmin)?.EmailAddress;
            var body = "From: " + user.FullName + " (" + user.EmailAddress + ")" + Environment.NewLine
                + (input.SendFromMobile ? "Sent from the app, device " + input.MobileDeviceId + Environment.NewLine : "")
                + Environment.NewLine + input.Content
                + string.Concat(attachments.Select(a => Environment.NewLine + a.Filename + ": " + Files.Url(Session, a.FileId)));
            Store.SendMail(to, "Problem report #" + report.Id + " from " + user.FullName, body);
            return Task.CompletedTask;
        }
    }
}
