/*
 * Tenant contracts: a list row with an int id, tenancy name and name, plus empty edit and create
 * inputs.
 */
using Abp.Application.Services.Dto;

namespace Ralvavik.Belnetix.MultiTenancy.Dto
{
    public class TenantListDto : EntityDto
    {
        public string TenancyName { get; set; }

        public string Name { get; set; }
    }

    public class TenantEditDto
    {
    }

    public class CreateTenantInput
    {
    }
}
