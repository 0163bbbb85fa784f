// Stand-in for the backend: writing and editing messages, and finding their recipients.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.UI;
using Abp.Web.Models.AbpUserConfiguration;
using Ralvavik.Belnetix.Attachment.Dto;
using Ralvavik.Belnetix.Messages;
using Ralvavik.Belnetix.Messages.Dto;

namespace StandIn.Server
{
    /// <summary>
    /// A user writes to people who share a group with them: staff and group admins to the group's
    /// carers, members and staff (and to whole groups), carers to the group's staff. A group
    /// recipient's Id is the group's id negated (IsGroup set), so it never equals a user's.
    /// </summary>
    public class MessageEditAppService : AppServiceBase, IMessageEditAppService
    {
        public Task<CreateOrUpdateMessageDto> GetIndividualMessageForEdit(GetMessageForEditInputDto input)
        {
            var message = OwnMessage(input.MessageId);
            return Task.FromResult(new CreateOrUpdateMessageDto
            {
                Id = message.Id,
                Title = message.Title,
                // The app sends each line as a paragraph; the form shows them as lines again.
                Content = Regex.IsMatch(message.Content, "^(<p>.*?</p>)+$") ? string.Join("\n", Regex.Matches(message.Content, "<p>(.*?)</p>").Select(m => m.Groups[1].Value)) : message.Content,
                CommentsEnabled = message.CommentsEnabled,
                Attachments = message.Attachments(Store, Session)
            });
        }

        /// <summary>Sends a new message, or changes one and sends it to the recipients added.</summary>
        public Task CreateOrEditMessage(CreateOrUpdateMessageDto input)
        {
            var user = CurrentUser;
            CheckPermission("Pages.Messages");
            if (string.IsNullOrWhiteSpace(input.Title))
            {
                throw new UserFriendlyException("Please enter a title.");
            }

            if (string.IsNullOrWhiteSpace(input.Content))
            {
                throw new UserFriendlyException("Please write a message.");
            }

            var userIds = (input.Recipients ?? new List<UserMessageRecipientDto>()).SelectMany(r => r.IsGroup ? SelectedInGroup(user, r) : new[] { Reachable(user, r.Id).Id }).Distinct().ToList();
            var message = input.Id.HasValue ? OwnMessage(input.Id.Value) : null;
            if (message == null)
            {
                if (userIds.Count == 0)
                {
                    throw new UserFriendlyException("Please choose at least one recipient.");
                }

                message = new Message { Id = Store.NextId(), TenantId = user.TenantId, AuthorId = user.Id, CreationTime = DateTime.UtcNow };
                Store.Messages.Add(message);
            }
            else
            {
                message.EditTime = DateTime.UtcNow;
            }

            message.Title = input.Title.Trim();
            message.Content = input.Content;
            message.CommentsEnabled = input.CommentsEnabled;
            message.AttachmentIds = (input.Attachments ?? new List<GetAttachmentOutputDto>())
                .Select(a => Store.UploadedAttachments.FirstOrDefault(u => u.Id == a.Id && u.TenantId == user.TenantId)?.Id ?? throw new UserFriendlyException("The file " + a.Filename + " was not uploaded."))
                .ToList();
            message.Receivers.AddRange(userIds.Where(id => message.Receiver(id) == null).Select(id => new MessageReceiver { UserId = id }));
            message.MarkUnreadFor(user.Id);
            return Task.CompletedTask;
        }

        /// <summary>Removes the message for everyone; only its author may.</summary>
        public Task DeleteMessage(EntityDto<long> input)
        {
            Store.Messages.Remove(OwnMessage(input.Id));
            return Task.CompletedTask;
        }

        /// <summary>Groups, people and pupils (standing for their carers) whose name has the text.</summary>
        public Task<List<RecipientDto>> GetRecipientsForSearch(AbpStringValueDto input)
        {
            var user = CurrentUser;
            var query = input.Value?.Trim() ?? "";
            var found = new List<RecipientDto>();
            var groups = WritableGroups(user).ToList();
            if (groups.Count > 0 && "All groups".Contains(query, StringComparison.OrdinalIgnoreCase))
            {
                found.Add(new RecipientDto { Name = "All groups", IsAllGroups = true, ProfilePictureUrl = "" });
            }

            found.AddRange(groups.Select(g => new RecipientDto { Name = g.Name, GroupId = g.Id, ProfilePictureUrl = "" }));
            found.AddRange(ReachableUsers(user).Select(u => new RecipientDto
            {
                Name = u.FullName,
                UserId = u.Id,
                ProfilePictureUrl = ProfilePictures.Url(Session, u),
                IsStaff = u.IsStaff,
                IsMember = !u.IsStaff
            }));
            found.AddRange(groups.SelectMany(g => g.Members.Where(m => m.Value == "Pupil").Select(m => m.Key)).Distinct()
                .Select(id => Store.Users.First(u => u.Id == id))
                .Select(p => new RecipientDto { Name = p.FullName, StudentName = p.FullName, UserId = p.Id, IsStudent = true }));
            return Task.FromResult(found.Where(r => r.IsAllGroups || r.Name.Contains(query, StringComparison.OrdinalIgnoreCase)).ToList());
        }

