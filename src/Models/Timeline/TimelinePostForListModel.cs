/*
 * Bindable timeline entry for the post list, mapped from GetPostForListOutputDto. It adds the
 * media collection and derives from it the same height rules used in the detail model. Group text
 * is built from GroupNames, and file-attachment and sign-up flags come from DTO counts rather than
 * loaded collections. It also picks the time to display, trims long content by device type and
 * shapes the like button and text.
 */
using DLToolkit.Forms.Controls;
using FFImageLoading.Forms;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Localization;
using Ralvavik.Belnetix.Timeline.Dto;
using Ralvavik.Belnetix.Validations;
using MvvmHelpers;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Abp.AutoMapper;
using Abp.Extensions;
using Ralvavik.Belnetix.Models.Common;

namespace Ralvavik.Belnetix.Models.Timeline
{
    [AutoMapFrom(typeof(GetPostForListOutputDto))]
    public class TimelinePostForListModel : GetPostForListOutputDto, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Starts empty so MediaCount and the height values work before assignment; _firstFourMedia
        /// starts as null.
        /// </summary>
        ObservableRangeCollection<AttachmentModel> _mediaPostAttachments = new ObservableRangeCollection<AttachmentModel>();
        ObservableRangeCollection<AttachmentModel> _firstFourMedia;

        public DataUrlImageSource AuthorPicture { get; set; }


        public ObservableRangeCollection<AttachmentModel> MediaPostAttachments
        {
            get => _mediaPostAttachments;
            set
            {
                _mediaPostAttachments = value;
                OnPropertyChanged(nameof(MediaPostAttachments));
                OnPropertyChanged(nameof(MediaCount));
                // Every property computed from the media collection is announced, so bindings
                // re-read them all when the collection is replaced.
                OnPropertyChanged(nameof(ImageRowHeight));
                OnPropertyChanged(nameof(HasMediaAttachments));
                OnPropertyChanged(nameof(GetMediaAttachmentHeight));
            }
        }

        public ObservableRangeCollection<AttachmentModel> FirstFourMedia
        {
            get => _firstFourMedia;
            set
            {
                _firstFourMedia = value;
                OnPropertyChanged(nameof(FirstFourMedia));
            }
        }


        public bool HasMediaAttachments => MediaPostAttachments.Count > 0;
        /// <summary>
        /// File attachments are known here only as a count from the DTO.
        /// </summary>
        public bool HasFileAttachments => this.AmountOfFileAttachments > 0;
        public int MediaCount => MediaPostAttachments.Count();

        public int GetMediaAttachmentHeight
        {
            get
            {
                // Same steps as the detail model: for example, 2 media give 250 and 5 give 300.
                if ((MediaCount) >= 3)
                    return 300;
                else if ((MediaCount) > 0)
                    return 250;
                else
                    return 0;
            }
        }

        public int ImageRowHeight
        {
            get
            {
                if ((MediaCount) >= 3)
                    return 150;
                else if ((MediaCount) > 0)
                    return 250;
                else
                    return 0;
            }
        }

        public bool HasSignUpRequest => this.AmountOfSignUpRequests > 0;

        /// <summary>
        /// Uses PublishTime when it has a value and falls back to CreationTime otherwise.
        /// </summary>
        public string PublishTimeFrom => this.PublishTime.HasValue ? MomentHelper.FromNow(this.PublishTime.Value, true) : MomentHelper.FromNow(this.CreationTime, true);

        /// <summary>
        /// For a non-concept post exactly one of the two bars shows: the sign-up bar if it has
        /// requests, otherwise the comments bar. A concept post shows neither.
        /// </summary>
        public bool ShowCommentsBar => !HasSignUpRequest && !IsConcept;

        public bool ShowSignUpRequestBar => HasSignUpRequest && !IsConcept;


