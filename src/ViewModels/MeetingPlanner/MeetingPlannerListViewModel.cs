/*
 * Shows the meeting planner for the current user. Carers see a list of their meetings and can pick
 * a time slot for each one. Teachers see a list of meeting rounds. InitializeAsync asks the server
 * for the user's roles and loads only the lists those roles need. To pick a slot,
 * OpenSelectionModal stores the meeting in _selectedMeeting and opens a single-select modal
 * listing its slots. The modal's answer arrives as a "SelectionChanged" message, which
 * OnSelectionChanged turns into an UpdateMeetingSlot call. That call writes the server's result
 * back into CarerMeetings at the meeting's old index. PageAdded subscribes to the message and
 * PageRemoved unsubscribes from it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using AsyncAwaitBestPractices.MVVM;
using MvvmHelpers;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.Dto;
using Ralvavik.Belnetix.Extensions;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.MeetingPlanner;
using Ralvavik.Belnetix.MeetingPlanner.Dto;
using Ralvavik.Belnetix.Models.Common;
using Ralvavik.Belnetix.Models.MeetingPlanner;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views;
using Ralvavik.Belnetix.Views.MeetingPlanner;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.ViewModels.MeetingPlanner
{
	public class MeetingPlannerListViewModel : XamarinViewModel
	{
		private ObservableRangeCollection<MeetingPlannerCarerModel> _carerMeetings =
			new ObservableRangeCollection<MeetingPlannerCarerModel>();

		private ICommand _itemTappedCommand;
		private MeetingPlannerTeacherModel _selectedItem;
		private MeetingPlannerCarerModel _selectedMeeting;
		private ICommand _openSelectionModalCommand;
		private ICommand _resetCarerMeetingSlotCommand;
		private bool _showCarer;
		private bool _showTeacher;
		private bool _isTeacherAndCarer;
		private ICommand _switchListCommand;
		private ObservableRangeCollection<MeetingPlannerTeacherModel> _teacherRounds =
			new ObservableRangeCollection<MeetingPlannerTeacherModel>();

		private readonly IMeetingPlannerViewCarerAppService _meetingPlannerViewCarerAppService;
		private readonly IMeetingPlannerAppService _meetingPlannerAppService;
		private readonly IMeetingPlannerViewAdminAppService _meetingPlannerViewAdminAppService;

		public MeetingPlannerListViewModel(IMeetingPlannerViewCarerAppService meetingPlannerViewCarerAppService,
			IMeetingPlannerAppService meetingPlannerAppService,
			IMeetingPlannerViewAdminAppService meetingPlannerViewAdminAppService)
		{
			_meetingPlannerViewCarerAppService = meetingPlannerViewCarerAppService;
			_meetingPlannerAppService = meetingPlannerAppService;
			_meetingPlannerViewAdminAppService = meetingPlannerViewAdminAppService;
		}
		
		public ICommand ItemTappedCommand =>
			_itemTappedCommand ?? (_itemTappedCommand =
				new AsyncCommandWithErrorTracking(OpenDetailsTeacherRound));
		
		public ICommand OpenSelectionModalCommand =>
			_openSelectionModalCommand ??= new AsyncCommandWithErrorTracking<MeetingPlannerCarerModel>(
				OpenSelectionModal);
		
		public ICommand ResetCarerMeetingSlotCommand =>
			_resetCarerMeetingSlotCommand ??= new AsyncCommandWithErrorTracking<MeetingPlannerCarerModel>(
				ResetCarerMeetingSlot);
		
		public ICommand SwitchListCommand =>
			_switchListCommand ??= new AsyncCommandWithErrorTracking(SwitchList);

        /// <summary>
        /// This is computed, so it must be raised by hand. That happens both when the collection
        /// instance is replaced and after ReplaceRange, which keeps the same instance and so never
        /// runs the setter.
        /// </summary>
        public bool NoCarerMeetings => !CarerMeetings.Any();

        public ObservableRangeCollection<MeetingPlannerCarerModel> CarerMeetings
		{
			get => _carerMeetings;
			set => SetProperty(ref _carerMeetings, value, () =>
			{
				RaisePropertyChanged(() => NoCarerMeetings);
			});
		}

		public MeetingPlannerTeacherModel SelectedItem
		{
			get => _selectedItem;
			// There is no equality check, so every assignment raises a change, including setting
			// null after navigation.
			set
			{
				_selectedItem = value;
				RaisePropertyChanged(() => SelectedItem);
			}
		}

		public ObservableRangeCollection<MeetingPlannerTeacherModel> TeacherRounds
		{
			get => _teacherRounds;
			set => SetProperty(ref _teacherRounds, value);
		}

		/// <summary>
		/// The button names the other list: "ShowTeacherView" while the carer list is showing.
		/// </summary>
		public string SwitchListText => L.Localize(ShowCarer ? "ShowTeacherView" : "ShowCarerView");

		public bool ShowTeacher
		{
			get => _showTeacher;
			set => SetProperty(ref _showTeacher, value);
		}

		public bool ShowCarer
		{
			get => _showCarer;
			set => SetProperty(ref _showCarer, value, () =>
			{
				RaisePropertyChanged(() => SwitchListText);
			});
		}

		public bool IsTeacherAndCarer
		{
			get => _isTeacherAndCarer;
			set => SetProperty(ref _isTeacherAndCarer, value);
		}

		public override Task InitializeAsync(object loadItems)
		{
			return SetBusyAsync(() =>
			{ 
				PageAdded();
				return WebRequestExecuter.Execute(
					() => _meetingPlannerAppService.CheckRole(), async (result) =>
					{
						// Worked cases: with both roles, all three flags start false, both lists
						// load, and then ShowTeacher becomes true. A carer only gets ShowCarer. A
						// teacher only gets ShowTeacher. With neither role, nothing loads.
						IsTeacherAndCarer = result.IsCarer && result.IsTeacher;
						ShowCarer = result.IsCarer && !result.IsTeacher;
						ShowTeacher = !result.IsCarer && result.IsTeacher;
						
						if(IsTeacherAndCarer || ShowCarer)
							await LoadCarerMeetings();
						
						if(IsTeacherAndCarer || ShowTeacher)
							await LoadTeacherMeetings();
						
						// This is set after loading, so a user with both roles first sees the
						// teacher list; SwitchList then flips between the two lists.
						if (IsTeacherAndCarer) ShowTeacher = true;
					});
			});
		}

		public override void PageRemoved()
		{
			// This matches the subscription made in PageAdded, so the view model stops receiving
			// selection messages once its page is removed.
			MessagingCenter.Unsubscribe<SelectionModalViewModel, SelectionModalOutputDto>(this, "SelectionChanged");
		}

		public override void PageAdded()
		{
			base.PageAdded();
			NavigationService.ViewModels.Add(this);
			MessagingCenter.Instance.SubscribeSafe<SelectionModalViewModel, SelectionModalOutputDto>(this, "SelectionChanged",
				OnSelectionChanged
			);
		}

		public Task ResetCarerMeetingSlot(MeetingPlannerCarerModel meeting)
		{
			// A null SlotId asks the server to clear the meeting's chosen slot.
			var input = new UpdateMeetingInputDto
			{
				MeetingId = meeting.Id,
				SlotId = null
			};

			return UpdateMeetingSlot(input);
		}

		public Task LoadCarerMeetings()
		{
			return WebRequestExecuter.Execute(
				() => _meetingPlannerViewCarerAppService.GetCarerMeetings(), (result) =>
				{
					var results = ObjectMapper.Map<ObservableRangeCollection<MeetingPlannerCarerModel>>(result);
					CarerMeetings.ReplaceRange(results);
					RaisePropertyChanged(() => NoCarerMeetings);
					return Task.CompletedTask;
				});
		}
		
		public Task LoadTeacherMeetings()
		{
			// This requests a single page of up to 500 rounds, starting at offset 0.
			var input = new RoundListInputDto {GroupId = -1, MaxResultCount = 500, SkipCount = 0};

			return WebRequestExecuter.Execute(
				() => _meetingPlannerViewAdminAppService.GetRounds(input), (result) =>
				{
					// Unlike the carer list, the teacher list gets a new collection instance,
					// which raises the change through SetProperty.
					TeacherRounds = ObjectMapper.Map<ObservableRangeCollection<MeetingPlannerTeacherModel>>(result.Items);

					return Task.CompletedTask;
				});
		}

		private Task UpdateMeetingSlot(UpdateMeetingInputDto input)
		{
			// The index is taken before the request, so both callbacks write to the position the
			// meeting held when the call began.
			var currentMeeting =
				CarerMeetings.FirstOrDefault(m => m.Id == input.MeetingId);

			var currentMeetingIndex = CarerMeetings.IndexOf(currentMeeting);

			return WebRequestExecuter.Execute(
				() => _meetingPlannerViewCarerAppService.EditMeetingSlot(input), (result) =>
				{
					var results = ObjectMapper.Map<MeetingPlannerCarerModel>(result);
					// The mapped server result replaces the whole item, so the list shows the slot
					// state the server returned.
					CarerMeetings[currentMeetingIndex] = results;
					return Task.CompletedTask;
				}, (error) =>
				{
					//Reset
					CarerMeetings[currentMeetingIndex].SelectedSlot = null;
					return Task.CompletedTask;
				});
		}

		private Task OpenSelectionModal(MeetingPlannerCarerModel meeting)
		{
			// While busy, the tap is ignored, so repeated taps cannot open a second modal.
			if (IsNotBusy)
			{
				return SetBusyAsync(() =>
				{
					// This is kept so OnSelectionChanged knows which meeting the modal's answer
					// belongs to.
					_selectedMeeting = meeting;
					var inputList = meeting.Slots.Select(x => new SelectionModalModel
					{
						DisplayText = x.SlotDescription,
						Value = x.Id.ToString(),
						IsSelected = false
					}).ToList();

					var input = new SelectionModalInputDto
					{
						IsMultiSelect = false,
						ItemsList = inputList,
						SubscriberViewModel = GetType()
					};
					return ModalService.ShowModalAsync<SelectionModalView>(input);
				});
			}

			return Task.CompletedTask;
		}

		private async Task OpenDetailsTeacherRound()
		{
			// Rounds whose DisplayState is "Concept" do not open a detail page.
			if (SelectedItem != null && SelectedItem.DisplayState != "Concept")
			{
				await NavigationService.SetDetailPageAsync(typeof(MeetingPlannerDetailView), SelectedItem.Id, true);
				// The selection is cleared only after navigation finishes.
				SelectedItem = null;
			}
		}

		private Task SwitchList()
		{
			return SetBusyAsync(() =>
			{
				// Both flags are toggled together. With both roles, teacher=true and carer=false
				// becomes teacher=false and carer=true.
				ShowCarer = !ShowCarer;
				ShowTeacher = !ShowTeacher;
				
				return Task.CompletedTask;
			});
		}

		private void OnSelectionChanged(SelectionModalViewModel sender, SelectionModalOutputDto args)
		{
			// Only replies addressed to this view model type are handled. The handler returns
			// void, so SafeFireAndForget runs the busy update without awaiting it. The first
			// selected id becomes the slot, since the modal is single-select. That id is also
			// stored on the meeting before the request is sent.
			if (args.SubscriberViewModel == GetType())
				SetBusyAsync(() =>
				{
					var slotId = args.ItemIdsList.First();
					var meeting =
						CarerMeetings.First(m => m.Id == _selectedMeeting.Id);
					meeting.SlotId = slotId;
					var input = new UpdateMeetingInputDto
					{
						MeetingId = meeting.Id,
						SlotId = meeting.SlotId
					};

					return UpdateMeetingSlot(input);
				}).SafeFireAndForget();
		}
	}
}
