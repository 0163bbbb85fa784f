/*
 * Backs a modal that lists groups with their members' privacy consents. InitializeAsync keeps the
 * consent overviews passed as navigation data, turns each one into a collapsed PrivacyModalModel
 * in Groups and reads a tenant setting into HasIntegratedWebsite. ExpandGroupCommand later finds
 * the tapped group's entry by GroupId and fills in its per-user rows the first time, and
 * CloseCommand dismisses the modal. InitializeAsync must run before ExpandGroup, because the
 * lookup reads _groupEntries.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmHelpers;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Models.Timeline;
using Ralvavik.Belnetix.PrivacySettings.Dto;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels.Timeline
{
    public class PrivacyModalViewModel : XamarinViewModel
    {
        private ICommand _closeCommand;
        private ICommand _expandGroupCommand;
        private ObservableRangeCollection<PrivacyModalModel> _groups = new ObservableRangeCollection<PrivacyModalModel>();
        /// <summary>
        /// Raw navigation entries, kept so ExpandGroup can build user rows from the DTOs on demand.
        /// </summary>
        private IEnumerable<GroupUsersPrivacyConsentsOverviewDto> _groupEntries;
        private bool _hasIntegratedWebsite;
        private readonly IApplicationContext _applicationContext;

        public ICommand CloseCommand => _closeCommand ?? (_closeCommand = new AsyncCommandWithErrorTracking(CloseModalAsync));
        public ICommand ExpandGroupCommand => _expandGroupCommand ?? (_expandGroupCommand = new Command<PrivacyModalModel>(ExpandGroup));

        public ObservableRangeCollection<PrivacyModalModel> Groups
        {
            get => _groups;
            set => SetProperty(ref _groups, value);
        }

        public bool HasIntegratedWebsite
        {
            get => _hasIntegratedWebsite;
            set => SetProperty(ref _hasIntegratedWebsite, value);
        }

        public PrivacyModalViewModel(IApplicationContext applicationContext)
        {
            _applicationContext = applicationContext;
        }

        public override Task InitializeAsync(object navigationData)
        {
            // Direct cast: the navigation data must be a List of this DTO type or this throws
            // InvalidCastException; null passes the cast and then fails in Select.
            _groupEntries = (List<GroupUsersPrivacyConsentsOverviewDto>)navigationData;
            Groups = new ObservableRangeCollection<PrivacyModalModel>(_groupEntries.Select(x => new PrivacyModalModel
            {
                IsExpanded = false,
                GroupId = x.GroupId,
                GroupName = x.GroupName,
                IsVisible = x.IsVisible,
                UserConsents = x.UserConsents
            }));

            RaisePropertyChanged(() => Groups);

            // The setting is stored as text and only the exact string "True" turns the flag on, so
            // "true" or "1" leave it false; a missing key keeps the current value.
            if (_applicationContext.Configuration.Setting.Values.TryGetValue("App.Tenant.WebsiteKeyIsUsed", out var websiteKeyIsUsed))
            {
                HasIntegratedWebsite = websiteKeyIsUsed == "True";
            }

            return Task.CompletedTask;
        }

        private Task CloseModalAsync()
        {
            return ModalService.CloseModalAsync();
        }

        private void ExpandGroup(PrivacyModalModel group)
        {
            // Looks up by GroupId, where the first match wins; an unknown id gives null users, so
            // nothing is built.
            var users = _groupEntries.FirstOrDefault(x => x.GroupId == group.GroupId)?.UserConsents;

            // Builds rows only once: a group whose UserPrivacy already has items is left as it is,
            // and a group with no consents keeps its current collection.
            if (!group.UserPrivacy.Any() && users != null && users.Any())
            {
                group.UserPrivacy = new ObservableRangeCollection<UserPrivacyConsentModel>(users.Select(uc => new UserPrivacyConsentModel
                {
                    FullName = uc.FullName,
                    Relation = uc.Relation,
                    ShowOnPortalConsent = uc.ShowOnPortalConsent,
                    ShowOnWebsiteConsent = uc.ShowOnWebsiteConsent
                }));
            }
        }
    }
}
