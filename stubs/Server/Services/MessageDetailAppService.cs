// Stand-in for the backend: one message with its recipients, attachments and comments.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.UI;
using Ralvavik.Belnetix.Attachment.Dto;
using Ralvavik.Belnetix.Messages;
using Ralvavik.Belnetix.Messages.Dto;

namespace StandIn.Server
{
    public class MessageDetailAppService : AppServiceBase, IMessageDetailAppService
    {
        /// <summary>Shows the message and marks it read for the user.</summary>
        public Task<GetMessageDetailOutputDto> GetMessage(GetMessageDetailInputDto input)
        {
            var user = CurrentUser;
            var message = Message.Find(Store, user, input.MessageId);
            if (message.AuthorId == user.Id)
            {
                message.AuthorRead = true;
            }
            else
            {
                message.Receiver(user.Id).HasRead = true;
            }

            var isImage = new Func<GetAttachmentOutputDto, bool>(a => a.FileType == FileType.Image || a.FileType == FileType.Video);
            return Task.FromResult(new GetMessageDetailOutputDto
            {
                Title = message.Title,
                Content = message.Content,
                AuthorName = Store.Users.First(u => u.Id == message.AuthorId).FullName,
                CreationDate = message.CreationTime,
                EditDate = message.EditTime,
                Recipients = message.Receivers.Select(r => new { Receiver = r, User = Store.Users.First(u => u.Id == r.UserId) })
                    .Select(x => new UserMessageToUserOutputDto
                    {
                        FullName = x.User.FullName,
                        ProfilePicture = ProfilePictures.Url(Session, x.User),
                        HasRead = x.Receiver.HasRead,
                        CanSeeRecipientRead = message.AuthorId == user.Id,
                        UserHasDeletedPost = x.Receiver.HasDeleted
                    }).ToList(),
                Images = message.Attachments(Store, Session).Where(isImage).ToList(),
                Files = message.Attachments(Store, Session).Where(a => !isImage(a)).ToList(),
                MessageComments = Comments(message, user)
            });
        }

        /// <summary>Adds the user's comment and returns every comment the user sees.</summary>
        public Task<List<MessageCommentsDto>> CreateMessageComment(CreateMessageCommentDto input)
        {
            var user = CurrentUser;
            var message = Message.Find(Store, user, input.MessageId);
            if (!message.CommentsEnabled)
            {
                throw new UserFriendlyException("Comments are turned off for this message.");
            }

            if (string.IsNullOrWhiteSpace(input.Content))
            {
                throw new UserFriendlyException("Please write a comment first.");
            }

            message.Comments.Add(new MessageComment { Id = Store.NextId(), UserId = user.Id, Text = input.Content.Trim(), CreationTime = DateTime.UtcNow });
            message.MarkUnreadFor(user.Id);
            return Task.FromResult(Comments(message, user));
        }

        public Task DeleteComment(EntityDto<long> input)
        {
            var user = CurrentUser;
            var comment = Store.Messages.Where(m => m.TenantId == user.TenantId).SelectMany(m => m.Comments).FirstOrDefault(c => c.Id == input.Id);
            if (comment == null || comment.IsDeleted)
            {
                throw new UserFriendlyException("This comment does not exist or was removed.");
            }

            if (comment.UserId != user.Id)
            {
                throw new UserFriendlyException("You can only delete your own comments.");
            }

            comment.IsDeleted = true;
            return Task.CompletedTask;
        }

        /// <summary>Removes the message from the user's own list only; the others keep it.</summary>
        public Task DeleteMessageAsReceiver(EntityDto<long> input)
        {
            var user = CurrentUser;
            var message = Message.Find(Store, user, input.Id);
            if (message.AuthorId == user.Id)
            {
                message.AuthorDeleted = true;
            }
            else
            {
                message.Receiver(user.Id).HasDeleted = true;
            }

            return Task.CompletedTask;
        }

        private static List<MessageCommentsDto> Comments(Message message, User user)
        {
            return message.CommentsFor(user).OrderBy(c => c.CreationTime).Select(c => new MessageCommentsDto
            {
                Id = c.Id,
                Comment = c.IsDeleted ? "This comment was deleted." : c.Text,
                CreationDate = c.CreationTime,
                IsOwnComment = c.UserId == user.Id,
                IsDeleted = c.IsDeleted
            }).ToList();
        }
    }
}
