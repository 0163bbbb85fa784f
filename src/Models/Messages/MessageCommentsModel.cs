/*
 * Lays out one message comment as a chat bubble: own comments go green and into column 1, and
 * others go gray and into column 0. Deleted comments are shown in italics. IsDeleted and Text
 * notify, so the font style and text update in place.
 */
using Abp.AutoMapper;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Messages.Dto;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Models.Messages
{
    [AutoMapFrom(typeof(MessageCommentsDto))]
    public class MessageCommentsModel : MessageCommentsDto, INotifyPropertyChanged
    {
        public Color MessageBackgroundColor => IsOwnComment ? (Color)Application.Current.Resources["DigiLightGreen"] : (Color)Application.Current.Resources["DigiLightGray"];
        public LayoutOptions MessageVerticalAlign => IsOwnComment ? LayoutOptions.EndAndExpand : LayoutOptions.StartAndExpand;
        public int Column => IsOwnComment ? 1 : 0;
        public FontAttributes MessageFontAttributes => IsDeleted ? FontAttributes.Italic : FontAttributes.None;
        /// <summary>
        /// The false argument is passed straight to MomentHelper, which builds the relative time
        /// text.
        /// </summary>
        public string CreationDateLocalTime => MomentHelper.FromNow(CreationDate, false);

        /// <summary>
        /// The base property must be virtual for this override, which also raises
        /// MessageFontAttributes, since that value depends on it.
        /// </summary>
        public override bool IsDeleted
        {
            get => base.IsDeleted;
            set
            {
                base.IsDeleted = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(MessageFontAttributes));
            }
        }
        
        /// <summary>
        /// Text is a notifying alias for the inherited Comment, so edits through Comment itself
        /// raise nothing.
        /// </summary>
        public string Text
        {
            get => base.Comment;

            set
            {
                base.Comment = value;
                OnPropertyChanged();
            }
        }
        
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
