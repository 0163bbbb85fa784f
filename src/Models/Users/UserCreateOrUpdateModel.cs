/*
 * User create-or-update input mapped from CreateOrUpdateUserInput. It adds a PropertyChanged event
 * and a RaisePropertyChanged helper that takes the property name as an explicit argument rather
 * than from the caller.
 */
using System.ComponentModel;
using Abp.AutoMapper;
using Ralvavik.Belnetix.Authorization.Users.Dto;

namespace Ralvavik.Belnetix.Models.Users
{
    [AutoMapFrom(typeof(CreateOrUpdateUserInput))]
    public class UserCreateOrUpdateModel : CreateOrUpdateUserInput, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
