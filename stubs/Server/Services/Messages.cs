// Stand-in for the backend: the stored messages, who receives them and which carer is whose parent.
using System;
using System.Collections.Generic;
using System.Linq;
using Abp.UI;
using Ralvavik.Belnetix.Attachment.Dto;

namespace StandIn.Server
{
    public partial class Store
    {
        public List<Message> Messages { get; set; } = new List<Message>();

        /// <summary>Carer to child: whose carers a pupil's carers are.</summary>
        public List<ChildLink> ChildLinks { get; set; } = new List<ChildLink>();
    }

    public class ChildLink
    {
        public long CarerId { get; set; }

        public long PupilId { get; set; }
    }

    public class Message
    {
        public long Id { get; set; }

        public int? TenantId { get; set; }

        public long AuthorId { get; set; }

        public string Title { get; set; }

        public string Content { get; set; }

        public bool CommentsEnabled { get; set; }

        public DateTime CreationTime { get; set; }

        public DateTime? EditTime { get; set; }

        public bool AuthorRead { get; set; } = true;

        public bool AuthorDeleted { get; set; }

        /// <summary>Ids of the uploaded attachments, images first as the author sent them.</summary>
        public List<long> AttachmentIds { get; set; } = new List<long>();

        public List<GetAttachmentOutputDto> Attachments(Store store, Session session)
        {
            return AttachmentIds.Select(id => store.UploadedAttachments.First(a => a.Id == id).ToDto(session)).ToList();
        }

        public List<MessageReceiver> Receivers { get; set; } = new List<MessageReceiver>();

        public List<MessageComment> Comments { get; set; } = new List<MessageComment>();

        public DateTime LastActivityFor(User user)
        {
            return CommentsFor(user).Select(c => c.CreationTime).Append(EditTime ?? CreationTime).Max();
        }

        public MessageReceiver Receiver(long userId)
        {
            return Receivers.FirstOrDefault(r => r.UserId == userId);
        }

        /// <summary>The message as the user may see it: sent by them or received and not deleted.</summary>
        public static Message Find(Store store, User user, long id)
        {
            var message = store.Messages.FirstOrDefault(m => m.Id == id && m.TenantId == user.TenantId);
            if (message == null || (message.AuthorId == user.Id ? message.AuthorDeleted : message.Receiver(user.Id)?.HasDeleted != false))
            {
                throw new UserFriendlyException("This message does not exist or was removed.");
            }

            return message;
        }

        /// <summary>The author sees every comment; a recipient their own and the author's.</summary>
        public IEnumerable<MessageComment> CommentsFor(User user)
        {
            return Comments.Where(c => AuthorId == user.Id || c.UserId == user.Id || c.UserId == AuthorId);
        }

        /// <summary>
        /// Something new from the author is unread for every recipient; something new from a
        /// recipient only for the author (the one other person who sees it).
        /// </summary>
        public void MarkUnreadFor(long changedBy)
        {
            if (changedBy == AuthorId)
            {
                Receivers.ForEach(r => r.HasRead = false);
            }
            else
            {
                AuthorRead = false;
            }
        }
    }

    public class MessageReceiver
    {
        public long UserId { get; set; }

        public bool HasRead { get; set; }

        public bool HasDeleted { get; set; }
    }

    public class MessageComment
    {
        public long Id { get; set; }

        public long UserId { get; set; }

        public string Text { get; set; }

        public DateTime CreationTime { get; set; }

        public bool IsDeleted { get; set; }
    }
}
