using Abp.Runtime.Validation;

namespace Ralvavik.Belnetix.CarerLink.Dto
{
    public class RegisterCarerDto : IShouldNormalize
    {
        public string Name { get; set; }

        public string Surname { get; set; }

        public string UserName { get; set; }

        public string EmailAddress { get; set; }

        public string Password { get; set; }

        /// <summary>
        /// The app calls this before validating; the contract itself has nothing to change.
        /// </summary>
        public void Normalize()
        {
        }
    }

    public class ValidateCarerCodeInputDto
    {
        public string CarerCode { get; set; }
    }

    public class ValidateCarerCodeOutputDto
    {
        public bool IsValid { get; set; }

        public string ErrorMessage { get; set; }

        public int? TenantId { get; set; }

        public string TenantName { get; set; }

        public string TenancyCodeName { get; set; }
    }

    public class RegisterAndLinkCarerDto
    {
        public string CarerCode { get; set; }

        public int TenantId { get; set; }

        public RegisterCarerDto User { get; set; }
    }

    public class RegisterAndLinkCarerOutputDto
    {
        public long UserId { get; set; }

        public bool LinkedToGroup { get; set; }
    }

    public class LinkCarerDto
    {
        public string CarerCode { get; set; }
    }

    public class LinkCarerOutputDto
    {
        public bool Success { get; set; }

        public string ErrorMessage { get; set; }

        public bool LinkedToGroup { get; set; }
    }
}