        public string Groups
        {
            get
            {
                // Each branch sorts the names alphabetically. Three names show two plus "one
                // other", four or more show two plus Count - 2, and fewer are joined with the
                // localized "and".
                if (this.GroupNames.Count == 3)
                {
                    //return a string representation of the group names, but only with the first two items
                    return string.Join(", ", GroupNames.OrderBy(name => name).Take(2)) + L.Localize("AndOneOtherGroup");
                }
                else if (this.GroupNames.Count > 2)
                {
                    //return a string representation of the group names, but only with the first two items
                    return string.Join(", ", GroupNames.OrderBy(name => name).Take(2)) + L.Localize("AndOtherGroups", GroupNames.Count - 2);
                }
                else
                {
                    //return a string representation of the group names, seperated by for example ' and '
                    string separator = " " + L.Localize("and") + " ";

                    return string.Join(separator, GroupNames.OrderBy(name => name));
                }
            }
        }

        public string PostTimeAndGroupsDetail
        {
            get
            {
                // The arrow suffix is added exactly when Groups is shortened to two names.
                if (this.GroupNames.Count > 2)
                {
                    return Groups + "     >";
                }
                else
                {
                    return Groups;
                }
            }
        }

        public string ContentShortened
        {
            get
            {
                // Phones cut content at 400 characters and tablets at 1200. Any other idiom falls
                // through and returns the full content.
                if (Xamarin.Forms.Device.Idiom == TargetIdiom.Phone)
                {
                    if (Content != null && Content.Length > 400)
                    {
                        // Cuts at the last space before the limit so a word is not split. With 450
                        // characters and the last space within the first 400 at index 395, the
                        // result is the first 395 characters plus "...". With no space, it cuts
                        // hard at 400.
                        int lastSpace = Content.Remove(400).LastIndexOf(' ');
                        if (lastSpace == -1)
                        {
                            return Content.Remove(400) + "...";
                        }
                        else return Content.Remove(lastSpace) + "...";
                    }
                }
                // Same trimming as for phones, with a limit of 1200 characters.
                if (Xamarin.Forms.Device.Idiom == TargetIdiom.Tablet)
                {
                    if (Content != null && Content.Length > 1200)
                    {
                        int lastSpace = Content.Remove(1200).LastIndexOf(' ');
                        if (lastSpace == -1)
                        {
                            return Content.Remove(1200) + "...";
                        }
                        else return Content.Remove(lastSpace) + "...";
                    }
                }
                // Content within the limit, including null, is returned unchanged.
                return Content;
            }
        }




        public int AmountOfLikesModel
        {
            get => AmountOfLikes;
            set
            {
                AmountOfLikes = value;
                OnPropertyChanged("AmountOfLikesModel");
                OnPropertyChanged("AmountOfLikesText");
                OnPropertyChanged(nameof(ShowLikesModalButton));
            }
        }

        /// <summary>
        /// Shown when there is more than one like, or exactly one that is not the current user's.
        /// For example, AmountOfLikes 1 with IsLiked true gives false.
        /// </summary>
        public bool ShowLikesModalButton => AmountOfLikes > 1 || (AmountOfLikes == 1 && !IsLikedModel);

        public bool IsLikedModel
        {
            get => IsLiked;
            set
            {
                IsLiked = value;
                OnPropertyChanged("IsLikedModel");
                OnPropertyChanged("ThumbColor");
                // ShowLikesModalButton depends on IsLiked here, so it must be announced when the
                // like state changes.
                OnPropertyChanged("ShowLikesModalButton");
            }
        }

        /// <summary>
        /// Exactly one like uses the singular text; any other count, including 0, uses the plural
        /// text with the number.
        /// </summary>
        public string AmountOfLikesText => AmountOfLikesModel == 1 ? L.Localize("AmountOfToppiesSingular") : L.Localize("AmountOfToppies", AmountOfLikesModel);

        public Color ThumbColor => IsLikedModel ? (Color)Application.Current.Resources["DigiGreen"] : (Color)Application.Current.Resources["DigiGray"];

        /// <summary>
        /// Uses ABP's IsNullOrWhiteSpace extension, so a null, empty or whitespace-only title or
        /// content counts as absent.
        /// </summary>
        public bool TitlePresent => !Title.IsNullOrWhiteSpace();
        public bool ContentPresent => !Content.IsNullOrWhiteSpace();



        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
