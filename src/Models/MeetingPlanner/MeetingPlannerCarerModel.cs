/*
 * Presents a carer's meeting round for display: a selected slot, a status colour and a
 * registration window. Only SelectedSlot notifies, so the colour and date text are read when the
 * item binds.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Abp.AutoMapper;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.MeetingPlanner.Dto;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Models.MeetingPlanner
{
    [AutoMapFrom(typeof(CarerMeetingOutputDto))]
    public class MeetingPlannerCarerModel : CarerMeetingOutputDto, INotifyPropertyChanged
    {
        private SlotOutputDto _selectedSlot;
        public SlotOutputDto SelectedSlot
        {
            get => _selectedSlot;
            set
            {
                _selectedSlot = value;
                RaisePropertyChanged(nameof(SelectedSlot));
            }
        }

        /// <summary>
        /// The first true check wins, so a record that both can register and has no slot id is
        /// orange even if other flags are set. Each key must exist in the app resources as a Color,
        /// or the cast fails.
        /// </summary>
        public Color StatusBackgroundColor
        {
            get
            {
                if (CanRegisterAndNoSlotId)
                    return (Color)Application.Current.Resources["DigiOrange"];
                else if (HasSlotId)
                    return (Color)Application.Current.Resources["DigiGreen"];
                else if (AfterRegisterDate && !SlotId.HasValue)
                    return (Color)Application.Current.Resources["DigiBrightRed"];
                else
                    return (Color)Application.Current.Resources["DigiGray"];
            }
        }

        /// <summary>
        /// Both ends are converted to device local time, and month names follow the current
        /// culture, giving text such as "05 March 2024 09:00 - 12 March 2024 17:00".
        /// </summary>
        public string RegistrationDate => RegistrationStartDate.ToLocalTime().ToString("dd MMMM yyyy HH:mm") + " - " + RegistrationEndDate.ToLocalTime().ToString("dd MMMM yyyy HH:mm");

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
