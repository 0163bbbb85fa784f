/*
 * User list entry mapped from UserListDto, adding a combined full name and a photo that notifies
 * when it is replaced.
 */
using System.ComponentModel;
using Abp.AutoMapper;
using FFImageLoading.Forms;
using Newtonsoft.Json;
using Ralvavik.Belnetix.Authorization.Users.Dto;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Models.Users
{
    [AutoMapFrom(typeof(UserListDto))]
    public class UserListModel : UserListDto, INotifyPropertyChanged
    {
        ImageSource _photo;

        /// <summary>
        /// Null parts count as empty, so Name "Ann" with no Surname gives "Ann " with a trailing
        /// space. The value is not notified when either part changes.
        /// </summary>
        public string FullName => Name + " " + Surname;
        public ImageSource Photo { get => _photo; set { _photo = value; RaisePropertyChanged("Photo"); } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
