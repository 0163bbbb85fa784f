/*
 * Organization unit data mapped from OrganizationUnitDto, plus a settable IsAssigned flag that
 * raises no change notification.
 */
using Abp.AutoMapper;
using Ralvavik.Belnetix.OrganizationUnits.Dto;

namespace Ralvavik.Belnetix.Models.Users
{
    [AutoMapFrom(typeof(OrganizationUnitDto))]
    public class OrganizationUnitModel : OrganizationUnitDto
    {
        public bool IsAssigned { get; set; }

    }
}
