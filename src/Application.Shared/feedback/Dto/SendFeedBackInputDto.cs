using System.Collections.Generic;
using Ralvavik.Belnetix.Attachment.Dto;

namespace Ralvavik.Belnetix.feedback.Dto
{
    public class SendFeedBackInputDto
    {
        public string Content { get; set; }

        public List<GetAttachmentOutputDto> Attachments { get; set; }

        public bool SendFromMobile { get; set; }

        public long? MobileDeviceId { get; set; }
    }
}
