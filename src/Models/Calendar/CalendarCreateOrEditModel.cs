/*
 * Splits the event's start and end into bindable date and time parts. Each of the four setters
 * stores its part and recomputes StartDate or EndDate on the base DTO from the stored date's date
 * part plus the stored time. Only the changed part raises PropertyChanged; StartDate and EndDate
 * change without notice. IsAllDayEvent forwards to AllDayEvent so that changes to it are
 * announced.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Abp.AutoMapper;
using Ralvavik.Belnetix.Calendar.Dto;

namespace Ralvavik.Belnetix.Models.Calendar
{
    /// <summary>
    /// The event form: the separate date and time pickers make up StartDate and EndDate (local
    /// time until the page converts them for sending).
    /// </summary>
    [AutoMapFrom(typeof(CreateOrUpdateEventDto))]
    public class CalendarCreateOrEditModel : CreateOrUpdateEventDto, INotifyPropertyChanged
    {
        private DateTime _eventStartDate;
        private TimeSpan _eventStartTime;
        private DateTime _eventEndDate;
        private TimeSpan _eventEndTime;
        private bool _hasSelectedGroups;

        public DateTime EventStartDate
        {
            get => _eventStartDate;
            set
            {
                _eventStartDate = value;
                // The .Date drops any time the date picker carries, so a time of 14:30 gives that
                // day at 14:30. Until a time is set, _eventStartTime is zero and StartDate falls
                // at midnight.
                StartDate = _eventStartDate.Date + _eventStartTime;
                OnPropertyChanged();
            }
        }

        public TimeSpan EventStartTime
        {
            get => _eventStartTime;
            set
            {
                _eventStartTime = value;
                StartDate = _eventStartDate.Date + _eventStartTime;
                OnPropertyChanged();
            }
        }

        public DateTime EventEndDate
        {
            get => _eventEndDate;
            set
            {
                _eventEndDate = value;
                // Same composition as StartDate, built from the end parts.
                EndDate = _eventEndDate.Date + _eventEndTime;
                OnPropertyChanged();
            }
        }

        public TimeSpan EventEndTime
        {
            get => _eventEndTime;
            set
            {
                _eventEndTime = value;
                EndDate = _eventEndDate.Date + _eventEndTime;
                OnPropertyChanged();
            }
        }

        public bool IsAllDayEvent
        {
            get => AllDayEvent;
            set
            {
                AllDayEvent = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Exists only on this model, not on the base DTO.
        /// </summary>
        public bool HasSelectedGroups
        {
            get => _hasSelectedGroups;
            set
            {
                _hasSelectedGroups = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
