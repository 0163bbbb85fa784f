/*
 * Backs a page that creates or edits one calendar event and chooses which groups it is shown to.
 * InitializeAsync decides between create and edit from the id it is given, loads the event (edit
 * only), then the group list and then the feature flags, each through WebRequestExecuter. Group
 * choices come back from a shared selection modal via MessagingCenter, and SelectedGroups always
 * ends with the groups the user may not change. CreateEvent and DeleteEvent send the result to
 * ICalendarEventEditAppService and return to the calendar list on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Abp.Application.Services.Dto;
using Acr.UserDialogs;
using MvvmHelpers;
using Ralvavik.Belnetix.Calendar;
using Ralvavik.Belnetix.Calendar.Dto;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Models.Calendar;
using Ralvavik.Belnetix.Models.Common;
using Ralvavik.Belnetix.Models.NavigationMenu;
using Ralvavik.Belnetix.UI;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Validations;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.Calendar;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Ralvavik.Belnetix.ViewModels.Calendar
{
    public class CalendarCreateOrEditViewModel : XamarinViewModel
    {
        public string Title => IsEdit ? L.Localize("EditEvent") : L.Localize("CreateNewEvent");

        public bool IntegratedWebsiteOptionIsEnabled
        {
            get => _integratedWebsiteOptionIsEnabled;
            set => SetProperty(ref _integratedWebsiteOptionIsEnabled, value);
        }

        public bool NarrowcastingFeatureIsEnabled
        {
            get => _narrowcastingFeatureIsEnabled;
            set => SetProperty(ref _narrowcastingFeatureIsEnabled, value);
        }

        public bool IsEdit
        {
            get => _isEdit;
            set => SetProperty(ref _isEdit, value);
        }

        public ObservableRangeCollection<CalendarGroupModel> Groups
        {
            get => _groups;
            set => SetProperty(ref _groups, value);
        }

        /// <summary>
        /// Replacing this collection, rather than changing it in place, is what recomputes
        /// EventModel.HasSelectedGroups and notifies the view of EventModel.
        /// </summary>
        public ObservableRangeCollection<CalendarGroupModel> SelectedGroups
        {
            get => _selectedGroups;
            set
            {
                SetProperty(ref _selectedGroups, value, () =>
                {
                    EventModel.HasSelectedGroups = SelectedGroups.Count > 0;
                    RaisePropertyChanged(() => EventModel);
                });
            }
        }

        public CalendarCreateOrEditModel EventModel
        {
            get => _eventModel;
            set => SetProperty(ref _eventModel, value);
        }

        public ICommand OpenSelectionModalCommand => _openSelectionModalCommand ??
                                                     (_openSelectionModalCommand =
                                                         new AsyncCommandWithErrorTracking(OpenSelectionModal));

        public ICommand RemoveGroupCommand => _removeGroupCommand ??
                                              (_removeGroupCommand =
                                                  new Command<CalendarGroupModel>(RemoveGroup));

        public ICommand CreateEventCommand => _createEventCommand ??
                                              (_createEventCommand =
                                                  new AsyncCommandWithErrorTracking(CreateEvent));

        public ICommand DeleteEventCommand => _deleteEventCommand ??
                                              (_deleteEventCommand =
                                                  new AsyncCommandWithErrorTracking(DeleteEvent));

        private ICommand _openSelectionModalCommand;
        private ObservableRangeCollection<CalendarGroupModel> _groups = new ObservableRangeCollection<CalendarGroupModel>();
        private ObservableRangeCollection<CalendarGroupModel> _selectedGroups = new ObservableRangeCollection<CalendarGroupModel>();
        private ICommand _removeGroupCommand;
        private ICommand _createEventCommand;
        private ICommand _deleteEventCommand;
        private CalendarCreateOrEditModel _eventModel = new CalendarCreateOrEditModel();
        private bool _integratedWebsiteOptionIsEnabled;
        private bool _narrowcastingFeatureIsEnabled;
        private bool _isEdit;
        /// <summary>
        /// Groups linked to the event that the user cannot add or remove; they are appended to
        /// SelectedGroups for display but excluded from the ids sent on save. Null until GetGroups
        /// has completed.
        /// </summary>
        private List<CalendarGroupModel> _nonEditableGroups;
        private readonly ICalendarEventEditAppService _eventEditAppService;

        public CalendarCreateOrEditViewModel(ICalendarEventEditAppService eventEditAppService)
        {
            _eventEditAppService = eventEditAppService;
        }

        /// <summary>
        /// The page is registered and subscribed before loading starts. A null or 0 id means create
        /// mode; any other value loads that event for editing.
        /// </summary>
        public override Task InitializeAsync(object eventId)
        {
            PageAdded();
            
            return SetBusyAsync(async () =>
            {
                var id = (long?) eventId;  

                IsEdit = id != null && id != 0;

                if (IsEdit)
                {
                    var input = new EntityDto<long> {Id = (long) id};

                    // The event must be loaded before GetGroups runs, because GetGroups reads
                    // EventModel.Id to ask for the groups of this event.
                    await WebRequestExecuter.Execute<CreateOrUpdateEventDto>(() =>
                        _eventEditAppService.GetEventForEdit(input), result =>
                    {
                        EventModel = ObjectMapper.Map<CalendarCreateOrEditModel>(result);
                        FillEditFields(result);
                        return Task.CompletedTask;
                    });

                    await GetGroups();

                    // Builds the initial selection from the groups the server marked as selected.
                    // Those whose name matches a non-editable group stay uneditable. The
                    // non-editable instances themselves are then appended, so they show in the
                    // list and cannot be removed.
                    if (!EventModel.ForAllGroups && Groups.Any())
                    {
                        var groups = Groups.Where(g => g.Selected).ToList();

                        groups.Where(g => _nonEditableGroups.All(x => x.Name != g.Name))
                            .ForEach(g => g.IsEditable = true);

                        groups.AddRange(_nonEditableGroups);

                        SelectedGroups = new ObservableRangeCollection<CalendarGroupModel>(groups);
                    }
                }
                else
                {
                    // New events start and end today at the current time rounded up to the next 5
                    // minutes, for example 10:02 becomes 10:05 for both start and end.
                    EventModel.EventStartDate = DateTime.Today;
                    EventModel.EventStartTime = RoundTime(DateTime.Now.TimeOfDay, TimeSpan.FromMinutes(5));

                    EventModel.EventEndDate = DateTime.Today;
                    EventModel.EventEndTime = RoundTime(DateTime.Now.TimeOfDay, TimeSpan.FromMinutes(5));

                    await GetGroups();
                }

                await GetMetaData();
            });
        }

        /// <summary>
        /// Ends the selection-modal subscription made in PageAdded.
        /// </summary>
        public override void PageRemoved()
        {
            MessagingCenter.Unsubscribe<SelectionModalViewModel, SelectionModalOutputDto>(this, "SelectionChanged");
        }

        public override void PageAdded()
        {
            base.PageAdded();
            NavigationService.ViewModels.Add(this);
            SetCalendarItemSubscriptions();
        }

        private void SetCalendarItemSubscriptions()
        {
            // The selection modal is shared by several view models, so only messages carrying this
            // view model's type are handled.
            MessagingCenter.Instance.SubscribeSafe<SelectionModalViewModel, SelectionModalOutputDto>
            (
                this,
                "SelectionChanged",
                (sender, args) =>
                {
                    if (args.SubscriberViewModel == GetType())
                    {
                        // The modal returns the full set of chosen ids, so every existing
                        // selection is cleared first and then rebuilt from ItemIdsList. Groups
                        // picked here are marked editable so RemoveGroup accepts them.
                        var selectedCalendarGroups = Groups.Where(g => g.Selected).ToList();

                        foreach (var group in selectedCalendarGroups)
                        {
                            group.Selected = false;
                        }

                        var newSelectedCalendarGroups = Groups.Where(g => args.ItemIdsList.Contains(g.Id)).ToList();

                        foreach (var group in newSelectedCalendarGroups)
                        {
                            group.Selected = true;
                            group.IsEditable = true;
                        }
                        
                        // A new collection is assigned so the SelectedGroups setter runs;
                        // non-editable groups are kept at the end as in InitializeAsync.
                        var newGroupsSelected = new ObservableRangeCollection<CalendarGroupModel>(Groups.Where(g => g.Selected).ToList());

                        newGroupsSelected.AddRange(_nonEditableGroups);
                        
                        SelectedGroups = newGroupsSelected;
                    }
                }
            );
        }

        private Task CreateEvent()
        {
            return SetBusyAsync(() =>
            {
                // A save needs at least one group unless the event is for all groups; non-editable
                // groups count toward this check because they are part of SelectedGroups.
                if (!EventModel.ForAllGroups && !SelectedGroups.Any())
                {
                    UserDialogs.Instance.Alert(L.Localize("NoGroupsSelected"));
                    return Task.CompletedTask;
                }

                if (!Validate(EventModel))
                {
                    return Task.CompletedTask;
                }

                // The edit form works in local time (see FillEditFields), while the service
                // receives UTC.
                EventModel.StartDate = EventModel.StartDate.ToUniversalTime();
                EventModel.EndDate = EventModel.EndDate.ToUniversalTime();

                // An empty list is sent when the event is for all groups. Otherwise the
                // non-editable groups are removed; Except works here because SelectedGroups holds
                // the same instances that _nonEditableGroups holds.
                EventModel.GroupIds = EventModel.ForAllGroups
                    ? new List<long>()
                    : SelectedGroups.Except(_nonEditableGroups).Select(g => g.Id).ToList();

                return WebRequestExecuter.Execute(() => _eventEditAppService.CreateOrUpdateEvent(EventModel),
                    () =>
                    {
                        // Shown only after the request succeeds, then the page returns to the
                        // calendar list.
                        UserDialogs.Instance.Toast(IsEdit
                            ? L.Localize("CalendarItemSuccessfullyEdited")
                            : L.Localize("CalendarItemSuccessfullyCreated"));

                        return NavigationService.SetDetailPageAsync(typeof(CalendarListView));
                    });
            });
        }

        private Task GetGroups()
        {
            // In create mode id 0 is sent, so the service returns the groups available for a new
            // event.
            var input = new EntityDto<long> {Id = IsEdit ? EventModel.Id.GetValueOrDefault() : 0};

            return WebRequestExecuter.Execute<CalendarGroupMetaDataDto>(() => _eventEditAppService.GetGroupsForEvent(input), result =>
            {
                _nonEditableGroups = result.NonEditableGroups.Select(g => new CalendarGroupModel()
                {
                    Id = g.Id, Name = g.Name, IsEditable = false, Selected = g.Selected
                }).ToList();

                // The "All groups" entry is added before the server groups, so it is always the
                // first item. Groups are appended to the existing collection, not replaced.
                AddAllGroupsOption();

                var groups = ObjectMapper.Map<IList<CalendarGroupModel>>(result.Groups);

                Groups.AddRange(groups);
                
                RaisePropertyChanged(() => Groups);

                return Task.CompletedTask;
            });
        }

        private Task GetMetaData()
        {
            return WebRequestExecuter.Execute<EventCreateOrEditMetadataDto>(() => _eventEditAppService.GetEventCreateOrEditMetadata(), result =>
            {
                // The website option is shown only when the tenant has an integrated website and
                // calendar integration is also turned on.
                IntegratedWebsiteOptionIsEnabled = result.TenantHasIntegratedWebsite &&
                                                   result.CalendarWebsiteIntegrationIsEnabled;
                NarrowcastingFeatureIsEnabled = result.NarrowCastingFeatureIsEnabled;

                return Task.CompletedTask;
            });
        }

        private Task OpenSelectionModal()
        {
            // Each group becomes a modal item whose Value is its Id as text; the "All groups"
            // entry is flagged with IsAllItems. SubscriberViewModel lets the reply be matched back
            // to this type in SetCalendarItemSubscriptions.
            var items = Groups.Select(g => new SelectionModalModel()
                {DisplayText = g.Name, Value = g.Id.ToString(), IsSelected = g.Selected, IsAllItems = g.AllGroups}).ToList();

            return ModalService.ShowModalAsync<SelectionModalView>(new SelectionModalInputDto
            {
                IsMultiSelect = true,
                ItemsList = items,
                SubscriberViewModel = GetType()
            });
        }

        /// <summary>
        /// Groups that are not editable are ignored, so linked groups can never be removed from the
        /// list.
        /// </summary>
        private void RemoveGroup(CalendarGroupModel group)
        {
            if (!group.IsEditable)
            {
                return;
            }

            SelectedGroups.Remove(group);
            // The matching entry in Groups is cleared too, so the next modal opens without it.
            // First throws if no group has that Id.
            Groups.First(g => g.Id == group.Id).Selected = false;
            SelectedGroups = new ObservableRangeCollection<CalendarGroupModel>(SelectedGroups);
        }

        private async Task DeleteEvent()
        {
            // The confirmation text is chosen in this order: non-editable groups present gives the
            // relation warning; otherwise an event for all groups gives the all-groups warning;
            // otherwise the plain confirmation.
            var showDeleteWarning = _nonEditableGroups.Any() || EventModel.ForAllGroups;
            
            var confirmed = await UserDialogs.Instance.ConfirmAsync(
                L.Localize(showDeleteWarning ? _nonEditableGroups.Any() ? "ConfirmDeleteEventWithRelation" : "ConfirmDeleteEventForAllGroups" : "ConfirmDeleteEvent"),
                L.Localize("AreYouSure"),
                L.Localize("Ok"),
                L.Localize("Cancel"));
            
            // Cancelling leaves the event untouched and sends no request.
            if (!confirmed)
            {
                return;
            }

            await SetBusyAsync(() =>
            {
                return WebRequestExecuter.Execute(() => _eventEditAppService.DeleteEvent(new EntityDto<long>(EventModel.Id.GetValueOrDefault())),
                    () => NavigationService.SetDetailPageAsync(typeof(CalendarListView)));
            });
        }

        private void AddAllGroupsOption()
        {
            // No Id is set, so this entry keeps the default Id of CalendarGroupModel.
            var all = new CalendarGroupModel {Name = L.Localize("AllGroups"), AllGroups = true};
            Groups.Add(all);
        }

        /// <summary>
        /// Rounds up to the next multiple of amountOfMinutes by adding one tick less than the step
        /// before integer division. With a 5-minute step, 10:02 gives 10:05 and 10:05 stays 10:05.
        /// A zero step would divide by zero.
        /// </summary>
        private TimeSpan RoundTime(TimeSpan time, TimeSpan amountOfMinutes)
        {
            return new TimeSpan((time.Ticks + amountOfMinutes.Ticks - 1) / amountOfMinutes.Ticks *
                                amountOfMinutes.Ticks);
        }

        /// <summary>
        /// Checks the data annotations on input; on failure it shows every message as one warning
        /// and returns false so the caller stops.
        /// </summary>
        private static bool Validate(object input)
        {
            var result = DataAnnotationsValidator.Validate(input);
            if (result.IsValid)
            {
                return true;
            }

            UserDialogHelper.Warn(result.ConsolidatedMessage);
            return false;
        }

        /// <summary>
        /// Runs after the mapped model is assigned and overwrites its date, time and flag fields.
        /// The server's start and end are converted to local time and split into the separate date
        /// and time fields the form binds to.
        /// </summary>
        private void FillEditFields(CreateOrUpdateEventDto e)
        {
            EventModel.EventStartDate = e.StartDate.ToLocalTime().Date;
            EventModel.EventStartTime = e.StartDate.ToLocalTime().TimeOfDay;

            EventModel.EventEndDate = e.EndDate.ToLocalTime().Date;
            EventModel.EventEndTime = e.EndDate.ToLocalTime().TimeOfDay;

            EventModel.IsAllDayEvent = e.AllDayEvent;
            EventModel.ForAllGroups = e.ForAllGroups;
        }
    }
}
