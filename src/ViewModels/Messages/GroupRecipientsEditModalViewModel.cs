/*
 * Backs a modal that shows a message's recipients in three collapsible sections (members, carers
 * and staff) and passes the recipient model on when the user saves. InitializeAsync stores the
 * object ObjectCopy.Copy returns for the incoming UserMessageRecipientModel and fills the three
 * collections from its recipient lists. Save publishes that stored model through MessagingCenter
 * under "RecipientsChanged" and closes the modal, while Cancel only closes it. Each section pairs
 * an expanded flag with a caret icon name that is announced again whenever the flag changes.
 */
using System.Collections.Specialized;
using System.Threading.Tasks;
using System.Windows.Input;
using MvvmHelpers;
using Xamarin.Forms;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Messages.Dto;
using Ralvavik.Belnetix.Models.Messages;
using Ralvavik.Belnetix.Services;
using Ralvavik.Belnetix.ViewModels.Base;

namespace Ralvavik.Belnetix.ViewModels.Messages
{
    public class GroupRecipientsEditModalViewModel : XamarinViewModel
    {
        public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new AsyncCommandWithErrorTracking(Save));

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new AsyncCommandWithErrorTracking(Cancel));

        public bool MemberIsExpanded
        {
            get => _memberIsExpanded;
            // The callback raises MemberCaretIcon because that property is computed from this flag
            // and has no setter of its own to notify the view.
            set => SetProperty(ref _memberIsExpanded, value, () =>
            {
                RaisePropertyChanged(() => MemberCaretIcon);
            });
        }

        public string MemberCaretIcon => MemberIsExpanded ? "fas-caret-up" : "fas-caret-down";

        /// <summary>
        /// Computed from Count and not raised when the collection changes, so InitializeAsync
        /// raises it explicitly after filling the list.
        /// </summary>
        public bool HasMembers => Members.Count > 0;

        public ObservableRangeCollection<MessageToUserDto> Members
        {
            get => _members;
            set => SetProperty(ref _members, value);
        }

        private ObservableRangeCollection<MessageToUserDto> _members = new ObservableRangeCollection<MessageToUserDto>();

        public bool CarerIsExpanded
        {
            get => _carerIsExpanded;
            set => SetProperty(ref _carerIsExpanded, value, () =>
            {
                RaisePropertyChanged(() => CarerCaretIcon);
            });
        }

        public string CarerCaretIcon => CarerIsExpanded ? "fas-caret-up" : "fas-caret-down";

        public bool HasCarers => Carers.Count > 0;

        public ObservableRangeCollection<MessageToCarersDto> Carers
        {
            get => _carers;
            set => SetProperty(ref _carers, value);
        }

        private ObservableRangeCollection<MessageToCarersDto> _carers = new ObservableRangeCollection<MessageToCarersDto>();

        public bool StaffIsExpanded
        {
            get => _staffIsExpanded;
            set => SetProperty(ref _staffIsExpanded, value, () =>
            {
                RaisePropertyChanged(() => StaffCaretIcon);
            });
        }

        public string StaffCaretIcon => StaffIsExpanded ? "fas-caret-up" : "fas-caret-down";

        public bool HasStaff => Staff.Count > 0;

        public ObservableRangeCollection<MessageToUserDto> Staff
        {
            get => _staff;
            set => SetProperty(ref _staff, value);
        }

        private ObservableRangeCollection<MessageToUserDto> _staff = new ObservableRangeCollection<MessageToUserDto>();

        public override Task InitializeAsync(object navigationData)
        {
            return SetBusyAsync(() =>
            {
                // A navigation argument of any other type throws InvalidCastException here.
                _userMessageRecipientModel = ObjectCopy.Copy((UserMessageRecipientModel)navigationData);
                // AddRange adds the items to whatever the collection already holds and raises one
                // change notification for the whole range.
                Members.AddRange(_userMessageRecipientModel.MemberRecipients, NotifyCollectionChangedAction.Add);
                Carers.AddRange(_userMessageRecipientModel.CarerRecipients, NotifyCollectionChangedAction.Add);
                Staff.AddRange(_userMessageRecipientModel.StaffRecipients, NotifyCollectionChangedAction.Add);

                // The collection references did not change, but the Has* flags depend on Count, so
                // all six are re-announced once the lists are filled.
                RaisePropertyChanged(() => Members);
                RaisePropertyChanged(() => Carers);
                RaisePropertyChanged(() => Staff);
                RaisePropertyChanged(() => HasMembers);
                RaisePropertyChanged(() => HasCarers);
                RaisePropertyChanged(() => HasStaff);

                return Task.CompletedTask;
            });
        }

        private Task Save()
        {
            // The model goes out with this view model as sender, so subscribers must register for
            // GroupRecipientsEditModalViewModel and "RecipientsChanged" to receive it, and it is
            // sent before the modal closes.
            MessagingCenter.Send(this, "RecipientsChanged", _userMessageRecipientModel);
            return ModalService.CloseModalAsync();
        }

        private Task Cancel()
        {
            return ModalService.CloseModalAsync();
        }

        private ICommand _saveCommand;
        private ICommand _cancelCommand;

        private bool _memberIsExpanded;
        private bool _carerIsExpanded;
        private bool _staffIsExpanded;

        /// <summary>
        /// Assigned only in InitializeAsync, so a save before initialization would send null.
        /// </summary>
        private UserMessageRecipientModel _userMessageRecipientModel;
    }
}
