// Stand-in for the backend: the admin's assessment of groups that staff created.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralvavik.Belnetix.Groups;
using Ralvavik.Belnetix.Groups.Dto;

namespace StandIn.Server
{
    public class GroupListAppService : AppServiceBase, IGroupListAppService
    {
        public Task<List<InactiveGroupListDto>> GetInactiveGroups()
        {
            CheckPermission("Pages.Administration.Groups");
            return Task.FromResult(Inactive().OrderBy(g => g.Name).Select(g => new InactiveGroupListDto { Id = g.Id, Name = g.Name }).ToList());
        }

        /// <summary>An approved group becomes active; a rejected one is removed.</summary>
        public Task AssessCreateGroup(List<InactiveGroupListDto> input)
        {
            CheckPermission("Pages.Administration.Groups");
            foreach (var item in input)
            {
                var group = Inactive().FirstOrDefault(g => g.Id == item.Id);
                if (group == null)
                {
                    throw new Abp.UI.UserFriendlyException("This group is not waiting for assessment.");
                }

                if (item.IsApproved)
                {
                    group.IsActive = true;
                }
                else
                {
                    Store.Groups.Remove(group);
                }
            }

            return Task.CompletedTask;
        }

        private IEnumerable<Group> Inactive()
        {
            return Store.Groups.Where(g => g.TenantId == CurrentUser.TenantId && !g.IsActive);
        }
    }
}
