/*
 * Bindable timeline group mapped from GetGroupDto. Its displayed label gains a trailing cross
 * depending on two edit flags, and both flag setters also notify GroupNameWithCross because the
 * label is computed from them.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Abp.AutoMapper;
using Ralvavik.Belnetix.Timeline.Dto;

namespace Ralvavik.Belnetix.Models.Timeline
{
    [AutoMapFrom(typeof(GetGroupDto))]
    public class TimelineGroupModel : GetGroupDto, INotifyPropertyChanged
    {
        public bool AllGroups;
        private bool _isEdit;
        public bool IsEdit { get => _isEdit; set { _isEdit = value; OnPropertyChanged("IsEdit"); OnPropertyChanged("GroupNameWithCross"); } }

        /// <summary>
        /// Reads and writes the DTO's Selected, so the selection stays in the mapped data.
        /// </summary>
        public bool IsSelected { get => Selected; set { Selected = value; OnPropertyChanged("IsSelected"); } }

        private bool _isEditAndIsConcept;
        public bool IsEditAndIsConcept { get => _isEditAndIsConcept; set { _isEditAndIsConcept = value; OnPropertyChanged("IsEditAndIsConcept"); OnPropertyChanged("GroupNameWithCross"); } }

        public string GroupNameWithCross
        {
            get
            {
                // The cross shows when not editing, or when editing a concept. For example, IsEdit
                // true with IsEditAndIsConcept false gives " Name " without it.
                if (IsEditAndIsConcept || !IsEdit)
                {
                    return " " + GroupName + "   X ";
                }
                else
                {
                    return " " + GroupName + " ";
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
