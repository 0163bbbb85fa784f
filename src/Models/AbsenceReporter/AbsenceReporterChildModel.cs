/*
 * A child entry that AutoMapper fills from AbsenceReporterChildDto, with a bindable selection
 * flag. IsSelected raises PropertyChanged with its own name through the CallerMemberName default.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Abp.AutoMapper;
using Ralvavik.Belnetix.AbsenceReporter.Dto;

namespace Ralvavik.Belnetix.Models.AbsenceReporter
{
    [AutoMapFrom(typeof(AbsenceReporterChildDto))]
    public class AbsenceReporterChildModel : AbsenceReporterChildDto, INotifyPropertyChanged
    {
        private bool _isSelected;

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                // Raised on every set, even when the value does not change.
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The entry that stands for all of the carer's children.
        /// </summary>
        public bool AllChildren { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
