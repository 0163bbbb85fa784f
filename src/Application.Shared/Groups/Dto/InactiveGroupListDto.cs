/*
 * One inactive group with its name and an approval flag.
 */
using Abp.Application.Services.Dto;

namespace Ralvavik.Belnetix.Groups.Dto
{
    public class InactiveGroupListDto : EntityDto<long>
    {
        public string Name { get; set; }

        public bool IsApproved { get; set; }
    }
}
