/*
 * Adds an image source for a child's profile picture to the current user's child record. The URL
 * is passed through LocalhostHelper first.
 */
using Abp.AutoMapper;
using Ralvavik.Belnetix.Authorization.Users.Profile.Dto;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FFImageLoading.Forms;
using Ralvavik.Belnetix.Helpers;

namespace Ralvavik.Belnetix.Models.PrivacySettings
{
    [AutoMap(typeof(CurrentUserChildrenDto))]
    public class MyChildrenModel : CurrentUserChildrenDto, INotifyPropertyChanged
    {
        /// <summary>
        /// Each read builds a new image source.
        /// </summary>
        public DataUrlImageSource ProfilePicture => new DataUrlImageSource(LocalhostHelper.ChangeLocalHost(ProfilePictureUrl));

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
