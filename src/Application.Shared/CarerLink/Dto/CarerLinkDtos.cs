/*
 * Contracts for linking a carer to a child or group by code: validate the code, register a new
 * carer and link in one step, or link with only a code. RegisterCarerDto carries validation
 * attributes, so all five fields are required and the email must be well formed.
 */
using System.ComponentModel.DataAnnotations;
using Abp.Runtime.Validation;

namespace Ralvavik.Belnetix.CarerLink.Dto
{
    public class RegisterCarerDto : IShouldNormalize
    {
        [Required]
        public string Name { get; set; }

        [Required]
        public string Surname { get; set; }

        [Required]
        public string UserName { get; set; }

        [Required]
        [EmailAddress]
        public string EmailAddress { get; set; }

        [Required]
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

        /// <summary>
        /// Nullable here, while RegisterAndLinkCarerDto needs a plain int TenantId, so a caller
        /// must hold a value before registering.
        /// </summary>
        public int? TenantId { get; set; }

        public string TenantName { get; set; }

        public string TenancyCodeName { get; set; }
    }

    public class RegisterAndLinkCarerDto
    {
        public string CarerCode { get; set; }

        public int TenantId { get; set; }

        /// <summary>
        /// The new user's details, checked by the validation attributes on RegisterCarerDto.
        /// </summary>
        public RegisterCarerDto User { get; set; }
    }

    public class RegisterAndLinkCarerOutputDto
    {
        public long UserId { get; set; }

        /// <summary>
        /// Tells the caller whether the link went to a group.
        /// </summary>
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
