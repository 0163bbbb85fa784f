/*
 * Builds the detail model of one timeline post from the server's post output. The object mapper
 * fills the plain fields, and each attached list (media, files, comments, sign-up requests) is
 * mapped item by item into observable collections. The media preview of at most four items is then
 * prepared.
 */
using System.Collections.Generic;
using System.Linq;
using Abp.Dependency;
using Abp.ObjectMapping;
using FFImageLoading.Forms;
using MvvmHelpers;
using Ralvavik.Belnetix.Helpers;
using Ralvavik.Belnetix.Models.Common;
using Ralvavik.Belnetix.Models.Timeline;
using Ralvavik.Belnetix.Timeline.Dto;

namespace Ralvavik.Belnetix.Services.Timeline
{
    public class TimelineService : ITimelineService, ITransientDependency
    {
        private readonly IObjectMapper _objectMapper;

        public TimelineService(IObjectMapper objectMapper)
        {
            _objectMapper = objectMapper;
        }

        public TimelinePostDetailModel GetTimelinePostDetailModel(GetPostOutputDto post)
        {
            // The mapper runs first, so the lines after it replace whatever it set for the picture
            // and the four lists.
            var model = _objectMapper.Map<TimelinePostDetailModel>(post);

            model.AuthorPicture = new DataUrlImageSource(post.AuthorProfilePicture.ChangeLocalHost());
            model.MediaPostAttachments = MapList<AttachmentModel>(post.Media);
            model.OtherPostAttachments = MapList<AttachmentModel>(post.Files);
            model.PostComments = MapList<TimelineCommentModel>(post.Comments);
            model.PostSignUpRequests = MapList<TimelineSignUpRequestModel>(post.SignUpRequests);

            // As in the timeline list: more than four media show the first four, the fourth
            // saying how many more there are ("+ 2" for six).
            if (model.MediaPostAttachments.Count > 4)
            {
                // Take(4) copies references, so the fourth item is the same object as in
                // MediaPostAttachments and its counter and flag show there too.
                model.FirstFourMedia = new ObservableRangeCollection<AttachmentModel>(model.MediaPostAttachments.Take(4));
                model.FirstFourMedia[3].AmountOfMedia = "+ " + (model.MediaPostAttachments.Count - 4);
                model.FirstFourMedia[3].ShowMoreMedia = true;
            }
            else
            {
                // With four or fewer media, both properties point to one and the same collection.
                model.FirstFourMedia = model.MediaPostAttachments;
            }

            return model;
        }

        private ObservableRangeCollection<T> MapList<T>(IEnumerable<object> items)
        {
            // A null list from the server gives an empty collection rather than an exception.
            return new ObservableRangeCollection<T>((items ?? Enumerable.Empty<object>()).Select(item => _objectMapper.Map<T>(item)));
        }
    }
}
