/*
 * Adds the status and time text for one meeting slot in a round overview.
 */
using Abp.AutoMapper;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.MeetingPlanner.Dto;

namespace Ralvavik.Belnetix.Models.MeetingPlanner
{
    [AutoMapFrom(typeof(OverviewRoundSlotDto))]
    public class MeetingPlannerSlotModel : OverviewRoundSlotDto, INotifyPropertyChanged
    {
        /// <summary>
        /// A booked meeting shows the student's name; with none, a locked slot reads "Blocked" and
        /// any other slot reads "Unoccupied", both localized.
        /// </summary>
        public string Status => Meeting != null ? Meeting.StudentFullName : IsLocked ? L.Localize("Blocked") : L.Localize("Unoccupied");

        public string TimeString => StartTimeString + " - " + EndTimeString;

        /// <summary>
        /// This is true for booked and for blocked slots alike.
        /// </summary>
        public bool MeetingPlanned => Status != L.Localize("Unoccupied");

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
