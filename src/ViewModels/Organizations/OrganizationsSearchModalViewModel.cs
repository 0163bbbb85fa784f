/*
 * Runs a modal that searches organizations of one type and returns the user's pick to the page
 * that opened it. InitializeAsync stores the type code, which drives the placeholder text, the
 * create-new button, the search request and the message payload, so it must run before anything
 * else. Typing in the search bar loads matching organizations from the onboarding service. Picking
 * one, or pressing create-new for type "3", closes the modal and then broadcasts an
 * OrganizationSearchDto under OrganizationAdded. OrganizationsCreateUserViewModel subscribes to
 * that message.
 */
using Acr.UserDialogs;
using Abp.Application.Services.Dto;
using Abp.Extensions;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmHelpers;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Onboarding;
using Ralvavik.Belnetix.Onboarding.Dto;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Collections.Generic;
using System;
using System.Collections.Specialized;

namespace Ralvavik.Belnetix.ViewModels.Organizations
{
    [Preserve(AllMembers = true)]
    public class OrganizationsSearchModalViewModel : XamarinViewModel
    {
        /// <summary>
        /// SearchQuery is a plain property with no change notification, and it is only written by
        /// SearchBarTextChanged.
        /// </summary>
        public string SearchQuery { get; set; }

        public ICommand SearchCommand => _searchCommand ??=
            new AsyncCommandWithErrorTracking<FocusEventArgs>(SearchBarTextChanged);
        ICommand _searchCommand;

        public ICommand OrganizationSelectedCommand => _organizationSelectedCommand ??=
            new AsyncCommandWithErrorTracking<ComboboxItemDto>(OrganizationSelected);
        ICommand _organizationSelectedCommand;

        public ICommand GoBackCommand => _goBackCommand ??=
            new AsyncCommandWithErrorTracking(GoBack);
        ICommand _goBackCommand;

        public ICommand CreateNewTenantTypeOtherCommand => _createNewTenantTypeOtherCommand ??=
            new AsyncCommandWithErrorTracking(CreateNewTenantTypeOther);
        ICommand _createNewTenantTypeOtherCommand;

        public ObservableRangeCollection<ComboboxItemDto> SearchOrganizations
        {
            get => _searchOrganizations;
            set => SetProperty(ref _searchOrganizations, value);
        }
        ObservableRangeCollection<ComboboxItemDto> _searchOrganizations = new ObservableRangeCollection<ComboboxItemDto>();

        /// <summary>
        /// The value is computed from a field and has no notifying setter, so InitializeAsync
        /// raises it by hand.
        /// </summary>
        public bool ShowCreateNewButton => _organizationType == "3"; // 3 = other

        public string SearchPlaceholderText
        {
            // Codes "0" to "2" each get their own text, and any other code, including "3", falls
            // back to the "other" text.
            get =>
                _organizationType switch
                {
                    "0" => L.Localize("OrganizationSearchSchool"),
                    "1" => L.Localize("OrganizationSearchIkc"),
                    "2" => L.Localize("OrganizationSearchDaycare"),
                    _   => L.Localize("OrganizationSearchOther")
                };
        }

        private readonly IOnboardingAppService _onboardingAppService;
        private string _organizationType;

        public OrganizationsSearchModalViewModel(IOnboardingAppService onboardingAppService)
        {
            _onboardingAppService = onboardingAppService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            // The code is kept as a string, compared as a string here and parsed with int.Parse
            // only when searching; a null payload throws.
            _organizationType = navigationData.ToString();

            RaisePropertyChanged(() => SearchPlaceholderText);
            RaisePropertyChanged(() => ShowCreateNewButton);

            return Task.CompletedTask;
        }

        private Task SearchBarTextChanged(FocusEventArgs args)
        {
            var searchBar = (SearchBar)args.VisualElement;
            // Empty or whitespace text makes no request and leaves the previous results listed.
            if (searchBar.Text.IsNullOrWhiteSpace())
            {
                return Task.CompletedTask;
            }

            return SetBusyAsync(() =>
            {
                SearchQuery = searchBar.Text;

                return GetOrganizations();
            }, L.Localize("BusyLoading"));
        }

        private Task GetOrganizations()
        {
            // Repeats the whitespace guard, so GetOrganizations never sends an empty query,
            // whoever calls it.
            if (SearchQuery.IsNullOrWhiteSpace())
            {
                return Task.CompletedTask;
            }

            return WebRequestExecuter.Execute(
                () => _onboardingAppService.GetOrganizationsForFilter(SearchQuery, int.Parse(_organizationType)),
                result =>
                {
                    // Each search replaces the collection, so old results disappear even when the
                    // new search finds nothing and only the toast appears.
                    SearchOrganizations = new ObservableRangeCollection<ComboboxItemDto>();

                    if(result.Count == 0)
                    {
                        UserDialogs.Instance.Toast(L.Localize("NoResults"));
                    }
                    else
                    {
                        SearchOrganizations.AddRange(result, NotifyCollectionChangedAction.Add);
                    }

                    // Raised again after filling, so bindings that read the property pick up the
                    // populated list.
                    RaisePropertyChanged(() => SearchOrganizations);
                    
                    return Task.CompletedTask;
                }, null, null, true);
        }

        private async Task OrganizationSelected(ComboboxItemDto selectedOrganization)
        {
            var dto = new OrganizationSearchDto()
            {
                Id = selectedOrganization.Value,
                Type = _organizationType
            };

            // The modal closes before the message is sent, so the listener's navigation starts
            // from the underlying page.
            await ModalService.CloseModalAsync();
            MessagingCenter.Instance.Send(this, MessagingCenterKeys.OrganizationAdded, dto);
        }

        private async Task CreateNewTenantTypeOther()
        {
            // The "new" id is a marker value; together with type "3" the create-user page treats
            // it as a new "other" organization and skips the server check.
            var dto = new OrganizationSearchDto()
            {
                Id = "new",
                Type = _organizationType
            };

            await ModalService.CloseModalAsync();
            MessagingCenter.Instance.Send(this, MessagingCenterKeys.OrganizationAdded, dto);
        }

        private Task GoBack()
        {
            // Closing this way sends no message, so the create-user page keeps its state and does
            // not navigate.
            return ModalService.CloseModalAsync();
        }
    }
}
