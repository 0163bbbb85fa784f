/*
 * Adds derived display state to a message detail: recipient summary, edit and comment flags, and
 * three attachment collections. ImagePostAttachments drives MediaCount, ImageRowHeight and
 * HasImageAttachments, and OtherPostAttachments drives HasOtherAttachments. These derived values
 * are only announced when a collection is replaced through its setter. Adding or removing items in
 * the current collection updates its own binding but not the derived flags. The collections start
 * empty rather than null, so the counts are safe to read before any assignment.
 */
using Abp.AutoMapper;
using MvvmHelpers;
using System;
using System.Linq;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Messages.Dto;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Ralvavik.Belnetix.Models.Common;

namespace Ralvavik.Belnetix.Models.Messages
{
    [AutoMapFrom(typeof(GetMessageDetailOutputDto))]
    public class MessageDetailModel : GetMessageDetailOutputDto, INotifyPropertyChanged
    {
        private ObservableRangeCollection<AttachmentModel> _imagePostAttachments = new ObservableRangeCollection<AttachmentModel>();
        private ObservableRangeCollection<AttachmentModel> _firstFourImages = new ObservableRangeCollection<AttachmentModel>();
        private ObservableRangeCollection<AttachmentModel> _otherPostAttachments = new ObservableRangeCollection<AttachmentModel>();
        public bool HasImageAttachments => ImagePostAttachments.Count > 0;
        public bool HasOtherAttachments => OtherPostAttachments.Count > 0;
        /// <summary>
        /// The name shown is that of the first recipient who has not deleted the post, and the
        /// count after it includes every other recipient. With three recipients of which the first
        /// has deleted it and the second is "Ann", this gives "Ann +2". With none or all deleted,
        /// it gives an empty string.
        /// </summary>
        public string ToUsersText
        {
            get
            {
                if (Recipients.Count > 0)
                {
                    foreach (var recipient in Recipients)
                    {
                        if (!recipient.UserHasDeletedPost)
                        {
                            return recipient.FullName + " +" + (Recipients.Count-1);
                        }
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// A message counts as edited when an edit date has been set.
        /// </summary>
        public bool HasBeenEdited => EditDate != null;

        public DateTime CreationTimeLocal => CreationDate.ToLocalTime();

        public DateTime? EditTimeLocal => EditDate?.ToLocalTime();

        public bool HasComments => MessageComments.Any();

        public int MediaCount => ImagePostAttachments.Count;

        /// <summary>
        /// Three or more images get short rows of 150, one or two get 250, and none gets 0.
        /// </summary>
        public int ImageRowHeight
        {
            get
            {
                if (MediaCount >= 3)
                    return 150;
                else if(MediaCount > 0)
                    return 250;
                else
                    return 0;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableRangeCollection<AttachmentModel> ImagePostAttachments
        {
            get => _imagePostAttachments;
            set
            {
                _imagePostAttachments = value;
                OnPropertyChanged();
                // The derived members are raised by name because they have no setters of their
                // own.
                OnPropertyChanged(nameof(MediaCount));
                OnPropertyChanged(nameof(ImageRowHeight));
                OnPropertyChanged(nameof(HasImageAttachments));
            }
        }

        public ObservableRangeCollection<AttachmentModel> FirstFourImages
        {
            get => _firstFourImages;
            set
            {
                _firstFourImages = value;
                OnPropertyChanged();
            }
        }

        public ObservableRangeCollection<AttachmentModel> OtherPostAttachments
        {
            get => _otherPostAttachments;
            set
            {
                _otherPostAttachments = value;
                OnPropertyChanged();
                // Replacing the collection must also refresh the visibility flag that reads its
                // count.
                OnPropertyChanged(nameof(HasOtherAttachments));
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
