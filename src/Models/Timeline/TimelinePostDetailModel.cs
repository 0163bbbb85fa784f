/*
 * Bindable view of one timeline post, mapped from GetPostOutputDto. It adds collections for
 * comments, sign-up requests and attachments, and derives layout values from them: counts,
 * heights, scroll width, group summary, expiration text, like text and thumb colour. The
 * collection setters raise events for the computed properties that depend on them. Adding or
 * removing items inside a collection does not raise those events. The like properties write
 * through to the inherited AmountOfLikes and IsLiked, so the DTO values stay current.
 */
using MvvmHelpers;
using System;
using System.ComponentModel;
using System.Linq;
using Ralvavik.Belnetix.Helpers;
using Abp.AutoMapper;
using Ralvavik.Belnetix.Timeline.Dto;
using Ralvavik.Belnetix.Models.Common;
using FFImageLoading.Forms;
using FFImageLoading.Transformations;
using Device = Xamarin.Forms.Device;
using Ralvavik.Belnetix.Localization;
using Xamarin.Forms;
using Xamarin.Essentials;
using Ralvavik.Belnetix.ApiClient;

namespace Ralvavik.Belnetix.Models.Timeline
{
    [AutoMapFrom(typeof(GetPostOutputDto))]
    public class TimelinePostDetailModel : GetPostOutputDto, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// These collections start empty so the counts and flags can be read before any assignment;
        /// _firstFourMedia alone starts as null.
        /// </summary>
        ObservableRangeCollection<TimelineCommentModel> _postComments = new ObservableRangeCollection<TimelineCommentModel>();
        ObservableRangeCollection<TimelineSignUpRequestModel> _postSignUpRequests = new ObservableRangeCollection<TimelineSignUpRequestModel>();
        ObservableRangeCollection<AttachmentModel> _mediaPostAttachments = new ObservableRangeCollection<AttachmentModel>();
        ObservableRangeCollection<AttachmentModel> _firstFourMedia;
        ObservableRangeCollection<AttachmentModel> _otherPostAttachments = new ObservableRangeCollection<AttachmentModel>();

        public DataUrlImageSource AuthorPicture { get; set; }
        public long? UserId { get; set; }

        public ObservableRangeCollection<TimelineCommentModel> PostComments {
            get => _postComments;
            set
            {
                _postComments = value;
                OnPropertyChanged(nameof(PostComments));
                OnPropertyChanged(nameof(CommentCount));
                OnPropertyChanged(nameof(HasComments));
            } }
        /// <summary>
        /// A null collection counts as 0 through the ?? fallback.
        /// </summary>
        public int CommentCount => PostComments?.Count() ?? 0;
        public bool HasComments => CommentCount > 0;

