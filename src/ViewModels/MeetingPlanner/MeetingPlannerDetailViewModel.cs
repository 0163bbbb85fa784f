/*
 * Loads the planned-meetings overview for one meeting-planner round, exposes the round name and
 * its slot dates for binding, and opens a detail page for a chosen slot date. InitializeAsync has
 * to run first with the round id, because GoToSlotDate copies the Title it sets into the model
 * handed to the next page.
 */
using System.Threading.Tasks;
using MvvmHelpers;
using Ralvavik.Belnetix.Commands;
using Ralvavik.Belnetix.Core.Threading;
using Ralvavik.Belnetix.MeetingPlanner;
using Ralvavik.Belnetix.Models.MeetingPlanner;
using Ralvavik.Belnetix.ViewModels.Base;
using Ralvavik.Belnetix.Views.MeetingPlanner;
using System.Windows.Input;

namespace Ralvavik.Belnetix.ViewModels.MeetingPlanner
{
    public class MeetingPlannerDetailViewModel : XamarinViewModel
    {
        private ICommand _goToSlotDateCommand;
        /// <summary>
        /// Built on first access and then cached, so every binding that reads the property shares
        /// one command instance; its parameter is the tapped slot date.
        /// </summary>
        public ICommand GoToSlotDateCommand => _goToSlotDateCommand ?? (_goToSlotDateCommand = new AsyncCommandWithErrorTracking<MeetingPlannerTeacherDetailModel>(GoToSlotDate));

        private ObservableRangeCollection<MeetingPlannerTeacherDetailModel> _slotDates = new();
        public ObservableRangeCollection<MeetingPlannerTeacherDetailModel> SlotDates
        {
            get => _slotDates;
            set => SetProperty(ref _slotDates, value);
        }

        private string _title;
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        private readonly IMeetingPlannerRoundOpenAppService _meetingPlannerRoundOpenAppService;

        public MeetingPlannerDetailViewModel(IMeetingPlannerRoundOpenAppService meetingPlannerRoundOpenAppService)
        {
            _meetingPlannerRoundOpenAppService = meetingPlannerRoundOpenAppService;
        }

        /// <summary>
        /// roundId is unboxed with a direct cast to long, so a boxed int or any other type throws
        /// InvalidCastException instead of converting.
        /// </summary>
        public override Task InitializeAsync(object roundId)
        {
            return SetBusyAsync(() =>
                WebRequestExecuter.Execute(() =>
                    _meetingPlannerRoundOpenAppService.GetPlannedMeetingsOverviewForRound((long)roundId),
                    result =>
                    {
                        Title = result.Name;
                        // A freshly mapped collection is assigned through the setter, which raises
                        // change notification and replaces the whole list rather than adding to
                        // it.
                        SlotDates = ObjectMapper.Map<ObservableRangeCollection<MeetingPlannerTeacherDetailModel>>(result.SlotDates);
                        return Task.CompletedTask;
                    }));
        }

        private Task GoToSlotDate(MeetingPlannerTeacherDetailModel slot)
        {
            // Title is whatever InitializeAsync stored, so it stays null if the overview request
            // has not completed.
            var slotDateModel = new MeetingPlannerSlotDateModel
            {
                Title = Title,
                SlotDate = slot
            };
            return NavigationService.SetDetailPageAsync(typeof(MeetingPlannerSlotDateView), slotDateModel);
        }
    }
}
