/*
 * Lists self-registered users who are waiting for approval and lets the user approve or reject
 * them one at a time. The list comes either from the server through the user list service or, when
 * the caller already has it, straight from the navigation data. Each approve or reject first asks
 * for confirmation. It then sends the user's decision to the server while the page is busy. On
 * success it removes that user from the bound collection, so the page only ever shows users who
 * have not yet been assessed.
 */
using Abp.Dependency;
using Ralvavik.Belnetix.ViewModels.Base;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Ralvavik.Belnetix.Validations;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.UI;
using Acr.UserDialogs;
using Ralvavik.Belnetix.ApiClient;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Groups;
using Ralvavik.Belnetix.Groups.Dto;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Services.Account;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Services.Navigation;
using Ralvavik.Belnetix.Users;
using Ralvavik.Belnetix.Views;
using MvvmHelpers;

namespace Ralvavik.Belnetix.ViewModels.Organizations
{
    public class OrganizationsAssessCreateUserViewModel : XamarinViewModel
    {
        private ICommand _approveUserCommand;
        /// <summary>
        /// Created on first access and cached, so the page always binds to the same command
        /// instance; the command passes the tapped list item to the handler.
        /// </summary>
        public ICommand ApproveUserCommand => _approveUserCommand ?? (_approveUserCommand = new AsyncCommandWithErrorTracking<PendingSelfRegisteredUserListDto>(ApproveAssessUser));

        private ICommand _rejectUserCommand;
        public ICommand RejectUserCommand => _rejectUserCommand ?? (_rejectUserCommand = new AsyncCommandWithErrorTracking<PendingSelfRegisteredUserListDto>(RejectAssessUser));

        private ObservableRangeCollection<PendingSelfRegisteredUserListDto> _usersToAssess = new ObservableRangeCollection<PendingSelfRegisteredUserListDto>();
        public ObservableRangeCollection<PendingSelfRegisteredUserListDto> UsersToAssess
        {
            get => _usersToAssess;
            // Replacing the collection must also refresh UsersToAssessPresent, because that value
            // is computed from the collection rather than stored.
            set => SetProperty(ref _usersToAssess, value, () =>
            {
                RaisePropertyChanged(() => UsersToAssessPresent);
            });
        }

        /// <summary>
        /// Evaluated on each read, so it only updates in the UI when a change notification is
        /// raised for it, as in the setter and after a removal.
        /// </summary>
        public bool UsersToAssessPresent => UsersToAssess.Any();

        private readonly IUserListAppService _userListAppService;

        public OrganizationsAssessCreateUserViewModel(IUserListAppService userListAppService)
        {
            _userListAppService = userListAppService;
        }

        public override async Task InitializeAsync(object navigationData)
        {
            PageAdded();

            // With no navigation data the pending users are fetched from the server; any other
            // value must be an ObservableRangeCollection of these DTOs, or the cast throws.
            if(navigationData == null)
            {
                await WebRequestExecuter.Execute(() => _userListAppService.GetPendingSelfRegisteredUsers(), result =>
                {
                    UsersToAssess = new ObservableRangeCollection<PendingSelfRegisteredUserListDto>(result);
                    return Task.CompletedTask;
                });
            }
            else
            {
                UsersToAssess = (ObservableRangeCollection<PendingSelfRegisteredUserListDto>)navigationData;
            }
        }

        public override void PageAdded()
        {
            base.PageAdded();
        }

        private Task ApproveAssessUser(PendingSelfRegisteredUserListDto user)
        {
            return AssessUser(user, true);
        }

        private Task RejectAssessUser(PendingSelfRegisteredUserListDto user)
        {
            return AssessUser(user, false);
        }

        private async Task AssessUser(PendingSelfRegisteredUserListDto user, bool isApproved)
        {
            // The user's name is passed into the localized text, so the dialog names the person
            // being approved or rejected.
            var confirmMessage = isApproved ? L.Localize("OnboardingUserApprove", user.Name) : L.Localize("OnboardingUserReject", user.Name);

            // Nothing is sent unless the user picks Ok; Cancel leaves the list unchanged.
            var shouldContinue = await UserDialogs.Instance.ConfirmAsync(confirmMessage, null, L.Localize("Ok"), L.Localize("Cancel"));

            if (shouldContinue)
            {
                await SetBusyAsync(() =>
                {
                    // The decision travels on the DTO itself, which is wrapped in a one-element
                    // list because the service call takes a list of users.
                    user.IsApproved = isApproved;
                    var groupInput = new List<PendingSelfRegisteredUserListDto>() { user };

                    return WebRequestExecuter.Execute(() => _userListAppService.AssessStartWithDcUser(groupInput), () =>
                    {
                        // Remove does not go through the UsersToAssess setter, so both
                        // notifications are raised by hand; when the last user is removed,
                        // UsersToAssessPresent turns false.
                        UsersToAssess.Remove(user);

                        RaisePropertyChanged(() => UsersToAssess);
                        RaisePropertyChanged(() => UsersToAssessPresent);

                        return Task.CompletedTask;
                    });
                });
            }
        }
    }
}
