/*
 * Extends a combobox item with what a group-type picker needs: a localized label, a description
 * and an icon name, all worked out from DisplayText, plus a selection flag for binding. The three
 * DisplayText-based values are recomputed on every read and raise no change events, so only
 * IsSelected notifies bindings.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using Ralvavik.Belnetix.Localization;

namespace Ralvavik.Belnetix.Models.MyGroups
{
    /// <summary>
    /// Lets ABP's AutoMapper integration build this model from a ComboboxItemDto.
    /// </summary>
    [AutoMapFrom(typeof(ComboboxItemDto))]
    public class GroupTypeModel : ComboboxItemDto, System.ComponentModel.INotifyPropertyChanged
    {
        public string LocalizedDisplayText => L.Localize(DisplayText);

        public string LocalizedDescriptionText
        {
            get
            {
                // Only the exact, case-sensitive texts "Class" and "Regular" have a description.
                // Any other value, including null, falls to the default and yields an empty
                // string.
                switch (DisplayText)
                {
                    case "Class":
                        return L.Localize("CreateGroupClassExplanation");
                    case "Regular":
                        return L.Localize("CreateGroupDefaultExplanation");
                    default:
                        return string.Empty;
                }
            }
        }

        public string IconName
        {
            get
            {
                // Uses the same two keys as the description, so an unknown type gets neither text
                // nor icon.
                switch (DisplayText)
                {
                    case "Class":
                        return "md-school";
                    case "Regular":
                        return "md-people";
                    default:
                        return string.Empty;
                }
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                OnPropertyChanged(nameof(IsSelected));
            }
        }


        #region INotifyPropertyChanged Implementation
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
