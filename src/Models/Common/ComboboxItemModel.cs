/*
 * Adds to a combobox item a display text run through localization, so the item can be bound in a
 * picker.
 */
using Abp.Application.Services.Dto;
using Abp.AutoMapper;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ralvavik.Belnetix.Localization;

namespace Ralvavik.Belnetix.Models.Common
{
    [AutoMapFrom(typeof(ComboboxItemDto))]
    public class ComboboxItemModel : ComboboxItemDto, INotifyPropertyChanged
    {
        /// <summary>
        /// DisplayText is used as the localization key, so the server must send a key rather than
        /// finished text.
        /// </summary>
        public string LocalizedDisplayText => L.Localize(DisplayText);
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
