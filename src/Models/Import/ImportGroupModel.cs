/*
 * Adds a bindable selection flag to an import group so that a list can show which groups are
 * checked.
 */
using Abp.AutoMapper;
using Ralvavik.Belnetix.Import;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ralvavik.Belnetix.Models.Import
{
    [AutoMapFrom(typeof(ImportGroupDto))]
    public class ImportGroupModel : ImportGroupDto, INotifyPropertyChanged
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
