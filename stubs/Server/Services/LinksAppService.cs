// Stand-in for the backend: the school's links, which staff keep up to date.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using Abp.UI;
using Ralvavik.Belnetix.Links;

namespace StandIn.Server
{
    public partial class Store
    {
        public List<Link> Links { get; set; } = new List<Link>();
    }

    public class Link
    {
        public long Id { get; set; }

        public int? TenantId { get; set; }

        public string Url { get; set; }
    }

    public class LinksAppService : AppServiceBase, ILinksAppService
    {
        public Task<List<LinkOutputDto>> GetLinks()
        {
            CheckPermission("Pages.Links");
            return Task.FromResult(Store.Links.Where(l => l.TenantId == CurrentUser.TenantId).Select(l => new LinkOutputDto { Id = l.Id, Url = l.Url }).ToList());
        }

        public Task<bool> CanCreateOrUpdateLink()
        {
            return Task.FromResult(CurrentUser.IsStaff);
        }

        public Task<CreateOrUpdateLinkDto> GetLinkForEdit(long id)
        {
            var link = Find(id);
            return Task.FromResult(new CreateOrUpdateLinkDto { Id = link.Id, Url = link.Url });
        }

        /// <summary>No Id creates a link; the address must be a full web address.</summary>
        public Task CreateOrUpdateLink(CreateOrUpdateLinkDto input)
        {
            var link = input.Id > 0 ? Find(input.Id.Value) : CheckStaff(new Link { Id = Store.NextId(), TenantId = CurrentUser.TenantId });
            var url = input.Url?.Trim();
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
            {
                throw new UserFriendlyException("Enter a full web address, starting with http:// or https://.");
            }

            link.Url = url;
            if (!Store.Links.Contains(link))
            {
                Store.Links.Add(link);
            }

            return Task.CompletedTask;
        }

        public Task DeleteLink(EntityDto<long> input)
        {
            Store.Links.Remove(Find(input.Id));
            return Task.CompletedTask;
        }

        private Link Find(long id)
        {
            return CheckStaff(Store.Links.FirstOrDefault(l => l.Id == id && l.TenantId == CurrentUser.TenantId) ?? throw new UserFriendlyException("This link does not exist."));
        }

        private Link CheckStaff(Link link)
        {
            return CurrentUser.IsStaff ? link : throw new UserFriendlyException("Only the school's staff can change links.");
        }
    }
}
