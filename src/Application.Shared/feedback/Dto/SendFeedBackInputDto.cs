/*
 * Feedback input. Content is marked Required, so ABP input validation rejects a missing value;
 * attachments are optional, and a mobile sender can add its device id.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Ralvavik.Belnetix.Attachment.Dto;

namespace Ralvavik.Belnetix.feedback.Dto
{
    public class SendFeedBackInputDto
    {
        [Required]
        public string Content { get; set; }

        public List<GetAttachmentOutputDto> Attachments { get; set; }

        public bool SendFromMobile { get; set; }

        public long? MobileDeviceId { get; set; }
    }
}
