using Ralvavik.Belnetix.Models.Timeline;
using Ralvavik.Belnetix.Timeline.Dto;

namespace Ralvavik.Belnetix.Services.Timeline
{
    public interface ITimelineService
    {
        /// <summary>
        /// The post as the detail and edit pages show it: media, other files, comments, sign-up
        /// requests and the author's picture filled in from the DTO.
        /// </summary>
        TimelinePostDetailModel GetTimelinePostDetailModel(GetPostOutputDto post);
    }
}
