/*
 * Adds a title with a "(recipients/total)" suffix for group recipients of a message.
 */
using Abp.AutoMapper;
using Ralvavik.Belnetix.Messages.Dto;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ralvavik.Belnetix.Models.Messages
{
    [AutoMapFrom(typeof(UserMessageRecipientDto))]
    public class UserMessageRecipientModel : UserMessageRecipientDto, INotifyPropertyChanged
    {
        /// <summary>
        /// For example, RecipientCount 3 and Count 10 give " (3/10)", with the leading space.
        /// </summary>
        public string TitleCount => " (" + RecipientCount + "/" + Count + ")";
        /// <summary>
        /// Only groups get the count suffix; other recipients show the bare title.
        /// </summary>
        public string TitlePlusCount => IsGroup ? Title + TitleCount : Title;

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
