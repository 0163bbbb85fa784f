/*
 * Sign-in credentials, plus the tenant to sign in to, as sent in a request body.
 */
namespace Ralvavik.Belnetix.ApiClient.Models
{
    public class AbpAuthenticateModel
    {
        public string UserNameOrEmailAddress { get; set; }

        public string Password { get; set; }

        public int? TenantId { get; set; }
    }
}
