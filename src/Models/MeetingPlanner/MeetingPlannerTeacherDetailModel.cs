/*
 * Turns one date of a round overview into bindable slot models and a booked-of-total count. The
 * Slots getter hides the base list and wraps a copy of it. This means callers never edit the base
 * data through it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Abp.AutoMapper;
using MvvmHelpers;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.MeetingPlanner.Dto;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Models.MeetingPlanner
{
    [AutoMapFrom(typeof(OverviewSlotDateDto))]
    public class MeetingPlannerTeacherDetailModel : OverviewSlotDateDto, INotifyPropertyChanged
    {
        /// <summary>
        /// Each read builds a new collection from the base slots, so items added to or removed from
        /// the returned collection are lost on the next read.
        /// </summary>
        public ObservableRangeCollection<MeetingPlannerSlotModel> Slots
        {
            get
            {
                if(base.Slots != null)
                {
                    // Only these six fields are copied into each slot model; anything else on the
                    // base slot stays at its default.
                    var list = base.Slots?.Select(s => new MeetingPlannerSlotModel
                    {
                        Meeting = s.Meeting,
                        IsLocked = s.IsLocked,
                        StartTimeString = s.StartTimeString,
                        EndTimeString = s.EndTimeString,
                        TeacherFullName = s.TeacherFullName,
                        Location = s.Location
                    }).ToList();
                    return new ObservableRangeCollection<MeetingPlannerSlotModel>(list);
                }

                // A null base list gives an empty collection instead of null, so Count still
                // works.
                return new ObservableRangeCollection<MeetingPlannerSlotModel>();              
            }
        }

        /// <summary>
        /// Slots is read twice, building two collections. With 6 slots of which 2 are booked, this
        /// gives "2 " + localized "From" + " 6".
        /// </summary>
        public string Count => Slots.Count(s => s.Meeting != null) + " " + L.Localize("From") + " " + Slots.Count;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
