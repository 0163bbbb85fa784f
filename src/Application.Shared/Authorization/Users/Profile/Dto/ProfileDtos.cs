/*
 * Contracts for the current user's profile: password complexity rules, the editable profile with
 * linked children, profile picture requests and results, and password change.
 * CurrentUserProfileEditDto carries validation attributes, so a missing name, surname, user name
 * or email, or a malformed email, fails validation.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Abp.Application.Services.Dto;

namespace Ralvavik.Belnetix.Authorization.Users.Profile.Dto
{
    public class PasswordComplexitySetting
    {
        public bool RequireDigit { get; set; }

        public bool RequireLowercase { get; set; }

        public bool RequireUppercase { get; set; }

        public bool RequireNonAlphanumeric { get; set; }

        /// <summary>
        /// Minimum password length, read together with the four character-class flags above it.
        /// </summary>
        public int RequiredLength { get; set; }
    }

    public class GetPasswordComplexitySettingOutput
    {
        public PasswordComplexitySetting Setting { get; set; }
    }

    public class CurrentUserProfileEditDto
    {
        [Required]
        public string Name { get; set; }

        public string LastNamePrefix { get; set; }

        [Required]
        public string Surname { get; set; }

        [Required]
        public string UserName { get; set; }

        [Required]
        [EmailAddress]
        public string EmailAddress { get; set; }

        public string PhoneNumber { get; set; }

        /// <summary>
        /// The user's children, each with an id, full name and picture URL.
        /// </summary>
        public List<CurrentUserChildrenDto> Children { get; set; }
    }

    public class CurrentUserChildrenDto : EntityDto<long>
    {
        public string FullName { get; set; }

        public string ProfilePictureUrl { get; set; }
    }

    public class GetProfilePictureUrlInputDto
    {
        /// <summary>
        /// Size bounds for the profile picture that is requested.
        /// </summary>
        public int MaxWidth { get; set; }

        public int MaxHeight { get; set; }
    }

    public class GetProfilePictureUrlOutputDto
    {
        public string ProfilePicture { get; set; }
    }

    public class UpdateProfilePictureInput
    {
        public string FileName { get; set; }
    }

    public class ChangePasswordInput
    {
        public string CurrentPassword { get; set; }

        public string NewPassword { get; set; }
    }
}
