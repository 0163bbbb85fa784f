/*
 * Calendar list page: it loads group metadata, then the events for the current month filtered by
 * the selected group, and reloads the events when the month or group changes. Group choice goes
 * through a shared selection modal whose reply arrives as a "SelectionChanged" message; the reply
 * is handled only when it names this view model's type. PageAdded subscribes to that message and
 * PageRemoved unsubscribes. Metadata has to load before any group selection is handled, because
 * the handler expects Metadata.Groups to contain a selected entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Application.Services.Dto;
using AsyncAwaitBestPractices;
using Ralvavik.Belnetix.Calendar;
using Ralvavik.Belnetix.Calendar.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.Calendar;
using Ralvavik.Belnetix.Models.Common;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.Calendar;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels.Calendar
{
    public class CalendarListViewModel : XamarinViewModel
    {
        private ICommand _openGroupListCommand;
        /// <summary>
        /// Every command below is built lazily on first access and reused; the generic ones receive
        /// the tapped EventForListModel as parameter.
        /// </summary>
        public ICommand OpenGroupListCommand => _openGroupListCommand ??
                                                (_openGroupListCommand =
                                                    new AsyncCommandWithErrorTracking<EventForListModel>(OpenGroupListModal));
        
        private ICommand _loadPreviousMonthCommand;
        public ICommand LoadPreviousMonthCommand => _loadPreviousMonthCommand ??
                                                    (_loadPreviousMonthCommand =
                                                        new AsyncCommandWithErrorTracking(LoadPreviousMonth));
        
        private ICommand _loadNextMonthCommand;
        public ICommand LoadNextMonthCommand => _loadNextMonthCommand ??
                                                (_loadNextMonthCommand =
                                                    new AsyncCommandWithErrorTracking(LoadNextMonth));
        
        private ICommand _openEditEventPageCommand;
        public ICommand OpenEditEventPageCommand => _openEditEventPageCommand ??
                                                    (_openEditEventPageCommand =
                                                        new AsyncCommandWithErrorTracking<EventForListModel>(
                                                            OpenEditEventPage));
        
        private ICommand _openSelectionModalCommand;
        public ICommand OpenSelectionModalCommand => _openSelectionModalCommand ??
                                                     (_openSelectionModalCommand =
                                                         new AsyncCommandWithErrorTracking(OpenSelectionModal));
        
        private ICommand _openCreateEventPageCommand;
        public ICommand OpenCreateEventPageCommand => _openCreateEventPageCommand ??
                                                      (_openCreateEventPageCommand =
                                                          new AsyncCommandWithErrorTracking(OpenCreateEventPage));
        
        private ICommand _getCalendarUrlCommand;
        public ICommand GetCalendarUrlCommand => _getCalendarUrlCommand ??
                                                 (_getCalendarUrlCommand =
                                                     new AsyncCommandWithErrorTracking(GetCalendarUrl));

        private List<EventForListModel> _events;
        public List<EventForListModel> Events
        {
            get => _events;
            set => SetProperty(ref _events, value);
        }
        
        private CalendarMetadataDto _metadata;
        public CalendarMetadataDto Metadata
        {
            get => _metadata;
            set => SetProperty(ref _metadata, value);
        }

        private ComboboxItemDto _selectedGroup;
        public ComboboxItemDto SelectedGroup
        {
            get => _selectedGroup;
            set => SetProperty(ref _selectedGroup, value);
        }
        
        private string _selectedMonthAndYear;
        public string SelectedMonthAndYear
        {
            get => _selectedMonthAndYear;
            set => SetProperty(ref _selectedMonthAndYear, value);
        }
        
        private DateTime _currentMonth;
        public DateTime CurrentMonth
        {
            get => _currentMonth;
            set => SetProperty(ref _currentMonth, value);
        }
        
        private bool _noEventsInList;
        public bool NoEventsInList
        {
            get => _noEventsInList;
            set => SetProperty(ref _noEventsInList, value);
        }

        private readonly ICalendarEventViewAppService _calendarAppService;

        public CalendarListViewModel(ICalendarEventViewAppService calendarAppService)
        {
            _calendarAppService = calendarAppService;
        }

        public override async Task InitializeAsync(object navigationData)
        {
            // Called here so the selection subscription exists before the page is used.
            PageAdded();
            
            // No group and not only own groups, so metadata covers every group the user can pick.
            var input = new CalendarMetadataInputDto()
            {
                GroupId = null,
                ShowOnlyOwnGroups = false
            };
            // Awaited first, so the "All groups" entry is in place and selected when the first
            // event request is built.
            await GetMetadata(input);

            // Keeps the day and time; the service receives this full DateTime as SelectedMonth.
            CurrentMonth = DateTime.Now;
            await GetEvents();
        }

        public override void PageRemoved()
        {
            // Must match PageAdded's sender type, argument type and message name, or the handler
            // stays subscribed.
            MessagingCenter.Unsubscribe<SelectionModalViewModel, SelectionModalOutputDto>(this, "SelectionChanged");
        }

        public override void PageAdded()
        {
            base.PageAdded();
            NavigationService.ViewModels.Add(this);

            // MessagingCenter callbacks are synchronous, so the async handler is started with
            // SafeFireAndForget instead of being awaited.
            MessagingCenter.Instance.SubscribeSafe<SelectionModalViewModel, SelectionModalOutputDto>(this,
                "SelectionChanged", (sender, args) => HandleSelectionChanged(args).SafeFireAndForget(), null);
        }

        private Task HandleSelectionChanged(SelectionModalOutputDto args)
        {
            // The selection modal is shared by many pages; replies meant for another view model
            // type are ignored.
            if (args.SubscriberViewModel != GetType())
            {
                return Task.CompletedTask;
            }

            // Single-select, so only the first id is used; an empty list makes First throw.
            long newSelectedGroupId = args.ItemIdsList.First();
            // At least one selected entry exists after GetMetadata, because the inserted "All
            // groups" entry starts selected.
            Metadata.Groups.First(g => g.IsSelected).IsSelected = false;
            // Ids are matched as strings, e.g. id 42 matches Value "42"; id 0 selects the "All
            // groups" entry.
            var newSelectedGroup = Metadata.Groups.First(g => g.Value == newSelectedGroupId.ToString());
            newSelectedGroup.IsSelected = true;

            SelectedGroup = newSelectedGroup;
            
            return GetEvents();
        }

        private Task GetEvents()
        {
            var input = new GetEventsForListInputDto()
            {
                SelectedMonth = CurrentMonth,
                ShowOnlyOwnGroups = false
            };

            // "0" is the synthetic "All groups" entry; it and null both send GroupId null, i.e. no
            // group filter. A non-numeric Value makes long.Parse throw.
            if (SelectedGroup != null && SelectedGroup.Value != "0")
                input.GroupId = long.Parse(SelectedGroup.Value);
            else
                input.GroupId = null;
            
            return SetBusyAsync(() => WebRequestExecuter.Execute(
                () => _calendarAppService.GetEventsForList(input),
                result =>
                {
                    // The month label comes from the server rather than from CurrentMonth.
                    Events = ObjectMapper.Map<List<EventForListModel>>(result.EventList);
                    SelectedMonthAndYear = result.SelectedMonthAndYear;
                    // Drives the empty-list state; set on every reload, so it also clears when
                    // events return.
                    NoEventsInList = result.EventList.Count == 0;

                    return Task.CompletedTask;
                }));
        }

        private Task GetMetadata(CalendarMetadataInputDto input)
        {
            return SetBusyAsync(() => WebRequestExecuter.Execute(
                () => _calendarAppService.GetMetadataForEventList(input),
                result =>
                {
                    Metadata = result;
                    // Synthetic entry with value "0" inserted at index 0 and marked selected, so
                    // it shows first and acts as the default filter.
                    var allGroups = new ComboboxItemDto("0", L.Localize("AllGroups")) { IsSelected = true };
                    Metadata.Groups.Insert(0, allGroups);
                    SelectedGroup = allGroups;

                    return Task.CompletedTask;
                }));
        }

        private Task OpenGroupListModal(EventForListModel e)
        {
            // e.Groups becomes the navigation data that CalendarGroupListModalViewModel casts to
            // List<GroupOutputDto>.
            return e.ShowGroupListModalButton ? ModalService.ShowModalAsync<CalendarGroupListModalView>(e.Groups) : Task.CompletedTask;
        }
        
        private Task LoadPreviousMonth()
        {
            // AddMonths clamps the day, e.g. 31 March minus one month gives 28 or 29 February, and
            // the later day is not restored on the way back.
            CurrentMonth = CurrentMonth.AddMonths(-1);
            return GetEvents();
        }
        
        private Task LoadNextMonth()
        {
            CurrentMonth = CurrentMonth.AddMonths(1);
            return GetEvents();
        }
        
        private Task OpenCreateEventPage()
        {
            // A null parameter opens the page for a new event; OpenEditEventPage passes the event
            // id instead.
            return NavigationService.SetDetailPageAsync(typeof(CalendarCreateOrEditView), null, true);
        }
        
        private Task OpenEditEventPage(EventForListModel item)
        {
            return NavigationService.SetDetailPageAsync(typeof(CalendarCreateOrEditView), item.Id, true);
        }
        
        private Task OpenSelectionModal()
        {
            // Copies the groups with their current selection into the modal's own model, so the
            // modal does not change Metadata directly.
            var selectionModalModels = Metadata.Groups.Select(x => new SelectionModalModel
            {
                DisplayText = x.DisplayText,
                Value = x.Value,
                IsSelected = x.IsSelected,
            })
                .ToList();

            var modalInput = new SelectionModalInputDto
            {
                IsMultiSelect = false,
                ItemsList = selectionModalModels,
                SubscriberViewModel = GetType()
            };

            return ModalService.ShowModalAsync<SelectionModalView>(modalInput);
        }
        
        private Task GetCalendarUrl()
        {
            // No data passed; the URL modal fetches the URL itself when it initializes.
            return ModalService.ShowModalAsync<CalendarURLModalView>(null);
        }
    }
}
