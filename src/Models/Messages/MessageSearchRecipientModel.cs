/*
 * Adds display values for a recipient in search results: group detection, the picture rule, the
 * name and the icon. The picture flag is split by platform so that exactly one of the two picture
 * views can show.
 */
using Abp.AutoMapper;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ralvavik.Belnetix.Messages.Dto;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Models.Messages
{
    [AutoMapFrom(typeof(RecipientDto))]
    public class MessageSearchRecipientModel : RecipientDto, INotifyPropertyChanged
    {
        /// <summary>
        /// A recipient counts as a group when it has a group id or stands for all groups.
        /// </summary>
        public bool IsGroup => GroupId.HasValue || IsAllGroups;
        /// <summary>
        /// Students never show a picture, even when a URL is present.
        /// </summary>
        public bool HasProfilePicture => ProfilePictureUrl != "" && UserId != null && !IsStudent;
        public string SelectedName => IsStudent ? StudentName : Name;
        /// <summary>
        /// || binds tighter than ?:, so members or staff get the user icon first, then groups get
        /// the users icon and everyone else gets the child icon.
        /// </summary>
        public string Icon => IsMember || IsStaff ? "fas-user" : IsGroup ? "fas-users" : "fas-child";
        public bool ProfilePictureVisibleApple => HasProfilePicture && Xamarin.Forms.Device.RuntimePlatform == Xamarin.Forms.Device.iOS;
        public bool ProfilePictureVisibleNotApple => HasProfilePicture && Xamarin.Forms.Device.RuntimePlatform != Xamarin.Forms.Device.iOS;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
