/*
 * Lets the user search for message recipients, move hits into a selected list and back, and pass
 * the selection to whoever subscribes to "RecipientsAdded". A search runs when the search bar
 * raises the focus event bound to SearchCommand, and its hits fill SearchRecipients. Tapping a hit
 * moves it to SelectedRecipients. Removing a selected recipient returns it to the results when its
 * name still matches SearchQuery. Saving closes the modal first and then sends the selection
 * through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Extensions;
using Abp.Web.Models.AbpUserConfiguration;
using Acr.UserDialogs;
using MvvmHelpers;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Messages;
using Ralvavik.Belnetix.Messages.Dto;
using Ralvavik.Belnetix.Models.Messages;
using Ralvavik.Belnetix.ViewModels.Base;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels.Messages
{
    public class MessageRecipientSearchModalViewModel : XamarinViewModel
    {
        private ICommand _backCommand;
        public ICommand BackCommand => _backCommand ?? (_backCommand = new AsyncCommandWithErrorTracking(GoBack));

        private ICommand _searchCommand;
        /// <summary>
        /// The handler takes FocusEventArgs and reads the text from the element that raised it, so
        /// the command has to be bound to a SearchBar focus event.
        /// </summary>
        public ICommand SearchCommand => _searchCommand ?? (_searchCommand = new AsyncCommandWithErrorTracking<FocusEventArgs>(SearchBarTextChanged));

        private ICommand _searchItemTappedCommand;
        /// <summary>
        /// A plain Command is used here because the tap handler is synchronous.
        /// </summary>
        public ICommand SearchItemTappedCommand => _searchItemTappedCommand ?? (_searchItemTappedCommand = new Command<MessageSearchRecipientModel>(SearchItemTapped));
        
        private ICommand _addSelectedRecipientsCommand;
        public ICommand AddSelectedRecipientsCommand => _addSelectedRecipientsCommand ?? (_addSelectedRecipientsCommand = new AsyncCommandWithErrorTracking(SaveSelectedRecipients));

        private ICommand _removeSelectedRecipientCommand;
        public ICommand RemoveSelectedRecipientCommand => _removeSelectedRecipientCommand ?? (_removeSelectedRecipientCommand = new AsyncCommandWithErrorTracking<MessageSearchRecipientModel>(RemoveSelectedRecipient));

        private ObservableRangeCollection<MessageSearchRecipientModel> _searchRecipients = new();
        public ObservableRangeCollection<MessageSearchRecipientModel> SearchRecipients
        {
            get => _searchRecipients;
            set => SetProperty(ref _searchRecipients, value);
        }

        private ObservableRangeCollection<MessageSearchRecipientModel> _selectedRecipients = new();
        public ObservableRangeCollection<MessageSearchRecipientModel> SelectedRecipients
        {
            get => _selectedRecipients;
            // HasSelectedRecipients and SelectedRecipientsHeight are computed from this
            // collection, so the setter's callback raises both. Add or Remove on the collection in
            // place does not raise them, which is why RemoveSelectedRecipient raises them by hand.
            set => SetProperty(
                ref _selectedRecipients,
                value,
                () =>
                {
                    RaisePropertyChanged(() => HasSelectedRecipients);
                    RaisePropertyChanged(() => SelectedRecipientsHeight);
                });
        }

        public bool HasSearchRecipients => SearchRecipients.Any();
        public bool HasSelectedRecipients => SelectedRecipients.Any();

        /// <summary>
        /// Height of the selected-recipients strip: 90 while at least one recipient is selected,
        /// otherwise 0.
        /// </summary>
        public int SelectedRecipientsHeight => HasSelectedRecipients ? 90 : 0;
        public string SearchQuery { get; set; }

        private readonly IMessageEditAppService _messageEditAppService;

        public MessageRecipientSearchModalViewModel(IMessageEditAppService messageEditAppService)
        {
            _messageEditAppService = messageEditAppService;
        }

        private Task SearchBarTextChanged(FocusEventArgs args)
        {
            // The cast throws InvalidCastException if the focused element is not a SearchBar.
            var bar = (SearchBar) args.VisualElement;
            // Blank text returns early and leaves both the previous results and SearchQuery
            // unchanged.
            if (bar.Text.IsNullOrWhiteSpace()) return Task.CompletedTask; 

            return SetBusyAsync(() =>
            {
                SearchQuery = bar.Text;
                return GetRecipients();
            }, L.Localize("SearchNewRecipients"));
        }

        private Task GetRecipients()
        {
            // SearchQuery stays null until a search with non-blank text has run.
            if (!SearchQuery.IsNullOrEmpty())
            {
                return WebRequestExecuter.Execute(
                    () => _messageEditAppService.GetRecipientsForSearch(new AbpStringValueDto {Value = SearchQuery}),
                    result =>
                    {
                        // A new empty collection replaces the old results before filling. An empty
                        // response therefore clears the list and shows the "NoResults" toast.
                        SearchRecipients = new ObservableRangeCollection<MessageSearchRecipientModel>();
                        if (result.Count == 0)
                        {
                            UserDialogs.Instance.Toast(L.Localize("NoResults"));
                        }
                        else
                        {
                            var recipients = ObjectMapper.Map<List<MessageSearchRecipientModel>>(result);
                            SearchRecipients.AddRange(recipients);
                        }

                        RaisePropertyChanged(() => SearchRecipients);
                        RaisePropertyChanged(() => HasSearchRecipients);

                        return Task.CompletedTask;
                    }, null, null, showErrorsDialogs: false);
            }

            return Task.CompletedTask;
        }

        private Task RemoveSelectedRecipient(MessageSearchRecipientModel item)
        {
            return SetBusyAsync(() =>
            {
                // Both sides are lowered, so the match ignores case; for example, the query "an"
                // matches the name "Anna". A recipient that no longer matches the current query is
                // simply dropped from the selection and is not returned to the results.
                if (item.Name.ToLower().Contains(SearchQuery.ToLower()))
                {
                    var search = new List<MessageSearchRecipientModel>(SearchRecipients) { item };
                    // Sorting by Name puts the returned recipient in alphabetical order among the
                    // results, instead of at the end.
                    search = search.OrderBy(sr => sr.Name).ToList();
                    SearchRecipients = new ObservableRangeCollection<MessageSearchRecipientModel>(search);
                }

                // Remove works in place, so the derived properties below must be raised
                // explicitly.
                SelectedRecipients.Remove(item);
                RaisePropertyChanged(() => SelectedRecipients);
                RaisePropertyChanged(() => HasSelectedRecipients);
                RaisePropertyChanged(() => SelectedRecipientsHeight);
                return Task.CompletedTask;
            });
        }

        private void SearchItemTapped(MessageSearchRecipientModel item)
        {
            // A new collection is assigned instead of calling Add so that the setter raises
            // HasSelectedRecipients and SelectedRecipientsHeight. The tapped item also leaves the
            // results, so the same result row cannot be picked twice; a recipient found again by a
            // later search is not added a second time.
            var recipients = new List<MessageSearchRecipientModel>(SelectedRecipients);
            // Even when a matching recipient is already selected, the tapped row is still taken
            // out of the results below.
            if (!recipients.Any(r => r.UserId == item.UserId && r.GroupId == item.GroupId && r.IsAllGroups == item.IsAllGroups && r.IsStudent == item.IsStudent))
            {
                recipients.Add(item);
            }

            SelectedRecipients = new ObservableRangeCollection<MessageSearchRecipientModel>(recipients);
            // Removing in place does not re-evaluate HasSearchRecipients, so it is raised manually
            // next.
            SearchRecipients.Remove(item);
            RaisePropertyChanged(() => SearchRecipients);
            RaisePropertyChanged(() => HasSearchRecipients);
        }

        private async Task SaveSelectedRecipients()
        {
            // The list is copied before the modal closes, so the sent list is a snapshot of the
            // selection at that moment.
            var recipients = new List<RecipientDto>(SelectedRecipients);
            await ModalService.CloseModalAsync();
            // Sent only after the modal has closed. Subscribers get this view model as sender and
            // a List<RecipientDto> as argument, and they must subscribe with exactly those types
            // to receive it.
            MessagingCenter.Instance.Send(this, "RecipientsAdded", recipients);
        }

        private Task GoBack()
        {
            return ModalService.CloseModalAsync();
        }
    }
}