        /// <summary>
        /// Turns search hits into recipients: a group with its members, carers (by pupil) and staff
        /// all selected; all groups into each group; a pupil into their carers; a user as is.
        /// </summary>
        public Task<List<UserMessageRecipientDto>> FindUsersForRecipients(GetUsersForRecipientsDto input)
        {
            var user = CurrentUser;
            var result = new List<UserMessageRecipientDto>();
            foreach (var hit in input.Recipients ?? new List<RecipientDto>())
            {
                if (hit.IsAllGroups || hit.GroupId.HasValue)
                {
                    var groups = WritableGroups(user).Where(g => hit.IsAllGroups || g.Id == hit.GroupId).ToList();
                    if (groups.Count == 0)
                    {
                        throw new UserFriendlyException("You cannot write to this group.");
                    }

                    result.AddRange(groups.Select(g => GroupRecipient(user, g)));
                }
                else if (hit.IsStudent)
                {
                    var carers = Store.ChildLinks.Where(l => l.PupilId == hit.UserId).Select(l => l.CarerId)
                        .Where(id => ReachableUsers(user).Any(u => u.Id == id)).ToList();
                    if (carers.Count == 0)
                    {
                        throw new UserFriendlyException("This pupil has no carers you can write to.");
                    }

                    result.AddRange(carers.Select(id => UserRecipient(Reachable(user, id))));
                }
                else
                {
                    result.Add(UserRecipient(Reachable(user, hit.UserId ?? 0)));
                }
            }

            return Task.FromResult(result.GroupBy(r => (r.IsGroup, r.Id)).Select(r => r.First()).ToList());
        }

        private Message OwnMessage(long id)
        {
            var message = Message.Find(Store, CurrentUser, id);
            if (message.AuthorId != CurrentUser.Id)
            {
                throw new UserFriendlyException("Only the author can change this message.");
            }

            return message;
        }

        private IEnumerable<Group> WritableGroups(User user)
        {
            return Store.Groups.Where(g => g.TenantId == user.TenantId
                && (user.IsAdmin || (g.Members.TryGetValue(user.Id, out var role) && (role == "Teacher" || role == "GroupAdmin"))));
        }

        /// <summary>Everyone but pupils in the groups the user writes to; the staff of the user's other groups.</summary>
        private IEnumerable<User> ReachableUsers(User user)
        {
            var writable = WritableGroups(user).ToList();
            var ids = Store.Groups.Where(g => g.TenantId == user.TenantId && g.Members.ContainsKey(user.Id))
                .SelectMany(g => g.Members.Where(m => m.Value == "Teacher" || m.Value == "GroupAdmin"))
                .Concat(writable.SelectMany(g => g.Members.Where(m => m.Value != "Pupil")))
                .Select(m => m.Key);
            return Store.Users.Where(u => u.TenantId == user.TenantId && u.Id != user.Id && (ids.Contains(u.Id) || (user.IsStaff && u.IsStaff)))
                .OrderBy(u => u.FullName);
        }

        private User Reachable(User user, long id)
        {
            return ReachableUsers(user).FirstOrDefault(u => u.Id == id) ?? throw new UserFriendlyException("You cannot write to this person.");
        }

        private static UserMessageRecipientDto UserRecipient(User user)
        {
            return new UserMessageRecipientDto { Id = user.Id, Title = user.FullName, Count = 1, RecipientCount = 1 };
        }

        private UserMessageRecipientDto GroupRecipient(User user, Group group)
        {
            MessageToUserDto ToUser(long id) => new MessageToUserDto { UserId = id, FullName = Store.Users.First(u => u.Id == id).FullName, IsSelected = true };
            var members = group.Members.Where(m => m.Key != user.Id).ToList();
            var carers = members.Where(m => m.Value == "Pupil")
                .Select(p => new MessageToCarersDto
                {
                    Name = Store.Users.First(u => u.Id == p.Key).FullName,
                    Carers = Store.ChildLinks.Where(l => l.PupilId == p.Key && members.Any(m => m.Key == l.CarerId && m.Value == "Carer")).Select(l => ToUser(l.CarerId)).ToList()
                })
                .Where(c => c.Carers.Count > 0).ToList();
            var linked = carers.SelectMany(c => c.Carers).Select(c => c.UserId).ToList();
            var recipient = new UserMessageRecipientDto
            {
                Id = -group.Id,
                Title = group.Name,
                IsGroup = true,
                MemberRecipients = members.Where(m => m.Value != "Teacher" && m.Value != "Pupil" && !linked.Contains(m.Key)).Select(m => ToUser(m.Key)).ToList(),
                StaffRecipients = members.Where(m => m.Value == "Teacher").Select(m => ToUser(m.Key)).ToList(),
                CarerRecipients = carers
            };
            recipient.Count = recipient.MemberRecipients.Count + recipient.StaffRecipients.Count + linked.Distinct().Count();
            recipient.RecipientCount = recipient.Count;
            return recipient;
        }

        /// <summary>The selected users of a group recipient, each of whom must still be in the group.</summary>
        private IEnumerable<long> SelectedInGroup(User user, UserMessageRecipientDto recipient)
        {
            var group = WritableGroups(user).FirstOrDefault(g => g.Id == -recipient.Id) ?? throw new UserFriendlyException("You cannot write to this group.");
            var selected = (recipient.MemberRecipients ?? new List<MessageToUserDto>())
                .Concat(recipient.StaffRecipients ?? new List<MessageToUserDto>())
                .Concat((recipient.CarerRecipients ?? new List<MessageToCarersDto>()).SelectMany(c => c.Carers ?? new List<MessageToUserDto>()))
                .Where(u => u.IsSelected).Select(u => u.UserId).ToList();
            if (selected.Any(id => !group.Members.ContainsKey(id) || group.Members[id] == "Pupil"))
            {
                throw new UserFriendlyException("Someone you chose is not a member of " + group.Name + ".");
            }

            return selected.Where(id => id != user.Id);
        }
    }
}
