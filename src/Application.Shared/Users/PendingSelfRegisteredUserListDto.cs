using Abp.Application.Services.Dto;

namespace Ralvavik.Belnetix.Users
{
    /// <summary>
    /// The Id tells the server which user an assessment is for.
    /// </summary>
    public class PendingSelfRegisteredUserListDto : EntityDto<long>
    {
        public string Name { get; set; }

        public bool IsApproved { get; set; }
    }
}
