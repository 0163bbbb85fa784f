// Stand-in for the backend: the signed-in user's messages, sent and received, searched and paged.
using System;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Ralvavik.Belnetix.Messages;
using Ralvavik.Belnetix.Messages.Dto;

namespace StandIn.Server
{
    public class MessageListAppService : AppServiceBase, IMessageListAppService
    {
        public Task<PagedResultDto<UserMessagesDto>> GetUserMessages(GetUserMessagesInputDto input)
        {
            var user = CurrentUser;
            CheckPermission("Pages.Messages");
            var query = input.SearchQuery?.Trim() ?? "";
            var items = Store.Messages
                .Where(m => m.TenantId == user.TenantId && (m.AuthorId == user.Id ? !m.AuthorDeleted : m.Receiver(user.Id)?.HasDeleted == false))
                .Select(m => new { Message = m, Author = Store.Users.First(u => u.Id == m.AuthorId) })
                .Where(x => query.Length == 0 || new[] { x.Message.Title, x.Message.Content, x.Author.FullName }
                    .Any(text => text != null && text.Contains(query, StringComparison.OrdinalIgnoreCase)))
                .Select(x => new UserMessagesDto
                {
                    Id = x.Message.Id,
                    Title = x.Message.Title,
                    AuthorName = x.Author.FullName,
                    AuthorProfilePicture = ProfilePictures.Url(Session, x.Author),
                    LastActivityDateTime = x.Message.LastActivityFor(user),
                    MessageRead = x.Message.AuthorId == user.Id ? x.Message.AuthorRead : x.Message.Receiver(user.Id).HasRead,
                    ShowMailIcon = !x.Message.CommentsFor(user).Any()
                })
                .Where(m => !input.ShowUnreadMessagesOnly || !m.MessageRead)
                .OrderByDescending(m => m.LastActivityDateTime)
                .ToList();
            return Task.FromResult(new PagedResultDto<UserMessagesDto>(items.Count, items.Skip(input.SkipCount).Take(input.MaxResultCount).ToList()));
        }
    }
}
