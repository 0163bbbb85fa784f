/*
 * One comment in a post's comment list, with its long Id from EntityDto<long>, its content, time,
 * author picture and an Editable flag.
 */
using System;
using Abp.Application.Services.Dto;

namespace Ralvavik.Belnetix.Posts.Dto
{
    public class CommentDto : EntityDto<long>
    {
        public string Content { get; set; }

        public DateTime CreationTime { get; set; }

        public string AuthorProfilePicture { get; set; }

        public bool Editable { get; set; }
    }
}
