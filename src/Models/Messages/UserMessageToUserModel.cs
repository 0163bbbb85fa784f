/*
 * Adds a picture source and a read-receipt flag for one recipient of a sent message.
 */
using Abp.AutoMapper;
using Ralvavik.Belnetix.Messages.Dto;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FFImageLoading.Forms;
using Ralvavik.Belnetix.Helpers;

namespace Ralvavik.Belnetix.Models.Messages
{
    [AutoMapFrom(typeof(UserMessageToUserOutputDto))]
    public class UserMessageToUserModel : UserMessageToUserOutputDto, INotifyPropertyChanged
    {
        /// <summary>
        /// The URL goes through LocalhostHelper first; each read builds a new image source.
        /// </summary>
        public DataUrlImageSource ProfilePictureSource => new DataUrlImageSource(LocalhostHelper.ChangeLocalHost(ProfilePicture));

        /// <summary>
        /// The read mark shows only when the message was read and the viewer may see read status.
        /// </summary>
        public bool ShowHasRead => HasRead && CanSeeRecipientRead;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