        public ObservableRangeCollection<AttachmentModel> MediaPostAttachments
        {
            get => _mediaPostAttachments;
            set
            {
                _mediaPostAttachments = value;
                OnPropertyChanged(nameof(MediaPostAttachments));
                OnPropertyChanged(nameof(MediaCount));
                // MediaCount and the two size properties are computed from this collection, so
                // bindings on them are told to re-read when it is replaced.
                OnPropertyChanged(nameof(GetMediaAttachmentHeight));
                OnPropertyChanged(nameof(GetMediaWidthForScrollView));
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

        public ObservableRangeCollection<AttachmentModel> OtherPostAttachments
        {
            get => _otherPostAttachments;
            set
            {
                _otherPostAttachments = value;
                OnPropertyChanged(nameof(OtherPostAttachments));
                OnPropertyChanged(nameof(GetOtherAttachmentHeight));
                OnPropertyChanged(nameof(OtherAttachmentsCount));
                OnPropertyChanged(nameof(HasOtherAttachments));
            }
        }

        /// <summary>
        /// These four have no null fallback, so the attachment collections must never be set to
        /// null.
        /// </summary>
        public bool HasMediaAttachments => MediaPostAttachments.Count > 0;
        public bool HasOtherAttachments => OtherPostAttachments.Count > 0;
        public int OtherAttachmentsCount => OtherPostAttachments.Count();
        public int MediaCount => MediaPostAttachments.Count();

        /// <summary>
        /// The comment box shows only when comments are enabled and the post is not a concept.
        /// </summary>
        public bool ShowCreateComments => CommentsEnabled && !IsConcept;

        /// <summary>
        /// Each other attachment adds 50 units, so 3 attachments give 150.
        /// </summary>
        public double GetOtherAttachmentHeight => OtherPostAttachments.Count() * 50;
        public int GetMediaAttachmentHeight
        {
            get
            {
                // Three or more media give 300, one or two give 250, and none gives 0.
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
                // Three or more media give 150, one or two give 250, and none gives 0.
                if ((MediaCount) >= 3)
                    return 150;
                else if ((MediaCount) > 0)
                    return 250;
                else
                    return 0; 
            }
        }

        public int GetMediaWidthForScrollView
        {
            get => ImageWidthForScrollView();
        }

        /// <summary>
        /// The localized text is given the media count as its format argument.
        /// </summary>
        public string AmountOfImages => L.Localize("AmountOfImages", MediaCount);


        public ObservableRangeCollection<TimelineSignUpRequestModel> PostSignUpRequests
        {
            get => _postSignUpRequests;
            set
            {
                _postSignUpRequests = value;
                OnPropertyChanged(nameof(PostSignUpRequests));
                OnPropertyChanged(nameof(SignUpRequestCount));
            }
        }
        public int SignUpRequestCount => PostSignUpRequests?.Count() ?? 0;
        /// <summary>
        /// Open means at least one request still has no choice and either has spots left or has no
        /// limit (a null SignUpsLeft). The post must also not be expired or a concept. For example,
        /// Choice null with SignUpsLeft 0 is not open, while Choice null with SignUpsLeft null is.
        /// </summary>
        public bool HasOpenSignUpRequests => PostSignUpRequests.Any(x => !x.Choice.HasValue && (x.SignUpsLeft > 0 || (!x.SignUpsLeft.HasValue))) && !ExpirationDateExpired && !IsConcept;
        public bool IsSignUpRequest => SignUpRequestCount > 0;
        public string CreationTimeFrom => MomentHelper.FromNow(CreationTime, true);

        public string Groups
        {
            get
            {
                // Group names are sorted alphabetically before joining, so the summary does not
                // depend on the order they arrive in.
                var postGroupsAsList = PostToGroups.OrderBy(ptg => ptg.GroupName)
                    .Select(ptg => ptg.GroupName)
                    .ToList();

                // Exactly three groups show the first two plus a "one other" text. Four or more
                // show the first two plus a count of the rest: five groups pass 3 to
                // AndOtherGroups.
                if (postGroupsAsList.Count == 3)
                {
                    //return a string representation of postGroupsAsList, but only with the first two items
                    return string.Join(", ", postGroupsAsList.Take(2)) + L.Localize("AndOneOtherGroup");
                }
                else if (postGroupsAsList.Count > 2)
                {
                    //return a string representation of postGroupsAsList, but only with the first two items
                    return string.Join(", ", postGroupsAsList.Take(2)) + L.Localize("AndOtherGroups", postGroupsAsList.Count - 2);
                }
                else
                {
                    //return a string representation of postGroupsAsList, seperated by for example ' and '
                    string separator = " " + L.Localize("and") + " ";

                    // Two groups give "A and B", one gives just its name, and an empty list gives
                    // an empty string.
                    return string.Join(separator, postGroupsAsList);
                }
            }
        }

        public string PostGroupsDetail
        {
            get
            {
                // The arrow suffix is added exactly when Groups is shortened, because both tests
                // use the same group count.
                if (PostToGroups.Count > 2)
                {
                    return Groups + "     >";
                }
                else
                {
                    return Groups;
                }
            }
        }

        /// <summary>
        /// Converts to local time and formats the month name in the current culture. A null
        /// ExpirationDate leaves only the label followed by a space.
        /// </summary>
        public string ExpirationDateString => $"{L.Localize("SignUpRequestPeriod")} {ExpirationDate?.ToLocalTime().ToString("dd MMMM yyyy HH:mm")}";

        /// <summary>
        /// Compares against UtcNow, so ExpirationDate is taken to be UTC. A null date makes the
        /// lifted comparison false, so the post never counts as expired.
        /// </summary>
        public bool ExpirationDateExpired => ExpirationDate < DateTime.UtcNow;


        private int ImageAttachmentHeight()
        {
            if (MediaCount >= 3)
                return 400;
            else if (MediaCount > 0)
                return 200;
            else
                return 0;
        }

        private int ImageWidthForScrollView()
        {
            // One image uses the full screen width, and two use half each. The cast applies before
            // the division, so a width of 375.5 gives 375 / 2 = 187. Zero or three or more images
            // use a fixed 200.
            if(MediaCount == 1)
                return (int)App.ScreenWidth;
            else if(MediaCount == 2)
                return (int)App.ScreenWidth / 2;
            else
                return 200;
        }


        /// <summary>
        /// Writes through to the inherited AmountOfLikes and raises the events that the plain DTO
        /// property cannot.
        /// </summary>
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
        /// Shown whenever there is at least one like, including one the current user made.
        /// </summary>
        public bool ShowLikesModalButton => AmountOfLikes >= 1;

        public bool IsLikedModel
        {
            get => IsLiked;
            set
            {
                IsLiked = value;
                OnPropertyChanged("IsLikedModel");
                OnPropertyChanged("ThumbColor");
                OnPropertyChanged("ShowLikesModalButton");
            }
        }

        /// <summary>
        /// Exactly one like uses the singular text; any other count, including 0, uses the plural
        /// text with the number.
        /// </summary>
        public string AmountOfLikesText => AmountOfLikesModel == 1 ? L.Localize("AmountOfToppiesSingular") : L.Localize("AmountOfToppies", AmountOfLikesModel);

        public Color ThumbColor
        {
            get
            {
                // Green when liked and gray otherwise, read from the application resources on each
                // call.
                if (IsLikedModel)
                {
                    return (Color)Application.Current.Resources["DigiGreen"];
                }
                else
                    return (Color)Application.Current.Resources["DigiGray"];
            }
        }

        #region INotifyPropertyChanged Implementation
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
