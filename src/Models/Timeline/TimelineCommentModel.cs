/*
 * Adapts a post comment for binding. It is mapped from CommentDto and adds a relative comment
 * time, a notified author picture, an editing flag and a TextContent property that writes through
 * to the DTO's Content.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Abp.AutoMapper;
using FFImageLoading.Forms;
using Ralvavik.Belnetix.ApiClient.Models;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Posts.Dto;
using Xamarin.Forms;

namespace Ralvavik.Belnetix.Models.Timeline
{
    [AutoMapFrom(typeof(CommentDto))]
    public class TimelineCommentModel : CommentDto, INotifyPropertyChanged
    {
        private DataUrlImageSource _authorPicture;
        /// <summary>
        /// Recomputed from CreationTime on every read and never notified, so a shown value only
        /// changes when a binding rereads it.
        /// </summary>
        public string CommentTime { get => MomentHelper.FromNow(CreationTime, false); }
        public DataUrlImageSource AuthorPicture { get => _authorPicture; set { _authorPicture = value; OnPropertyChanged("AuthorPicture"); } }
        private bool _isEditingComment;
        public bool IsEditingComment { get => _isEditingComment; set { _isEditingComment = value; OnPropertyChanged("IsEditingComment"); } }
        public string BeforeEditContent;
        /// <summary>
        /// Writes straight to the inherited Content, so Content and TextContent never differ.
        /// </summary>
        public string TextContent { get => Content; set { Content = value; OnPropertyChanged("TextContent"); } }

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
