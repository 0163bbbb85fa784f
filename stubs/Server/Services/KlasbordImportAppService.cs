// Stand-in for the backend: the import wizard that brings users and posts of a group in the old
// system (see ImportSource.cs) into a group of the school.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.UI;
using Ralvavik.Belnetix.Import;

namespace StandIn.Server
{
    public class KlasbordImportAppService : AppServiceBase, IKlasbordImportAppService
    {
        public Task<string> GetBelnetixGroupName(long groupId)
        {
            return Task.FromResult(Group.Managed(Store, CurrentUser, groupId).Name);
        }

        /// <summary>Signs in to the old system and lists its groups, matched to the school's by source key.</summary>
        public Task<List<ImportGroupDto>> GetGroupsFromKlasbord(string emailAddress, string password)
        {
            var user = CurrentUser;
            var account = Store.ImportSourceAccounts.FirstOrDefault(a => string.Equals(a.EmailAddress, emailAddress?.Trim(), StringComparison.OrdinalIgnoreCase));
            if (account == null || account.Password != password)
            {
                throw new UserFriendlyException("The email address or password is not correct.", "Use the account of the old class app.");
            }

            Store.ImportSignIns[user.Id] = account;
            return Task.FromResult(account.Groups.Select(s =>
            {
                var match = Store.Groups.FirstOrDefault(g => g.TenantId == user.TenantId && g.ImportSourceKey == s.SourceKey);
                return new ImportGroupDto { Name = s.Name, SourceKey = s.SourceKey, IsMatchedBySourceKey = match != null, ExistingGroupId = match?.Id, NewGroup = match == null };
            }).ToList());
        }

        /// <summary>The users of the chosen groups, matched to the school's users by source key, else by email address.</summary>
        public Task<ImportFromKlasbordOutputDto> ImportFromKlasbord(ImportFromKlasbordDto input)
        {
            var tenantId = CurrentUser.TenantId;
            var sources = SignedIn().Groups.Where(g => input.Groups != null && input.Groups.Contains(g.SourceKey)).ToList();
            if (sources.Count == 0)
            {
                throw new UserFriendlyException("Choose a group to import.");
            }

            var users = sources.SelectMany(g => g.Users).GroupBy(u => u.SourceKey).Select(x => x.First()).Select(s =>
            {
                var byKey = Store.Users.FirstOrDefault(u => u.TenantId == tenantId && u.ImportSourceKey == s.SourceKey);
                var existing = byKey ?? (string.IsNullOrEmpty(s.EmailAddress) ? null
                    : Store.Users.FirstOrDefault(u => u.TenantId == tenantId && string.Equals(u.EmailAddress, s.EmailAddress, StringComparison.OrdinalIgnoreCase)));
                return new ImportUserDto { FullName = s.FullName, SourceKey = s.SourceKey, IsMatchedBySourceKey = byKey != null, ExistingUserId = existing?.Id, NewUser = existing == null };
            });
            return Task.FromResult(new ImportFromKlasbordOutputDto { ImportUsers = users.ToList() });
        }

        /// <summary>
        /// Puts the chosen users into the school's group (creating those without an account),
        /// links carers to their imported children and, when asked, copies the group's posts.
        /// </summary>
        public Task ImportFromKlasbordMatchUsersAndGroups(ImportFromKlasbordInputDto input)
        {
            var user = CurrentUser;
            var account = SignedIn();
            foreach (var importGroup in input.ImportGroups ?? new List<ImportGroupDto>())
            {
                var source = account.Groups.FirstOrDefault(g => g.SourceKey == importGroup.SourceKey)
                    ?? throw new UserFriendlyException("This group is not in your old account.");
                var group = Group.Managed(Store, user, importGroup.ExistingGroupId ?? throw new UserFriendlyException("Choose the group to import into."));
                group.ImportSourceKey = source.SourceKey;
                var imported = new Dictionary<string, User>();
                foreach (var chosen in input.ImportUsers ?? new List<ImportUserDto>())
                {
                    var s = source.Users.FirstOrDefault(u => u.SourceKey == chosen.SourceKey);
                    if (s == null)
                    {
                        continue;
                    }

                    var target = chosen.ExistingUserId == null ? null : Store.Users.FirstOrDefault(u => u.Id == chosen.ExistingUserId && u.TenantId == user.TenantId);
                    if (target == null)
                    {
                        target = new User
                        {
                            Id = Store.NextId(),
                            TenantId = user.TenantId,
                            UserName = s.EmailAddress ?? s.SourceKey,
                            Name = s.Name,
                            Surname = s.Surname,
                            EmailAddress = s.EmailAddress,
                            Roles = new List<string> { s.Role == "Teacher" || s.Role == "Pupil" ? s.Role : "Carer" }
                        };
                        Store.Users.Add(target);
                    }

                    target.ImportSourceKey = s.SourceKey;
                    if (!group.RolesOf(target.Id).Any())
                    {
                        group.Members[target.Id] = s.Role == "Teacher" && target.IsStaff ? "Teacher" : s.Role == "Pupil" && target.Roles.Contains("Pupil") ? "Pupil" : "Carer";
                    }

                    imported[s.SourceKey] = target;
                }

                foreach (var carer in source.Users.Where(u => imported.ContainsKey(u.SourceKey)))
                {
                    var carerId = imported[carer.SourceKey].Id;
                    foreach (var childId in carer.ChildKeys.Where(imported.ContainsKey).Select(k => imported[k].Id).ToList())
                    {
                        if (!Store.ChildLinks.Any(l => l.CarerId == carerId && l.PupilId == childId))
                        {
                            Store.ChildLinks.Add(new ChildLink { CarerId = carerId, PupilId = childId });
                        }
                    }
                }

                if (input.ImportPosts)
                {
                    foreach (var post in source.Posts)
                    {
                        var time = post.CreationTime.ToUniversalTime();
                        Store.Posts.Add(new Post
                        {
                            Id = Store.NextId(),
                            TenantId = user.TenantId,
                            AuthorId = post.AuthorKey != null && imported.TryGetValue(post.AuthorKey, out var author) ? author.Id : user.Id,
                            Title = post.Title ?? "",
                            Content = post.Content ?? "",
                            GroupIds = new List<long> { group.Id },
                            CommentsEnabled = true,
                            CreationTime = time,
                            PublishTime = time
                        });
                    }
                }
            }

            return Task.CompletedTask;
        }

        private ImportSourceAccount SignedIn()
        {
            return Store.ImportSignIns.TryGetValue(CurrentUser.Id, out var account) ? account : throw new UserFriendlyException("Sign in to your old account first.");
        }
    }
}
