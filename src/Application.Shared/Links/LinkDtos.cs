using System.ComponentModel.DataAnnotations;
using Abp.Application.Services.Dto;

namespace Ralvavik.Belnetix.Links
{
    public class LinkOutputDto : EntityDto<long>
    {
        public string Url { get; set; }
    }

    /// <summary>
    /// No Id creates a link. Url is what the list later opens.
    /// </summary>
    public class CreateOrUpdateLinkDto
    {
        public long? Id { get; set; }

        [Required]
        [Url]
        public string Url { get; set; }
    }
}
