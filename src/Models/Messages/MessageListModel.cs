/*
 * Adds the display values for one row of a message inbox list: relative activity time, bold text
 * for unread rows, an icon name and the author's picture.
 */
using Abp.AutoMapper;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Messages.Dto;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Models.Messages
{
    [AutoMapFrom(typeof(UserMessagesDto))]
    public class MessageListModel : UserMessagesDto, INotifyPropertyChanged
    {
        /// <summary>
        /// The true argument is passed straight to MomentHelper, which builds the relative time
        /// text.
        /// </summary>
        public string LastActivityLocalTime => MomentHelper.FromNow(base.LastActivityDateTime, true);
        /// <summary>
        /// Unread messages are bold and read ones are plain.
        /// </summary>
        public FontAttributes IsBold => MessageRead ? FontAttributes.None : FontAttributes.Bold;
        public string TypeOfMessage => ShowMailIcon ? "fas-envelope" : "fas-reply";

        /// <summary>
        /// The picture URL goes through LocalhostHelper first; each read builds a new image source.
        /// </summary>
        public DataUrlImageSource AuthorPicture => new DataUrlImageSource(LocalhostHelper.ChangeLocalHost(AuthorProfilePicture));
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
