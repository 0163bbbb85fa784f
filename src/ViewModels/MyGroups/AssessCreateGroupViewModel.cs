/*
 * Lists groups that are waiting for assessment and lets the user approve or reject each one.
 * InitializeAsync either loads the inactive groups from the group list service or takes a
 * collection passed in as navigation data. The approve and reject commands both go through
 * AssessGroup. It asks the user to confirm, marks the DTO with the decision and sends it to the
 * service as a one-element list. When the request completes, it removes the group from the local
 * collection and raises notifications so the empty-state flag updates.
 */
using MvvmHelpers;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Groups;
using Ralvavik.Belnetix.Groups.Dto;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.ViewModels.Base;

namespace Ralvavik.Belnetix.ViewModels.MyGroups
{
    /// <summary>
    /// Asses created group viewmodel.
    /// </summary>
    public class AssessCreateGroupViewModel : XamarinViewModel
    {
        #region Private Commands
        private ICommand _approveGroupCommand;
        private ICommand _rejectGroupCommand;
        #endregion
        #region Public Commands
        /// <summary>
        /// Each command is created on first read and then cached, so bindings always get the same
        /// instance; the tapped group arrives as the command parameter.
        /// </summary>
        public ICommand ApproveGroupCommand => _approveGroupCommand ?? (_approveGroupCommand = new AsyncCommandWithErrorTracking<InactiveGroupListDto>(ApproveGroup));
        public ICommand RejectGroupCommand => _rejectGroupCommand ?? (_rejectGroupCommand = new AsyncCommandWithErrorTracking<InactiveGroupListDto>(RejectGroup));
        #endregion
        public ObservableRangeCollection<InactiveGroupListDto> InactiveGroups
        {
            get => _inactiveGroups;
            // Raising InactiveGroupsPresent here keeps the empty-state binding in step when the
            // whole collection is replaced; removals inside the existing collection raise it
            // separately in AssessGroup.
            set => SetProperty(ref _inactiveGroups, value, () => { RaisePropertyChanged(() => InactiveGroupsPresent); });
        }
        ObservableRangeCollection<InactiveGroupListDto> _inactiveGroups = new ObservableRangeCollection<InactiveGroupListDto>();

        /// <summary>
        /// Computed on every read, so the view only sees a new value when a change notification for
        /// this property is raised.
        /// </summary>
        public bool InactiveGroupsPresent => InactiveGroups.Any();

        private readonly IGroupListAppService _groupListAppService;
        public AssessCreateGroupViewModel(IGroupListAppService groupListAppService)
        {
            _groupListAppService = groupListAppService;
        }

        public override Task InitializeAsync(object navigationData)
        {
            PageAdded();

            // Null navigation data means no list was handed over, so the groups are fetched from
            // the server with error dialogs turned off.
            if (navigationData == null)
            {
                return WebRequestExecuter.Execute(() => _groupListAppService.GetInactiveGroups(), result =>
                    {
                        InactiveGroups = new ObservableRangeCollection<InactiveGroupListDto>(result);
                        return Task.CompletedTask;
                    }, showErrorsDialogs: false);
            }

            // Otherwise the navigation data must be an ObservableRangeCollection of
            // InactiveGroupListDto; any other type makes this cast throw InvalidCastException.
            InactiveGroups = (ObservableRangeCollection<InactiveGroupListDto>) navigationData;
            return Task.CompletedTask;
        }

        public override void PageAdded()
        {
            base.PageAdded();
        }

        private Task ApproveGroup(InactiveGroupListDto group)
        {
            return AssessGroup(group, true);
        }

        private Task RejectGroup(InactiveGroupListDto group)
        {
            return AssessGroup(group, false);
        }

        private async Task AssessGroup(InactiveGroupListDto group, bool isApproved)
        {
            // The confirmation message depends on the action and includes the group's name.
            var answer = await UserDialogs.Instance.ConfirmAsync(
                isApproved ? L.Localize("OrganizationGroupApprove", group.Name) : L.Localize("OrganizationGroupReject", group.Name),
                okText: L.Localize("Ok"),
                cancelText: L.Localize("Cancel"));

            if (answer)
            {
                await SetBusyAsync(() =>
                {
                    // The decision is written onto the same DTO that is shown in the list, so this
                    // object carries it to the server and is then removed; if the request does not
                    // complete, the flag stays set on the still-listed item.
                    group.IsApproved = isApproved;
                    var groupInput = new System.Collections.Generic.List<InactiveGroupListDto> { group };

                    return WebRequestExecuter.Execute(() => _groupListAppService.AssessCreateGroup(groupInput),
                        () =>
                        {
                            // Runs as the completion callback of the request; after removing the
                            // group it raises both notifications, so InactiveGroupsPresent turns
                            // false once the last group is gone.
                            InactiveGroups.Remove(group);
                            RaisePropertyChanged(() => InactiveGroups);
                            RaisePropertyChanged(() => InactiveGroupsPresent);
                            return Task.CompletedTask;
                        }, showErrorsDialogs: false);
                });
            }
        }
    }
}
