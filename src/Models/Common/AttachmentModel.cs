/*
 * Wraps an attachment record for binding and classifies it as an image (FileType 1) or a video
 * (FileType 2) to pick which URL to show. Any other type yields no image sources. Only
 * ShowMoreMedia and IsSelectedMedia raise change notifications; every computed property is
 * re-evaluated on each read.
 */
using Abp.AutoMapper;
using Ralvavik.Belnetix.Attachment.Dto;
using FFImageLoading.Forms;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Ralvavik.Belnetix.Models.Common
{
    /// <summary>
    /// AutoMap maps in both directions with the record type, so the model can also be turned back
    /// into the record.
    /// </summary>
    [AutoMapFrom(typeof(GetAttachmentOutputDto))]
    [AutoMap(typeof(GetAttachmentOutputDto))]
    public class AttachmentModel : GetAttachmentOutputDto, INotifyPropertyChanged
    {
        bool? _showMoreMedia;
        /// <summary>
        /// A plain field, so changing it raises no notification and bindings do not see the change.
        /// </summary>
        public bool IsTempAttachment;
        bool _isSelectedMedia;

        public bool? ShowMoreMedia
        {
            // A value that was never set reads as false, and that false is stored on first read.
            get => _showMoreMedia ?? (_showMoreMedia = false);
            set
            {
                _showMoreMedia = value;
                OnPropertyChanged();
            }
        }
        public string AmountOfMedia { get; set; }
        public bool IsImage => FileType == 1;
        public bool IsVideo => FileType == 2;
        /// <summary>
        /// Videos show their thumbnail in both the full and the small slot; each read builds a new
        /// image source.
        /// </summary>
        public DataUrlImageSource SrcImage => IsImage ? new DataUrlImageSource(Src) : IsVideo ? new DataUrlImageSource(VideoThumbnailUrl) : null;
        public DataUrlImageSource SmallImage => IsImage ? new DataUrlImageSource(Thumb) : IsVideo ? new DataUrlImageSource(VideoThumbnailUrl) : null;
        /// <summary>
        /// For example, "fa fa-file" becomes "fas-file".
        /// </summary>
        public string Icon => FileIcon.Replace("fa fa", "fas");

        public bool IsSelectedMedia
        {
            get => _isSelectedMedia;
            set
            {
                _isSelectedMedia = value;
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
