/*
 * Bindable entry for a user who liked a post, mapped from GetUserToLikeOutputDto, that turns the
 * profile picture value into an image source.
 */
using FFImageLoading.Forms;

using Xamarin.Essentials;
using Abp.AutoMapper;
using Ralvavik.Belnetix.Timeline.Dto;
using Ralvavik.Belnetix.Helpers;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Ralvavik.Belnetix.Models.Timeline
{
    [AutoMapFrom(typeof(GetUserToLikeOutputDto))]
    public class UserToLikeModel : GetUserToLikeOutputDto, INotifyPropertyChanged
    {

        /// <summary>
        /// Builds a new DataUrlImageSource on every read from ProfilePicture after passing it
        /// through LocalhostHelper.ChangeLocalHost; nothing is cached between reads.
        /// </summary>
        public DataUrlImageSource ProfilePictureSource =>
            new DataUrlImageSource(LocalhostHelper.ChangeLocalHost(ProfilePicture));



        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
