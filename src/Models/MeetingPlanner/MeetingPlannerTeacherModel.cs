/*
 * Adds display text and a colour to a round in a list of meeting rounds. Both depend on values
 * sent by the server.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Abp.AutoMapper;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.MeetingPlanner.Dto;

namespace Ralvavik.Belnetix.Models.MeetingPlanner
{
    [AutoMapFrom(typeof(RoundListOutputDto))]
    public class MeetingPlannerTeacherModel : RoundListOutputDto, INotifyPropertyChanged
    {
        /// <summary>
        /// DisplayState is matched against the localized state names, so it must arrive already in
        /// the current language; anything unmatched gets "#454545".
        /// </summary>
        public string DisplayStateColor => DisplayState == L.Localize("Concept") ? "#666666" : 
                                           DisplayState == L.Localize("Planned") ? "#32CD31" : 
                                           DisplayState == L.Localize("InProgress") ? "#FED701" : 
                                           DisplayState == L.Localize("Done") ? "#00BFFF" : 
                                           DisplayState == L.Localize("Archived") ? "#FF0000" : "#454545";
        /// <summary>
        /// Both dates must have values, because .Value is read directly; they are shown in local
        /// time with culture month names.
        /// </summary>
        public string DateString => StartDate.Value.ToLocalTime().ToString("dd MMMM yyyy") + " - " + EndDate.Value.ToLocalTime().ToString("dd MMMM yyyy");

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
