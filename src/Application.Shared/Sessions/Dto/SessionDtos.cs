/*
 * The current login as the server reports it: the user with a long Id and the tenant with an int
 * Id, as their EntityDto bases give them.
 */
using Abp.Application.Services.Dto;

namespace Ralvavik.Belnetix.Sessions.Dto
{
    public class GetCurrentLoginInformationsOutput
    {
        public UserLoginInfoDto User { get; set; }

        /// <summary>
        /// Stored and compared by DataStorageService, which treats two logins as the same account
        /// only when both the user Id and the tenant Id match.
        /// </summary>
        public TenantLoginInfoDto Tenant { get; set; }
    }

    public class UserLoginInfoDto : EntityDto<long>
    {
        public string Name { get; set; }

        public string UserName { get; set; }

        public string FullName { get; set; }

        public string EmailAddress { get; set; }

        public string ProfilePictureUrl { get; set; }

        public bool IsDefaultProfilePicture { get; set; }
    }

    public class TenantLoginInfoDto : EntityDto
    {
        public string TenancyName { get; set; }

        public string Name { get; set; }
    }
}
