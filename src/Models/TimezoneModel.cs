/*
 * Wraps a name/value pair as a timezone option. Text and Key are read-only aliases of Name and
 * Value, so they change only when those do, and no notification is raised for them.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Abp.Application.Services.Dto;
using Abp.AutoMapper;

namespace Ralvavik.Belnetix.Models
{
    [AutoMapFrom(typeof(NameValueDto))]
    public class TimezoneModel : NameValueDto, INotifyPropertyChanged
    {
        public string Text { get => Name; }
        public string Key { get => Value; }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
