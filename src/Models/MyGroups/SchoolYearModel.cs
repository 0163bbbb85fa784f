/*
 * Uses a combobox item as a school year choice and adds a selection flag that notifies when it
 * changes, so a chooser can highlight the chosen year.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace Ralvavik.Belnetix.Models.MyGroups
{
    [AutoMapFrom(typeof(ComboboxItemDto))]
    public class SchoolYearModel : ComboboxItemDto, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // The stored value is set before the notification, so handlers read the new state.
                _isSelected = value;
                OnPropertyChanged();
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
