/*
 * Holds the title and slot date details for a page that shows them. InitializeAsync expects a
 * MeetingPlannerSlotDateModel as its navigation parameter and copies both values from it. It makes
 * no server call.
 */
using System.Threading.Tasks;
using Ralvavik.Belnetix.Models.Common;
using Ralvavik.Belnetix.Models.MeetingPlanner;
using Ralvavik.Belnetix.ViewModels.Base;

namespace Ralvavik.Belnetix.ViewModels.MeetingPlanner
{
	public class MeetingPlannerSlotDateViewModel : XamarinViewModel
	{
		private string _title;
		private MeetingPlannerTeacherDetailModel _slotDate = new MeetingPlannerTeacherDetailModel();

		public string Title
		{
			get => _title;
			set => SetProperty(ref _title, value);
		}

		public MeetingPlannerTeacherDetailModel SlotDate
		{
			get => _slotDate;
			set => SetProperty(ref _slotDate, value);
		}

		public override Task InitializeAsync(object slotDateWithTitle)
		{
			// The parameter is cast directly, so a value of any other type throws here.
			var inputData = (MeetingPlannerSlotDateModel) slotDateWithTitle;

			SlotDate = inputData.SlotDate;
			Title = inputData.Title;

			return Task.CompletedTask;
		}
	}
}
