/*
 * Immutable pair of tenancy name and tenant id, set once in the constructor and exposed only
 * through getter-only properties.
 */
namespace Ralvavik.Belnetix.ApiClient
{
    public class TenantInformation
    {
        public TenantInformation(string tenancyName, int tenantId)
        {
            TenancyName = tenancyName;
            TenantId = tenantId;
        }

        public string TenancyName { get; }

        public int TenantId { get; }
    }
}
