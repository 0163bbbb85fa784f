/*
 * Pages the current user's school list from the server, 20 rows at a time. The first page loads
 * under the busy indicator when the page opens. Later pages load without it, once the view reports
 * that the last loaded row has appeared. The total count from each response and _isLoading decide
 * whether another request goes out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Abp.Application.Services.Dto;
using MvvmHelpers;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Models.Tenants;
using Ralvavik.Belnetix.MultiTenancy;
using Ralvavik.Belnetix.ViewModels.Base;

namespace Ralvavik.Belnetix.ViewModels
{
    /// <summary>
    /// Lists the schools of the current user page by page.
    /// </summary>
    public class TenantsViewModel : XamarinViewModel
    {
        private const int PageSize = 20;

        private readonly ITenantAppService _tenantAppService;
        private ObservableRangeCollection<TenantListModel> _tenants = new ObservableRangeCollection<TenantListModel>();
        /// <summary>
        /// Zero until the first response arrives, so LoadMoreTenantsIfNeedsAsync does nothing
        /// before then.
        /// </summary>
        private int _totalCount;
        private bool _isLoading;

        public ObservableRangeCollection<TenantListModel> Tenants
        {
            get => _tenants;
            set => SetProperty(ref _tenants, value);
        }

        public TenantsViewModel(ITenantAppService tenantAppService)
        {
            _tenantAppService = tenantAppService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            return SetBusyAsync(LoadNextPage);
        }

        /// <summary>
        /// Loads the next page once the last loaded row appears and the server has more schools.
        /// </summary>
        public Task LoadMoreTenantsIfNeedsAsync(TenantListModel tenant)
        {
            // Example: with 40 of 45 schools loaded, the 40th row appearing requests SkipCount 40
            // and MaxResultCount 20, and 5 rows come back. At 45 of 45 the count check stops any
            // further request.
            if (tenant == null || _isLoading || Tenants.Count >= _totalCount || Tenants.LastOrDefault() != tenant)
            {
                return Task.CompletedTask;
            }

            return LoadNextPage();
        }

        private Task LoadNextPage()
        {
            // Set before the request and cleared in finallyAction, so rows that appear while a
            // page is in flight do not start a second request.
            _isLoading = true;
            return WebRequestExecuter.Execute(
                () => _tenantAppService.GetTenants(new PagedResultRequestDto { SkipCount = Tenants.Count, MaxResultCount = PageSize }),
                result =>
                {
                    _totalCount = result.TotalCount;
                    Tenants.AddRange(ObjectMapper.Map<List<TenantListModel>>(result.Items));
                    return Task.CompletedTask;
                },
                finallyAction: () => _isLoading = false);
        }
    }
}
